/*
 * Scans the text of every agent job script for file names with one of seven extensions, stores on
 * the server how many distinct names each extension has, and writes those counts to the server
 * page and a file-to-job table to the batch page. Matches are grouped by name, ignoring case, so a
 * file named by several jobs, or several times by one job, is counted once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic.Analyzer
{
    /// <summary>Finds the executable and package files that the agent jobs name.</summary>
    public class FilenameAnalyzer
    {
        /// <summary>
        /// A run of characters with no whitespace, quote, equals sign, comma, semicolon,
        /// parenthesis, pipe or angle bracket, then a dot and the extension, not followed by a
        /// letter, digit, underscore or dot: in cmd /c "D:\Jobs\load.bat" the match is
        /// D:\Jobs\load.bat, while load.bat.old and run.exe.config give none.
        /// </summary>
        static readonly Regex FileName = new Regex(@"[^\s""'=,;()|<>]+\.(?<extension>exe|bat|vbs|cmd|ps1|dtsx|dts)(?![\w.])", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public void LoadConfig(string path)
        {
            // The file name analysis needs no settings file.
        }

        public void GenerateExecutablesSummary(Server server, HtmlOutputWriter swServer, HtmlOutputWriter swBatch)
        {
            var files = server.AgentJobs
                .SelectMany(job => FileName.Matches(FolderManager.ReadAllText(job.Value)).Select(t => new { job = job.Key, name = t.Value, extension = t.Groups["extension"].Value.ToLowerInvariant() }))
                .GroupBy(t => t.name, StringComparer.OrdinalIgnoreCase)
                .OrderBy(t => t.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Each group's extension is the lowercase one of its first match, so "Load.BAT" in one
            // job and "load.bat" in another add 1 to Bat, not 2.
            int Count(string extension) => files.Count(t => t.First().extension == extension);
            server.Exe = Count("exe");
            server.Bat = Count("bat");
            server.Vbs = Count("vbs");
            server.Cmd = Count("cmd");
            server.Ps1 = Count("ps1");
            server.Dts = Count("dts");
            server.Dtsx = Count("dtsx");

            swServer.WriteSubTitle(LocalizedText.ExecutableFiles, "ExecutableFiles");
            swServer.WriteValues(
                new KeyValueDetails(".exe", server.Exe), new KeyValueDetails(".bat", server.Bat), new KeyValueDetails(".vbs", server.Vbs), new KeyValueDetails(".cmd", server.Cmd),
                new KeyValueDetails(".ps1", server.Ps1), new KeyValueDetails(".dts", server.Dts), new KeyValueDetails(".dtsx", server.Dtsx));

            swBatch.WriteSubTitle(LocalizedText.ExecutableFiles, "ExecutableFiles");
            // One row per file and job; Distinct drops a job repeated within a file's group, and
            // each link points to the anchor "#[SqlAgent]_" plus the job name.
            swBatch.WriteValues(new[] { LocalizedText.ObjectName, LocalizedText.AgentJobs },
                files.SelectMany(file => file.Select(t => t.job).Distinct().Select(job => new KeyValuePair<string, string>(file.Key, job))),
                t => t.Key,
                t => new FileLink("#[SqlAgent]_" + t.Value, t.Value));
        }
    }
}
