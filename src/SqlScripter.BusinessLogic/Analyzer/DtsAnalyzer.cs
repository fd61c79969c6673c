/*
 * Summarises a DTS package by pulling readable strings out of its binary file and classifying
 * them. If no string looks like a task class name, the package is reported as encrypted. Otherwise
 * each string is checked against provider names, then against task class names, EXEC calls, SQL
 * statements and bracketed three-part names. Matches update the package counters, fill the
 * caller's command, procedure and view source lists, and feed the HTML table that is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>Reads a DTS package file for its strings, as DTS stores them (UTF-16LE) or ASCII.</summary>
    public class DtsAnalyzer
    {
        static readonly Regex TaskClass = new Regex(@"^DTS\w+Task$", RegexOptions.IgnoreCase);
        /// <summary>
        /// A version suffix is allowed, so SQLOLEDB.1 and SQLNCLI10 both count as database
        /// providers.
        /// </summary>
        static readonly Regex DbProvider = new Regex(@"^(SQLOLEDB|MSDASQL|SQLNCLI\w*)(\.\d+)?$", RegexOptions.IgnoreCase);
        static readonly Regex TextProvider = new Regex(@"^DTSFlatFile(\.\d+)?$", RegexOptions.IgnoreCase);
        static readonly Regex JetProvider = new Regex(@"^Microsoft\.Jet\.OLEDB\.\d+\.\d+$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only strings starting with EXEC or EXECUTE, after optional whitespace, count as
        /// procedure calls.
        /// </summary>
        static readonly Regex Procedure = new Regex(@"^\s*EXEC(UTE)?\b", RegexOptions.IgnoreCase);
        static readonly Regex Statement = new Regex(@"^\s*(SELECT|INSERT|UPDATE|DELETE|TRUNCATE|CREATE|DROP|ALTER|DECLARE|SET|IF|BEGIN|WITH|MERGE|BULK)\b", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only a fully bracketed three-part name such as [a].[b].[c] counts as a view source.
        /// Two-part or unbracketed names do not.
        /// </summary>
        static readonly Regex ThreePartName = new Regex(@"^\[[^\]]+\]\.\[[^\]]+\]\.\[[^\]]+\]$");

        public void LoadConfig(string path)
        {
            // The DTS analysis needs no settings file.
        }

        public string GenerateDtsSummary(string file, List<KeyValuePair<string, string>> commands, List<KeyValuePair<string, string>> viewSources, List<KeyValuePair<string, string>> procedures, DtsPackage package)
        {
            var strings = ReadStrings(File.ReadAllBytes(FolderManager.MapPath(file)));
            // With no task class string, the summary is only the encrypted message, and the lists
            // and counters stay untouched.
            if (!strings.Any(t => TaskClass.IsMatch(t)))
                return LocalizedText.EncryptedDtsPackage;

            var items = new List<Tuple<string, string>>();
            bool jetConnection = false;
            foreach (var text in strings)
            {
                // The provider check and the task and SQL checks below run independently, so a
                // single string can go through both.
                bool db = DbProvider.IsMatch(text), flatFile = TextProvider.IsMatch(text), jet = JetProvider.IsMatch(text);
                if (db || flatFile || jet)
                {
                    // jetConnection records whether the last provider string was Jet, so a later
                    // string mentioning Excel counts one Excel connection. Any other provider
                    // string, or the Excel match itself, resets it. A Jet provider adds to neither
                    // DbConnections nor TextConnections.
                    jetConnection = jet;
                    package.DbConnections += db ? 1 : 0;
                    package.TextConnections += flatFile ? 1 : 0;
                    items.Add(new Tuple<string, string>("Connection", text));
                }
                else if (jetConnection && text.IndexOf("Excel", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    package.ExcelConnections++;
                    jetConnection = false;
                }

                // The else-if chain puts each string in at most one of the task, procedure,
                // command or view source groups, tried in this order.
                if (TaskClass.IsMatch(text))
                {
                    package.ActiveXScripts += text.Equals("DTSActiveScriptTask", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                    package.SqlScripts += text.Equals("DTSExecuteSQLTask", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                    items.Add(new Tuple<string, string>("Task", text));
                }
                else if (Procedure.IsMatch(text))
                {
                    // Entries are keyed by package name, so one package can add many entries under
                    // the same key.
                    procedures.Add(new KeyValuePair<string, string>(package.Name, text));
                    items.Add(new Tuple<string, string>("SQL", text));
                }
                else if (Statement.IsMatch(text))
                {
                    commands.Add(new KeyValuePair<string, string>(package.Name, text));
                    items.Add(new Tuple<string, string>("SQL", text));
                }
                else if (ThreePartName.IsMatch(text))
                {
                    viewSources.Add(new KeyValuePair<string, string>(package.Name, text));
                    items.Add(new Tuple<string, string>("Source", text));
                }
            }

            var html = new HtmlOutputWriter();
            html.WriteValues(new[] { LocalizedText.Type, LocalizedText.Value }, items, t => t.Item1, t => t.Item2);
            return html.ToString();
        }

        /// <summary>The runs of at least four printable characters, UTF-16LE first, then ASCII.</summary>
        static List<string> ReadStrings(byte[] bytes)
        {
            var strings = new List<string>();
            var run = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // A text byte followed by a zero byte is one UTF-16LE character. The character is
                // appended, and i skips the zero, so four such pairs in a row give a
                // four-character string.
                if (IsText(bytes[i]) && i + 1 < bytes.Length && bytes[i + 1] == 0)
                {
                    run.Append((char)bytes[i++]);
                    continue;
                }
                // Any other byte ends the current run, which is kept only if it reached four
                // characters.
                Flush(run, strings);
            }
            Flush(run, strings);

            // The second pass reads each byte as one ASCII character. A UTF-16LE string gives
            // nothing here, because its zero bytes break every run, while plain ASCII strings are
            // found.
            foreach (var b in bytes)
            {
                if (IsText(b))
                    run.Append((char)b);
                else
                    Flush(run, strings);
            }
            Flush(run, strings);
            return strings;
        }

        /// <summary>
        /// Printable ASCII plus CR, LF and tab, so multi-line SQL stays one string.
        /// </summary>
        static bool IsText(byte b) => (b >= 0x20 && b < 0x7F) || b == '\r' || b == '\n' || b == '\t';

        static void Flush(StringBuilder run, List<string> strings)
        {
            // Runs shorter than four characters are dropped; the builder is cleared in either
            // case.
            if (run.Length >= 4)
                strings.Add(run.ToString());
            run.Clear();
        }
    }
}
