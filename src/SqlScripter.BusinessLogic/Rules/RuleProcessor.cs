/*
 * Runs every rule over each object, after the name filters decide whether it is evaluated at all.
 * HardcodedServerName and ReferenceAnalisys read ServerNames and DatabaseNames when they evaluate,
 * so LoadServerMetadata has to be called before EvalRules for them to find anything. The sets are
 * only added to, so loading several servers into one processor keeps the names of all of them.
 * StartOfBatch and EndOfBatch bracket a batch for the evaluated-object count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Rules
{
    public class RuleProcessor
    {
        readonly List<DynamicFilterRule> filterRules;
        int evaluated;

        public RuleProcessor()
        {
            // Rules run in this order for each object.
            Rules = new List<Rule>
            {
                new NonAnsiJoin(), new OrderByWithAlias(), new InsertSelectWithOrderBy(), new UsingForXmlAuto(), new Xp_cmdshell(),
                new OleAutomationProcedures(), new UsingExtendedStoredProcedures(), new ActivexCreateObject(), new OpenRowset(),
                new OpenQuery(), new OpenDatasource(), new OpenDataset(), new Sp_Execute(), new Execute(), new AbsolutePath(),
                new HardcodedServerName(this), new ReferenceAnalisys(this),
            };
            // Tried in order and the first match decides; both patterns see the name without
            // schema or brackets, ignoring case, so [dbo].[sp_MSins_Orders] and dt_x are excluded.
            filterRules = new List<DynamicFilterRule>
            {
                new DynamicFilterRule("ReplicationObject", @"^sp_MS", DynamicFilterRule.NextAction.ExcludeObject),
                new DynamicFilterRule("DiagramObject", @"^dt_|^sp_\w*diagram|^fn_diagramobjects$", DynamicFilterRule.NextAction.ExcludeObject),
            };
        }

        public List<Rule> Rules { get; }

        /// <summary>The server's name, its host and its linked servers.</summary>
        public HashSet<string> ServerNames { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public HashSet<string> DatabaseNames { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public void LoadServerMetadata(string serverPath)
        {
            // With no Readme.txt, ReadReadme returns null and this indexer throws, as it also does
            // when the Server key is missing.
            var name = ServerReader.ReadReadme(serverPath)["Server"];
            ServerNames.Add(name);
            // "SQL01\PROD" adds itself and the host "SQL01"; a name without a backslash is added
            // once, the set ignoring the repeat.
            ServerNames.Add(name.Split('\\')[0]);
            ServerNames.UnionWith(ServerReader.ReadScripts(serverPath + @"\Server\LinkedServers").Keys);
            DatabaseNames.UnionWith(ServerReader.DatabaseFolders(serverPath).Select(t => TsvDataset.Load(serverPath + "\\" + t + @"\DatabaseInfo.tsv").ToDictionary()["Name"]));
        }

        public void StartOfBatch()
        {
            evaluated = 0;
        }

        public void EndOfBatch()
        {
            ConsoleLogger.LogInfo("Objects evaluated: " + evaluated.ToString("n0"));
        }

        public void EvalRules(SqlCode code)
        {
            // Interlocked keeps the count right when EvalRules runs on several threads at once.
            Interlocked.Increment(ref evaluated);
            foreach (var rule in Rules)
            {
                // A rule that throws becomes a RuleError result with the exception message, and
                // the remaining rules still run.
                try
                {
                    rule.Evaluate(code);
                }
                catch (Exception ex)
                {
                    code.AddResult(RuleResult.ResultSeverity.RuleError, rule.RuleName, ex.Message);
                }
            }
        }

        public DynamicFilterRule.NextAction GetExcludeReason(SqlCode code, ref string reason)
        {
            // With no matching filter, reason is left as the caller passed it.
            var filter = filterRules.FirstOrDefault(t => t.Matches(code));
            if (filter == null)
                return DynamicFilterRule.NextAction.EvaluteCode;

            reason = filter.Name;
            return filter.Action;
        }
    }
}
