using System.Text.RegularExpressions;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Rules
{
    /// <summary>
    /// A rule evaluated over each piece of SQL. Rules are shared by the databases inspected at once: they keep no state between calls.
    /// </summary>
    public abstract class Rule
    {
        public string RuleName => GetType().Name;

        public abstract void Evaluate(SqlCode code);
    }

    /// <summary>
    /// A rule that looks for one pattern, outside comments and, unless inStrings, outside string literals too.
    /// The first finding of an object is its result.
    /// </summary>
    public abstract class KeywordRule : Rule
    {
        readonly Regex pattern;
        readonly RuleResult.ResultSeverity severity;
        readonly string description;
        readonly bool inStrings;

        protected KeywordRule(string pattern, RuleResult.ResultSeverity severity, string description, bool inStrings = false)
        {
            this.pattern = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            this.severity = severity;
            this.description = description;
            this.inStrings = inStrings;
        }

        public override void Evaluate(SqlCode code)
        {
            var match = pattern.Match(inStrings ? code.TextNoComments : code.TextNoCommentsNoStrings);
            if (match.Success)
            {
                code.AddResult(severity, RuleName, description, match.Index, code.Text.Substring(match.Index, match.Length));
            }
        }
    }
}
