/*
 * Builds a server's cross-database call graph and table. Each database's CrossDbCalls map, read as
 * caller name to count, is flattened into (caller, called, calls) triples, with self-calls
 * dropped, filtered to dbName when one is given, and sorted. The triples then become DgmlWriter
 * nodes and links, the trace's links are added, and the result is saved as prefix.dgml beside a
 * prefix.tab listing the same triples.
 */
using System;
using System.Linq;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>The calls between the databases of a server, from their code and from its trace.</summary>
    public class CrossDatabaseCallsAnalyzer
    {
        public void GenerateDependencyFiles(Server server, string prefix, string dbName, bool full, TraceAnalyzer traceAnalyzer, bool groupUnusedDbs)
        {
            // The map's owner is the called side. For example, Sales.CrossDbCalls["Reporting"] = 1
            // yields ("Reporting", "Sales", 1). A key equal to the owner's name, ignoring case, is
            // dropped.
            var calls = server.Databases.Values
                .SelectMany(called => called.CrossDbCalls.Where(t => !t.Key.Equals(called.Name, StringComparison.OrdinalIgnoreCase)).Select(t => (caller: t.Key, called: called.Name, calls: t.Value)))
                .Where(t => dbName == null || t.caller.Equals(dbName, StringComparison.OrdinalIgnoreCase) || t.called.Equals(dbName, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => t.caller).ThenBy(t => t.called)
                .ToList();

            var graph = new DgmlWriter();
            // Without grouping, this adds a node for every database (or only dbName) even if it
            // has no calls. With groupUnusedDbs, this loop adds nothing.
            foreach (var db in server.Databases.Keys.Where(t => !groupUnusedDbs && (dbName == null || t.Equals(dbName, StringComparison.OrdinalIgnoreCase))))
                graph.AddNode(db, db, "Database");
            foreach (var call in calls)
            {
                graph.AddNode(call.caller, call.caller, "Database");
                graph.AddNode(call.called, call.called, "Database");
                graph.AddLink(call.caller, call.called, call.calls);
            }
            // Trace links are added only when a TraceAnalyzer is passed, with the same dbName and
            // full, and before GroupUnused runs.
            traceAnalyzer?.AddToGraph(graph, dbName, full);
            if (groupUnusedDbs)
                graph.GroupUnused(server.Databases.Keys);
            graph.Save(server.Path + "\\" + prefix + ".dgml");

            // The table rows are the same filtered, sorted triples, in header order.
            TxtTsvWriter.SaveTSV(server.Path + "\\" + prefix + ".tab", new[] { "Caller", "Called", "Calls" }, calls, new TxtTsvWriter.ValueFormater<(string caller, string called, int calls)>[] {
                t => t.caller,
                t => t.called,
                t => t.calls,
            });
        }
    }
}
