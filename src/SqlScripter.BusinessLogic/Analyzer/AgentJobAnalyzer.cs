/*
 * Parses a scripted agent job into its steps and summarises them. It finds sp_ calls in the text
 * with comments and strings masked, reads each call's named parameters from the original text up
 * to the next call, and keeps the job name and each step's parameters. It then fills the caller's
 * lists with every step command, the T-SQL step sources and the tables those steps name after
 * FROM, JOIN, INTO or UPDATE. The return value is an HTML table of the steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SqlScripter.Analyzer;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>Reads an agent job as SSMS scripts it: sp_add_job, then one sp_add_jobstep a step.</summary>
    public class AgentJobAnalyzer
    {
        static readonly Regex ProcedureCall = new Regex(@"\bsp_\w+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex Parameter = new Regex(@"@(?<name>\w+)\s*=\s*(?:N?'(?<value>(?:[^']|'')*)'|(?<value>[^,\s]+))", RegexOptions.Compiled);
        /// <summary>
        /// The object group takes a dotted name whose parts are bracketed or plain, so FROM
        /// [db].dbo.[t] yields the whole three-part name. Parts may be empty, as in db..t.
        /// </summary>
        static readonly Regex TableReference = new Regex(@"\b(?:FROM|JOIN|INTO|UPDATE)\s+(?<object>(?:\[[^\]]+\]|[\w#$]+)(?:\.(?:\[[^\]]*\]|[\w#$]*))*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public void LoadConfig(string path)
        {
            // The agent job analysis needs no settings file.
        }

        public string GenerateAgentJobSummary(string file, List<KeyValuePair<string, string>> sourceCode, List<Tuple<string, string>> referencedTables, List<KeyValuePair<string, string>> commands)
        {
            var text = FolderManager.ReadAllText(file);
            // Matching on masked text keeps sp_ inside comments or strings from counting as a
            // call. Mask keeps the length, so each match index is valid in text as well.
            var calls = ProcedureCall.Matches(SqlNormalizer.Mask(text, true)).ToList();
            var jobName = "";
            var steps = new List<Dictionary<string, string>>();
            for (int i = 0; i < calls.Count; i++)
            {
                // A call's parameters run to the start of the next call, or to the end of the text
                // for the last call.
                var end = i + 1 < calls.Count ? calls[i + 1].Index : text.Length;
                var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match parameter in Parameter.Matches(text.Substring(calls[i].Index, end - calls[i].Index)))
                {
                    // TryAdd keeps the first value of a repeated parameter name. Doubled quotes
                    // are unescaped to single quotes.
                    parameters.TryAdd(parameter.Groups["name"].Value, parameter.Groups["value"].Value.Replace("''", "'"));
                }

                // The last sp_add_job in the file names every step, because names are built only
                // after this loop. Other sp_ calls are read but otherwise ignored.
                if (calls[i].Value.Equals("sp_add_job", StringComparison.OrdinalIgnoreCase))
                    jobName = parameters.GetValueOrDefault("job_name", "");
                else if (calls[i].Value.Equals("sp_add_jobstep", StringComparison.OrdinalIgnoreCase))
                    steps.Add(parameters);
            }

            foreach (var step in steps)
            {
                var stepName = step.GetValueOrDefault("step_name", "");
                var command = step.GetValueOrDefault("command", "");
                // Keys take the form [job].[step], e.g. [J].[S1]; a missing name leaves its
                // brackets empty.
                commands.Add(new KeyValuePair<string, string>("[" + jobName + "].[" + stepName + "]", command));
                // Only TSQL steps count as source and are searched for tables; steps of other
                // subsystems appear in commands only.
                if (step.GetValueOrDefault("subsystem", "").Equals("TSQL", StringComparison.OrdinalIgnoreCase))
                {
                    sourceCode.Add(new KeyValuePair<string, string>(stepName, command));
                    // Masks the command on its own, so a table word inside a string in the step is
                    // not counted.
                    var masked = SqlNormalizer.Mask(command, true);
                    foreach (Match table in TableReference.Matches(masked))
                    {
                        // Cuts the name from the unmasked command at the group's position, which
                        // works because the masked copy has the same length. Tuples compare by
                        // value, so each name and database pair is added once, even across steps
                        // and earlier calls.
                        var reference = new Tuple<string, string>(command.Substring(table.Groups["object"].Index, table.Groups["object"].Length), step.GetValueOrDefault("database_name", ""));
                        if (!referencedTables.Contains(reference))
                            referencedTables.Add(reference);
                    }
                }
            }

            // Made without a path, the writer only collects the body: ToString returns the table
            // fragment and Dispose writes nothing.
            var html = new HtmlOutputWriter();
            // A missing parameter gives null, which Render shows as an empty cell.
            html.WriteValues(new[] { "Step", LocalizedText.Type, LocalizedText.Database, LocalizedText.Code }, steps,
                t => t.GetValueOrDefault("step_name"),
                t => t.GetValueOrDefault("subsystem"),
                t => t.GetValueOrDefault("database_name"),
                t => t.GetValueOrDefault("command"));
            return html.ToString();
        }
    }
}
