/*
 * Turns a type name into a spaced title.
 */
using System.Text.RegularExpressions;

namespace SqlScripter.BusinessLogic
{
    public static class StringHelper
    {
        /// <summary>"NonAnsiJoin" -> "Non Ansi Join", "Xp_cmdshell" -> "Xp cmdshell".</summary>
        public static string FormatToTitle(string name)
        {
            // Underscores become spaces, a space goes between a lowercase letter or digit and a
            // capital, and repeated spaces collapse.
            var spaced = Regex.Replace(name.Replace('_', ' '), "(?<=[a-z0-9])(?=[A-Z])", " ");
            return Regex.Replace(spaced, " +", " ").Trim();
        }
    }
}
