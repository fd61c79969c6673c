/*
 * Holds per-package results. DtsAnalyzer adds to the DTS connection and task counts as it
 * classifies a package's strings.
 */
using System.Collections.Generic;

namespace SqlScripter.BusinessEntity
{
    public class DtsPackage
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The property has no setter, so results are added to this list rather than replacing it.
        /// </summary>
        public List<RuleResult> RuleResults { get; } = new List<RuleResult>();
        public int DbConnections { get; set; }
        public int TextConnections { get; set; }
        public int ExcelConnections { get; set; }
        public int ActiveXScripts { get; set; }
        public int SqlScripts { get; set; }
    }

    public class SSISPackage
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public List<RuleResult> RuleResults { get; } = new List<RuleResult>();
    }
}
