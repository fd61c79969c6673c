/*
 * Builds a directed graph in memory as DGML elements and writes it to a file. Nodes are kept by id
 * so each is added once, while links are appended as given. GroupUnused reads the links to decide
 * which databases are unused, so it only sees links added before it is called. Save writes
 * whatever nodes and links have been collected by then.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>A dependency graph, saved as DGML (as Visual Studio opens it).</summary>
    public class DgmlWriter
    {
        const string UnusedDatabases = "Unused Databases";
        static readonly XNamespace Dgml = "http://schemas.microsoft.com/vs/2009/dgml";

        readonly Dictionary<string, XElement> nodes = new Dictionary<string, XElement>();
        readonly List<XElement> links = new List<XElement>();

        public void AddNode(string id, string label, string category)
        {
            // The first node with a given id wins; later calls with that id, even with another
            // label or category, change nothing.
            if (!nodes.ContainsKey(id))
                nodes[id] = new XElement(Dgml + "Node", new XAttribute("Id", id), new XAttribute("Label", label), new XAttribute("Category", category));
        }

        public void AddLink(string source, string target, long weight)
        {
            // The weight is used both as Weight and as the visible Label. Calling twice with the
            // same pair adds two parallel links.
            links.Add(new XElement(Dgml + "Link", new XAttribute("Source", source), new XAttribute("Target", target), new XAttribute("Weight", weight), new XAttribute("Label", weight)));
        }

        /// <summary>Puts the databases that no link reaches into one group node.</summary>
        public void GroupUnused(IEnumerable<string> databases)
        {
            // A database counts as linked if any link uses its exact id as source or target.
            var linked = new HashSet<string>(links.SelectMany(t => new[] { (string)t.Attribute("Source"), (string)t.Attribute("Target") }));
            var unused = databases.Where(t => !linked.Contains(t)).ToList();
            if (unused.Count > 0)
                nodes[UnusedDatabases] = new XElement(Dgml + "Node", new XAttribute("Id", UnusedDatabases), new XAttribute("Label", UnusedDatabases), new XAttribute("Group", "Expanded"));
            foreach (var db in unused)
            {
                // AddNode leaves an existing node as it is, so a database added earlier keeps its
                // label and category.
                AddNode(db, db, "Database");
                links.Add(new XElement(Dgml + "Link", new XAttribute("Source", UnusedDatabases), new XAttribute("Target", db), new XAttribute("Category", "Contains")));
            }
        }

        public void Save(string path)
        {
            var graph = new XElement(Dgml + "DirectedGraph", new XElement(Dgml + "Nodes", nodes.Values), new XElement(Dgml + "Links", links));
            using (var writer = FolderManager.CreateText(path))
            {
                new XDocument(graph).Save(writer);
            }
        }
    }
}
