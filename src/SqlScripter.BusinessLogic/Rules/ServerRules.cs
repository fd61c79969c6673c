/*
 * Two rules that use names the RuleProcessor loaded: one looks for the server's names in the code,
 * string literals included, the other for references to other databases of the same server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Rules
{
    /// <summary>A name of this server, its host or one of its linked servers written in the code.</summary>
    public class HardcodedServerName : Rule
    {
        readonly RuleProcessor processor;

        public HardcodedServerName(RuleProcessor processor)
        {
            this.processor = processor;
        }

        public override void Evaluate(SqlCode code)
        {
            if (processor.ServerNames.Count == 0)
                return;

            // Longest names first so that at one position "SQL01\PROD" wins over "SQL01"; escaping
            // makes backslashes and dots literal. The pattern is rebuilt on each call from the
            // current set.
            var names = string.Join("|", processor.ServerNames.OrderByDescending(t => t.Length).Select(t => Regex.Escape(t)));
            // The lookarounds stop a name from matching inside a longer identifier or variable;
            // comments are skipped but string literals are searched, and only the first match is
            // reported.
            var match = Regex.Match(code.TextNoComments, @"(?<![\w@#$])(?:" + names + @")(?![\w@#$])", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                code.AddResult(RuleResult.ResultSeverity.Warning, RuleName, "Hard-coded server name " + match.Value, match.Index, match.Value);
            }
        }
    }

    /// <summary>A three- or four-part name whose first part is another database of the server.</summary>
    public class ReferenceAnalisys : Rule
    {
        /// <summary>
        /// The first part, bracketed or a plain identifier, is captured as db and the second may be
        /// empty, so "Sales.dbo.Orders" and "[Sales]..Orders" both give Sales; the lookbehind stops
        /// a match from starting after a dot, bracket or identifier character.
        /// </summary>
        static readonly Regex MultiPartName = new Regex(@"(?<![\w@#$.\]])(?:\[(?<db>[^\]]+)\]|(?<db>[A-Z_][\w@#$]*))\.(?:\[[^\]]*\]|[\w@#$]*)\.(?:\[[^\]]+\]|[A-Z_][\w@#$]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        readonly RuleProcessor processor;

        public ReferenceAnalisys(RuleProcessor processor)
        {
            this.processor = processor;
        }

        public override void Evaluate(SqlCode code)
        {
            var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match match in MultiPartName.Matches(code.TextNoCommentsNoStrings))
            {
                var db = match.Groups["db"].Value;
                // Only databases of the server other than the object's own count, and found
                // reports each of them once per object, at its first reference.
                if (processor.DatabaseNames.Contains(db) && !db.Equals(code.DbName, StringComparison.OrdinalIgnoreCase) && found.Add(db))
                {
                    code.AddResult(RuleResult.ResultSeverity.Info, RuleName, "Reference to database " + db, match.Index, code.Text.Substring(match.Index, match.Length));
                }
            }
        }
    }
}
