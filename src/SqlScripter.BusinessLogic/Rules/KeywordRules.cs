/*
 * Each keyword rule passes the base class a case-insensitive pattern, a severity and a
 * description, and the base class reports the first match as the object's result. Only
 * UsingExtendedStoredProcedures overrides Evaluate, and only AbsolutePath also searches inside
 * string literals.
 */
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Rules
{
    public class NonAnsiJoin : KeywordRule
    {
        // *= and =* outer joins; "@variable *= value" is a compound assignment.
        public NonAnsiJoin() : base(@"(?<!@[\w@#$]*\s*)(\*=|=\*)", RuleResult.ResultSeverity.MustChange, "Non ANSI outer join (*= or =*)") { }
    }

    public class InsertSelectWithOrderBy : KeywordRule
    {
        /// <summary>
        /// Lazily spans text with no semicolon and none of the listed keywords as whole words, so
        /// INSERT, SELECT and ORDER BY must fall in one statement: "INSERT INTO t SELECT a FROM s
        /// ORDER BY a" matches, but not when a semicolon or VALUES lies between them.
        /// </summary>
        const string OtherStatement = @"(?:(?!;|\b(?:INSERT|UPDATE|DELETE|VALUES|GO|BEGIN|IF|WHILE|RETURN|SET|DECLARE|EXEC|EXECUTE|CREATE|ALTER|DROP|TRUNCATE)\b)[\s\S])*?";

        public InsertSelectWithOrderBy() : base(@"\bINSERT\b" + OtherStatement + @"\bSELECT\b" + OtherStatement + @"\bORDER\s+BY\b", RuleResult.ResultSeverity.Warning, "INSERT ... SELECT with ORDER BY") { }
    }

    public class UsingForXmlAuto : KeywordRule
    {
        public UsingForXmlAuto() : base(@"\bFOR\s+XML\s+AUTO\b", RuleResult.ResultSeverity.Warning, "FOR XML AUTO") { }
    }

    public class Xp_cmdshell : KeywordRule
    {
        public Xp_cmdshell() : base(@"\bxp_cmdshell\b", RuleResult.ResultSeverity.Warning, "Runs operating system commands with xp_cmdshell") { }
    }

    public class OleAutomationProcedures : KeywordRule
    {
        /// <summary>
        /// The \w* takes any suffix, so sp_OACreate and sp_OAMethod match, and the leading \b keeps
        /// a longer name that merely contains sp_OA from matching.
        /// </summary>
        public OleAutomationProcedures() : base(@"\bsp_OA\w*", RuleResult.ResultSeverity.Warning, "OLE Automation procedure (sp_OA*)") { }
    }

    public class UsingExtendedStoredProcedures : KeywordRule
    {
        /// <summary>
        /// The lookahead leaves xp_cmdshell itself to Xp_cmdshell, so one call to it is not
        /// reported by both rules.
        /// </summary>
        public UsingExtendedStoredProcedures() : base(@"\bxp_(?!cmdshell\b)\w+", RuleResult.ResultSeverity.Warning, "Calls an extended stored procedure") { }

        /// <summary>
        /// An object that is itself an extended stored procedure gets one Error at position 0
        /// carrying its whole Text, and its text is not searched.
        /// </summary>
        public override void Evaluate(SqlCode code)
        {
            if (code.ObjectType == SqlObjectType.ExtendedStoredProcedure)
            {
                code.AddResult(RuleResult.ResultSeverity.Error, RuleName, "Extended stored procedure " + code.ObjectName + " (" + code.Text + ")", 0, code.Text);
                return;
            }
            base.Evaluate(code);
        }
    }

    public class ActivexCreateObject : KeywordRule
    {
        public ActivexCreateObject() : base(@"\bCreateObject\s*\(", RuleResult.ResultSeverity.Error, "Creates an ActiveX object") { }
    }

    public class OpenRowset : KeywordRule
    {
        public OpenRowset() : base(@"\bOPENROWSET\b", RuleResult.ResultSeverity.Warning, "OPENROWSET") { }
    }

    public class OpenQuery : KeywordRule
    {
        public OpenQuery() : base(@"\bOPENQUERY\b", RuleResult.ResultSeverity.Warning, "OPENQUERY") { }
    }

    public class OpenDatasource : KeywordRule
    {
        public OpenDatasource() : base(@"\bOPENDATASOURCE\b", RuleResult.ResultSeverity.Warning, "OPENDATASOURCE") { }
    }

    public class OpenDataset : KeywordRule
    {
        public OpenDataset() : base(@"\bOPENDATASET\b", RuleResult.ResultSeverity.Warning, "OPENDATASET") { }
    }

    public class Sp_Execute : KeywordRule
    {
        public Sp_Execute() : base(@"\bsp_executesql\b", RuleResult.ResultSeverity.Info, "Dynamic SQL (sp_executesql)") { }
    }

    public class Execute : KeywordRule
    {
        public Execute() : base(@"\bEXEC(UTE)?\s*\(", RuleResult.ResultSeverity.Info, "Dynamic SQL (EXEC of a string)") { }
    }

    public class AbsolutePath : KeywordRule
    {
        /// <summary>
        /// A drive path such as C:\Data\in.csv or a UNC path \\host\share\file, each running to
        /// whitespace or a quote; the lookbehinds keep a letter before the drive, or a backslash
        /// before the UNC start, from matching.
        /// </summary>
        public AbsolutePath() : base(@"(?<!\w)[A-Z]:\\[^\s'""]*|(?<![\w\\])\\\\[\w.$-]+\\[^\s'""]*", RuleResult.ResultSeverity.Warning, "Hard-coded path", true) { }
    }
}
