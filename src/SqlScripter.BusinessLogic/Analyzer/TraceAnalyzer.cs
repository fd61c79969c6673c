using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>Reads the processed traces (SqlTrace-n.tab) of a server: who uses which database and object.</summary>
    public class TraceAnalyzer
    {
        /// <summary>
        /// Its Server gives the On Server column and the databases to group.
        /// </summary>
        readonly TraceAnalisysConfig config;
        /// <summary>
        /// Empty until ReadProcessedTraceFile, so the graphs and the report add nothing before it.
        /// </summary>
        List<TsvRow> rows = new List<TsvRow>();

        public TraceAnalyzer(TraceAnalisysConfig config)
        {
            this.config = config;
        }

        public void LoadConfig(string path)
        {
            // The trace analysis needs no settings file.
        }

        /// <summary>Writes DbNameSummary.tab: each database of the folder's traces, its total count and whether the server has it.</summary>
        public void GenerateDbNameSummary(string folder)
        {
            // The .NonAnsiQueries.Tab files also match the pattern and are skipped. Names are
            // grouped ignoring case, so rows for "Sales" with Count 3 and "SALES" with Count 4
            // give one line with 7.
            var databases = FolderManager.GetFiles(folder, "SqlTrace-*.tab", SearchOption.TopDirectoryOnly)
                .Where(t => !t.EndsWith(".NonAnsiQueries.Tab"))
                .SelectMany(t => TsvDataset.Load(t).Rows)
                .GroupBy(t => t.GetString("DatabaseName"), StringComparer.OrdinalIgnoreCase)
                .OrderBy(t => t.Key, StringComparer.OrdinalIgnoreCase);

            TxtTsvWriter.SaveTSV(folder + @"\DbNameSummary.tab", new[] { "Database Name", "Count", "On Server" }, databases, new TxtTsvWriter.ValueFormater<IGrouping<string, TsvRow>>[] {
                t => t.Key,
                t => t.Sum(r => r.GetLong("Count")),
                t => config.Server.Databases.ContainsKey(t.Key),
            });
        }

        public void ReadProcessedTraceFile(string file)
        {
            // Replaces the rows of any earlier file; it does not add to them.
            rows = TsvDataset.Load(file).Rows;
        }

        /// <summary>
        /// Writes the graph of applications and the databases they use, weighted by Count: only dbName's where given,
        /// with the objects used where full, and with the server's databases the trace never touches grouped where groupUnusedDbs.
        /// </summary>
        public void GenerateDependencyGraph(string file, string dbName, bool full, bool groupUnusedDbs)
        {
            var graph = new DgmlWriter();
            AddToGraph(graph, dbName, full);
            if (groupUnusedDbs)
                graph.GroupUnused(config.Server.Databases.Keys);
            graph.Save(file);
        }

        /// <summary>Adds the trace's application -> database links, and where full its database -> object links.</summary>
        public void AddToGraph(DgmlWriter graph, string dbName, bool full)
        {
            // A null dbName keeps every row. The list is read twice below.
            var selected = rows.Where(t => dbName == null || t.GetString("DatabaseName").Equals(dbName, StringComparison.OrdinalIgnoreCase)).ToList();
            // The anonymous key compares case-sensitively, so names differing only in case give
            // separate links.
            foreach (var use in selected.GroupBy(t => new { application = t.GetString("ApplicationName"), database = t.GetString("DatabaseName") }))
            {
                graph.AddNode(use.Key.application, use.Key.application, "Application");
                graph.AddNode(use.Key.database, use.Key.database, "Database");
                graph.AddLink(use.Key.application, use.Key.database, use.Sum(t => t.GetLong("Count")));
            }

            if (full)
            {
                // Rows with no object name are left out. The node id carries the database, so
                // [dbo].[T] in Sales and in Reporting are two nodes with the same label.
                foreach (var use in selected.Where(t => t.GetString("ObjectName").Length > 0).GroupBy(t => new { database = t.GetString("DatabaseName"), name = t.GetString("ObjectName") }))
                {
                    graph.AddNode(use.Key.database + "." + use.Key.name, use.Key.name, "Object");
                    graph.AddLink(use.Key.database, use.Key.database + "." + use.Key.name, use.Sum(t => t.GetLong("Count")));
                }
            }
        }

        /// <summary>A page of the 50 statements of most duration.</summary>
        public void GenerateTopQueriesReport(string file, Server server)
        {
            var title = server.Name + " - Top Queries";
            using (var html = new HtmlOutputWriter(file, "TemplatePageLight.htm", title))
            {
                html.WriteTitle(title);
                // Sorted on Duration as a double but shown as a long. With fewer than 50 rows, all
                // are shown.
                html.WriteValues(new[] { LocalizedText.Database, LocalizedText.ObjectName, "Application", "Count", "Duration (ms)", "CPU (ms)", "Reads", "Writes", LocalizedText.Code },
                    rows.OrderByDescending(t => t.GetDouble("Duration")).Take(50),
                    t => t.GetString("DatabaseName"),
                    t => t.GetString("ObjectName"),
                    t => t.GetString("ApplicationName"),
                    t => t.GetLong("Count"),
                    t => t.GetLong("Duration"),
                    t => t.GetLong("CPU"),
                    t => t.GetLong("Reads"),
                    t => t.GetLong("Writes"),
                    t => t.GetString("TextData"));
            }
        }
    }
}
