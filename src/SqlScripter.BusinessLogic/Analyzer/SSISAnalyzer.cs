/*
 * Parses one SSIS package and adds to the caller's lists: connection managers to connections, SQL
 * statements to procedures when they begin with EXEC or EXECUTE and to commands otherwise, and
 * OpenRowset values to viewSources, the last three keyed by package name. It returns an HTML
 * fragment with a table of the whole connections list, entries from earlier calls on the same list
 * included, and a table of the package's tasks. Every DTS property is read through Property, so
 * both the attribute form and the Property child form work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>Reads an SSIS package (.dtsx): its connections, its tasks and the SQL in them.</summary>
    public class SSISAnalyzer
    {
        static readonly XNamespace Dts = "www.microsoft.com/SqlServer/Dts";
        /// <summary>
        /// "EXEC dbo.Load" and "  execute p" match; "EXECUTED" or a statement with EXEC further in
        /// does not.
        /// </summary>
        static readonly Regex Procedure = new Regex(@"^\s*EXEC(UTE)?\b", RegexOptions.IgnoreCase);

        public void LoadConfig(string path)
        {
            // The SSIS analysis needs no settings file.
        }

        public string GenerateSSISSummary(string file, List<KeyValuePair<string, string>> commands, List<KeyValuePair<string, string>> viewSources, List<KeyValuePair<string, string>> procedures, List<KeyValuePair<string, string>> connections, SSISPackage package)
        {
            var document = XDocument.Parse(FolderManager.ReadAllText(file));
            var html = new HtmlOutputWriter();

            // Only managers with an ObjectName in either form are listed; a nested manager without
            // its own ObjectName is reached only through its parent's search below.
            foreach (var manager in document.Descendants(Dts + "ConnectionManager").Where(t => Property(t, "ObjectName") != null))
            {
                // The manager's own ConnectionString is checked first, then that of each
                // ConnectionManager nested in it; none anywhere gives an empty string.
                var connectionString = manager.DescendantsAndSelf(Dts + "ConnectionManager").Select(t => Property(t, "ConnectionString")).FirstOrDefault(t => t != null) ?? "";
                connections.Add(new KeyValuePair<string, string>(Property(manager, "ObjectName"), Property(manager, "CreationName") + "\t" + connectionString));
            }
            // Type and connection string travel in one value joined by a tab and are split back
            // here, so a connection string holding a tab shows only up to that tab.
            html.WriteValues(new[] { LocalizedText.ObjectName, LocalizedText.Type, LocalizedText.Value }, connections, t => t.Key, t => t.Value.Split('\t')[0], t => t.Value.Split('\t')[1]);

            // Parent is null only for the root element, so a root Executable, the package itself,
            // is left out while the tasks and containers inside it are kept.
            var tasks = document.Descendants(Dts + "Executable").Where(t => t.Parent != null);
            html.WriteValues(new[] { LocalizedText.ObjectName, LocalizedText.Type }, tasks, t => Property(t, "ObjectName"), t => Property(t, "ExecutableType") ?? Property(t, "CreationName"));

            var statements = document.Descendants().Attributes().Where(t => t.Name.LocalName == "SqlStatementSource").Select(t => t.Value)
                .Concat(ComponentProperties(document, "SqlCommand"));
            // Statements that are empty or only whitespace are dropped.
            foreach (var sql in statements.Where(t => t.Trim().Length > 0))
            {
                (Procedure.IsMatch(sql) ? procedures : commands).Add(new KeyValuePair<string, string>(package.Name, sql));
            }
            // Here only empty values are dropped; the text is not trimmed first.
            viewSources.AddRange(ComponentProperties(document, "OpenRowset").Where(t => t.Length > 0).Select(t => new KeyValuePair<string, string>(package.Name, t)));

            return html.ToString();
        }

        // A DTS: property is an attribute (2012 on) or a DTS:Property child (2005, 2008).
        static string Property(XElement element, string name)
        {
            // The attribute wins when both forms exist; with neither, the result is null.
            return element.Attribute(Dts + name)?.Value ?? element.Elements(Dts + "Property").FirstOrDefault(t => (string)t.Attribute(Dts + "Name") == name)?.Value;
        }

        // The values of a data flow component's properties of that name.
        static IEnumerable<string> ComponentProperties(XDocument document, string name)
        {
            // Matched by local name and an unqualified name attribute, so the namespace of the
            // property element does not matter; Value joins the text of all its descendants.
            return document.Descendants().Where(t => t.Name.LocalName == "property" && (string)t.Attribute("name") == name).Select(t => t.Value);
        }
    }
}
