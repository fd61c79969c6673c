/*
 * Records one finding of a rule on a piece of code: where it was found, its text and position, and
 * its severity.
 */
namespace SqlScripter.BusinessEntity
{
    public class RuleResult
    {
        public enum ResultSeverity
        {
            Info,
            Warning,
            MustChange,
            RuleError,
            /// <summary>
            /// Message and Error share their values with Info and MustChange, so they compare
            /// equal, and ToString may print either name.
            /// </summary>
            Message = Info,
            Error = MustChange,
        }

        public string FilePath { get; set; }
        public string RuleName { get; set; }
        public string Description { get; set; }
        public string ObjectName { get; set; }
        public ResultSeverity Severity { get; set; }
        public string HighlightText { get; set; }
        public int Position { get; set; }
        public string Text { get; set; }
    }
}
