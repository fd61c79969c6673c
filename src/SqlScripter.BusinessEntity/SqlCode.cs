using System.Collections.Generic;
using SqlScripter.Analyzer;

namespace SqlScripter.BusinessEntity
{
    /// <summary>
    /// One piece of SQL to evaluate: its text, where it comes from and the list its results go to.
    /// The normalized forms are computed from the text when first read, unless given.
    /// </summary>
    public class SqlCode
    {
        string normalizedText;
        string normalizedTextNoStrings;
        string textNoComments;
        string textNoCommentsNoStrings;

        public SqlCode(string text, string normalizedText, string normalizedTextNoStrings)
        {
            Text = text ?? "";
            this.normalizedText = normalizedText;
            this.normalizedTextNoStrings = normalizedTextNoStrings;
        }

        public string Text { get; }
        public string Path { get; set; }
        public string ServerName { get; set; }
        public string DbName { get; set; }
        public SqlObjectType ObjectType { get; set; }
        public string ObjectName { get; set; }
        public List<RuleResult> RuleResults { get; set; } = new List<RuleResult>();

        public string NormalizedText => normalizedText ??= SqlNormalizer.Normalize(TextNoComments, false);

        public string NormalizedTextNoStrings => normalizedTextNoStrings ??= SqlNormalizer.Normalize(TextNoCommentsNoStrings, true);

        /// <summary>The text with its comments blanked out: same length, so an index in it is an index in Text.</summary>
        public string TextNoComments => textNoComments ??= SqlNormalizer.Mask(Text, false);

        /// <summary>The text with its comments and the contents of its strings blanked out, same length.</summary>
        public string TextNoCommentsNoStrings => textNoCommentsNoStrings ??= SqlNormalizer.Mask(Text, true);

        public void AddResult(RuleResult.ResultSeverity severity, string ruleName, string description)
        {
            AddResult(severity, ruleName, description, 0, null);
        }

        public void AddResult(RuleResult.ResultSeverity severity, string ruleName, string description, int position, string highlightText)
        {
            RuleResults.Add(new RuleResult
            {
                FilePath = Path,
                RuleName = ruleName,
                Description = description,
                ObjectName = ObjectName,
                Severity = severity,
                HighlightText = highlightText,
                Position = position,
                Text = Text,
            });
        }
    }
}
