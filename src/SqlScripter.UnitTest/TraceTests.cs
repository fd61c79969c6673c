/*
 * Checks the files that trace processing writes into the shared example run: the database-name
 * summary, DGML graphs of which application calls which database, the top-queries HTML page and
 * the cross-database dependency files. A second test feeds a processed trace to TraceAnalyzer and
 * draws graphs with different options. Links flattens each DGML Link into "Source>Target:Weight",
 * using Category where a link has no Weight, so the tests can compare plain strings.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SqlScripter.BusinessLogic;
using SqlScripter.BusinessLogic.Analyzer;
using Xunit;

namespace SqlScripter.UnitTest
{
    public class TraceTests
    {
        static readonly XNamespace Dgml = "http://schemas.microsoft.com/vs/2009/dgml";

        /// <summary>
        /// Reads a file of the example run by its path segments and parses it as XML.
        /// </summary>
        static XDocument Graph(params string[] path) => XDocument.Parse(ExampleRun.Instance.Read(path));

        static string[] Links(XDocument graph) => graph.Descendants(Dgml + "Link").Select(t => t.Attribute("Source").Value + ">" + t.Attribute("Target").Value + ":" + ((string)t.Attribute("Weight") ?? (string)t.Attribute("Category"))).ToArray();

        [Fact]
        public void ProcessTraces_WritesSummaryGraphsAndTopQueries()
        {
            var summary = ExampleRun.Instance.Read("SRV1", "Server", "DbNameSummary.tab");
            // Carriage returns are removed so the comparison holds on any line ending; the columns
            // are name, call count and whether the database is on the server.
            Assert.Equal("Database Name\tCount\tOn Server\nmaster\t20\tFalse\nSales\t960\tTrue\n", summary.Replace("\r", ""));

            var server = Links(Graph("SRV1", "Server", "SqlTrace-1.dgml"));
            Assert.Contains("OrdersApp>Sales:920", server);
            Assert.Contains("ReportViewer>master:15", server);
            Assert.Contains("Unused Databases>Reporting:Contains", Links(Graph("SRV1", "Server", "SqlTrace-1.GroupedUnusedDbs.dgml")));
            Assert.True(File.Exists(Path.Combine(ExampleRun.Instance.Folder, "SRV1", "Reporting", "SqlTrace-1.Reporting.full.dgml")));

            var top = ExampleRun.Instance.Read("SRV1", "Server", "SqlTrace-1.TopQueries.html");
            // The page must list usp_Dynamic before usp_LoadOrders.
            Assert.True(top.IndexOf("usp_Dynamic") < top.IndexOf("usp_LoadOrders"));

            var dependencies = Links(Graph("SRV1", "[HOST_SQL2012].Dependency.dgml"));
            Assert.Contains("Reporting>Sales:1", dependencies);
            Assert.Contains("Sales>Reporting:1", dependencies);
            Assert.Contains("OrdersApp>Sales:920", dependencies);
            Assert.Equal("Caller\tCalled\tCalls\nReporting\tSales\t1\nSales\tReporting\t1\n", ExampleRun.Instance.Read("SRV1", "[HOST_SQL2012].Dependency.tab").Replace("\r", ""));
            // SRV2 has no cross-database calls, so its file holds only the header row.
            Assert.Equal("Caller\tCalled\tCalls\n", ExampleRun.Instance.Read("SRV2", "[SRV2].Dependency.tab").Replace("\r", ""));
        }

        [Fact]
        public void GenerateDependencyGraph_OptionsChangeWhatIsDrawn()
        {
            var srv1 = ExampleRun.Instance.Srv1;
            var analyzer = new TraceAnalyzer(new TraceAnalisysConfig(new string[0]) { Server = srv1 });
            // The analyzer is given the processed trace of the example run before any graph is
            // drawn.
            analyzer.ReadProcessedTraceFile(srv1.Path + @"\Server\SqlTrace-1.tab");
            // Each call writes into its own new temporary folder, so graphs from earlier calls are
            // never read back.
            string[] Draw(string dbName, bool full, bool group)
            {
                var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "g.dgml");
                analyzer.GenerateDependencyGraph(file, dbName, full, group);
                return Links(XDocument.Load(file));
            }

            // With no database and no options, the links come in exactly this order, heaviest
            // first: 920, 40, 15, 5.
            Assert.Equal(new[] { "OrdersApp>Sales:920", "ReportViewer>Sales:40", "ReportViewer>master:15", "OrdersApp>master:5" }, Draw(null, false, false));
            // Naming a database keeps only the links that lead into it.
            Assert.Equal(new[] { "OrdersApp>master:5", "ReportViewer>master:15" }, Draw("master", false, false).OrderBy(t => t));
            // The full option adds links from the database to its procedures and drops links that
            // start at master.
            Assert.Contains("Sales>Sales.usp_Dynamic:40", Draw("Sales", true, false));
            Assert.DoesNotContain(Draw("Sales", true, false), t => t.StartsWith("master"));
            // Grouping ends the graph with an "Unused Databases" node that contains Reporting.
            Assert.Equal("Unused Databases>Reporting:Contains", Draw(null, false, true).Last());
        }
    }
}
