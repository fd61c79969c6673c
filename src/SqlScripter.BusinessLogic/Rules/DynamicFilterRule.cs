/*
 * Holds a name, an action and a case-insensitive pattern, and tests the pattern against an
 * object's name with its schema prefix and brackets removed.
 */
using System.Text.RegularExpressions;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Rules
{
    /// <summary>A named filter on the object name, that tells what to do with the objects it matches.</summary>
    public class DynamicFilterRule
    {
        public enum NextAction
        {
            EvaluteCode,
            ExcludeObject,
        }

        readonly Regex pattern;

        public DynamicFilterRule(string name, string pattern, NextAction action)
        {
            Name = name;
            Action = action;
            this.pattern = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        public string Name { get; }
        public NextAction Action { get; }

        public bool Matches(SqlCode code)
        {
            // "[dbo].[sp_MSins_Orders]" -> "sp_MSins_Orders"
            var name = code.ObjectName ?? "";
            var index = name.LastIndexOf("].[");
            // Without "].[" the text after the last dot is kept: "dbo.dt_x" gives "dt_x", and a
            // name with no dot is kept whole, a null name as an empty string.
            name = index >= 0 ? name.Substring(index + 3) : name.Substring(name.LastIndexOf('.') + 1);
            return pattern.IsMatch(name.Trim('[', ']'));
        }
    }
}
