/*
 * For each SELECT that has an ORDER BY, collects the column aliases of its select list and reports
 * the first ORDER BY item written as prefix.alias with one of them; an object gets at most one
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Rules
{
    /// <summary>ORDER BY x.alias, where alias is a column alias of the same select list: an error since SQL Server 2005.</summary>
    public class OrderByWithAlias : Rule
    {
        /// <summary>
        /// The list group is the text from SELECT to the first FROM with no nested SELECT; after
        /// FROM no SELECT or semicolon may come before ORDER BY; the order group runs to a
        /// semicolon, a closing parenthesis, the next statement keyword or the end.
        /// </summary>
        static readonly Regex SelectStatement = new Regex(@"\bSELECT\b(?<list>(?:(?!\bSELECT\b)[\s\S])*?)\bFROM\b(?:(?!\bSELECT\b|;)[\s\S])*?\bORDER\s+BY\b(?<order>[^;]*?)(?=;|\)|\b(?:SELECT|INSERT|UPDATE|DELETE|GO|RETURN)\b|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex ColumnAlias = new Regex(@"(?<expr>[\w.\[\]]+)\s+AS\s+\[?(?<alias>\w+)\]?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex QualifiedName = new Regex(@"\[?\w+\]?\.\[?(?<name>\w+)\]?", RegexOptions.Compiled);

        public override void Evaluate(SqlCode code)
        {
            foreach (Match select in SelectStatement.Matches(code.TextNoCommentsNoStrings))
            {
                // An alias equal to the last part of its own expression is not counted: "o.Total
                // AS Total" adds nothing, "o.Amount AS Total" adds Total, and "ORDER BY o.Total"
                // is then reported.
                var aliases = new HashSet<string>(ColumnAlias.Matches(select.Groups["list"].Value)
                    .Where(t => !t.Groups["expr"].Value.Replace("[", "").Replace("]", "").Split('.').Last().Equals(t.Groups["alias"].Value, StringComparison.OrdinalIgnoreCase))
                    .Select(t => t.Groups["alias"].Value), StringComparer.OrdinalIgnoreCase);

                var order = select.Groups["order"];
                var column = QualifiedName.Matches(order.Value).FirstOrDefault(t => aliases.Contains(t.Groups["name"].Value));
                if (column != null)
                {
                    // The offset found in the searched text is used for code.Text too.
                    var position = order.Index + column.Index;
                    code.AddResult(RuleResult.ResultSeverity.Error, RuleName, "ORDER BY a column alias with a table prefix", position, code.Text.Substring(position, column.Length));
                    return;
                }
            }
        }
    }
}
