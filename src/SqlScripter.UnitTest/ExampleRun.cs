/*
 * Builds one shared run of the program over a private copy of the example folder, for the tests to
 * read back. The copy goes to the temp folder and is loaded. Each server's code is inspected and
 * its HTML report written, and then the TSV summary for all servers. Lazy construction means this
 * happens once per test process, on first use of Instance.
 */
using System;
using System.IO;
using System.Linq;
using SqlScripter.BusinessEntity;
using SqlScripter.BusinessLogic;

namespace SqlScripter.UnitTest
{
    /// <summary>A copy of example/ that the program's steps have run over once, as Program runs them.</summary>
    class ExampleRun
    {
        /// <summary>
        /// Lazy&lt;T&gt; with no mode argument is thread-safe, so tests running in parallel wait
        /// for and share the same run.
        /// </summary>
        static readonly Lazy<ExampleRun> instance = new Lazy<ExampleRun>(() => new ExampleRun());

        public static ExampleRun Instance => instance.Value;

        public static string ExampleFolder
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the output folder to the first ancestor holding "example"; if none
                // exists, dir becomes null and this throws.
                while (!Directory.Exists(Path.Combine(dir.FullName, "example")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "example");
            }
        }

        public static string CopyExample()
        {
            // A new Guid name each time, so every call copies into a fresh folder that is never
            // removed.
            var target = Path.Combine(Path.GetTempPath(), "SqlScripterReport.Tests." + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(ExampleFolder, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, Path.GetRelativePath(ExampleFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        /// <summary>Loads a scan folder as Program does: the folder itself, else each of its subfolders.</summary>
        public static bool Load(ReportGenerator report, string folder)
        {
            var loaded = report.LoadData(folder);
            if (!loaded)
            {
                // Subfolders are tried only when the folder itself loads nothing; |= tries every
                // one and returns true if any loads.
                foreach (var subfolder in Directory.EnumerateDirectories(folder))
                    loaded |= report.LoadData(subfolder);
            }
            return loaded;
        }

        ExampleRun()
        {
            Folder = CopyExample();
            Report = new ReportGenerator();
            Load(Report, Folder);
            foreach (var server in Report.Servers)
            {
                // For each server, inspection runs before its report is written; the summary is
                // written only after all servers are done.
                Report.InspectDatabaseCode(false, server);
                Report.GenerateHtmlReport(server);
            }
            Report.GenerateTsvSummary(Folder);
        }

        public string Folder { get; }
        public ReportGenerator Report { get; }

        /// <summary>
        /// Single throws unless exactly one loaded server has that name.
        /// </summary>
        public Server Srv1 => Report.Servers.Single(t => t.Name == @"HOST\SQL2012");
        public Server Srv2 => Report.Servers.Single(t => t.Name == "SRV2");

        public string Read(params string[] path) => File.ReadAllText(Path.Combine(new[] { Folder }.Concat(path).ToArray()));
    }
}
