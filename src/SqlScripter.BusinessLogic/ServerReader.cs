/*
 * Builds a Server from a folder: Readme.txt gives its name, TSV files under Server give its
 * settings and disks, script and package files give its linked servers, agent jobs and packages,
 * and each subfolder holding a DatabaseInfo.tsv becomes a Database. LoadData adds the server to
 * the caller's list only after every file has been read, so a failure partway leaves the list as
 * it was. ReadReadme, DatabaseFolders and ReadScripts are also called on their own by
 * RuleProcessor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic
{
    /// <summary>Reads a server folder written by SqlScripter.</summary>
    public static class ServerReader
    {
        public static bool LoadData(string dir, List<Server> servers)
        {
            // A folder with no Readme.txt is not read as a server: false, and nothing is added.
            var readme = ReadReadme(dir);
            if (readme == null)
                return false;

            // A Readme without a Server line throws KeyNotFoundException here. DTS packages come
            // from the DTS folder itself, SSIS packages from the SSIS folder and all its
            // subfolders, each keyed by its path.
            var server = new Server
            {
                Name = readme["Server"],
                Path = dir,
                Readme = readme,
                Info = TsvDataset.Load(dir + @"\Server\ServerInfo.tsv").ToDictionary(),
                Config = TsvDataset.Load(dir + @"\Server\Configuration.tsv").ToDictionary(),
                Disks = TsvDataset.Load(dir + @"\Server\Disks.tsv").Rows,
                LinkedServers = ReadScripts(dir + @"\Server\LinkedServers"),
                AgentJobs = ReadScripts(dir + @"\Server\AgentJobs"),
                DtsPackages = ListFiles(dir + @"\Server\DTS", "*.dts", SearchOption.TopDirectoryOnly).ToDictionary(t => t, t => new DtsPackage { Name = NameOf(t), FileName = t }),
                SSISPackages = ListFiles(dir + @"\Server\SSIS", "*.dtsx", SearchOption.AllDirectories).ToDictionary(t => t, t => new SSISPackage { Name = NameOf(t), FileName = t }),
            };

            foreach (var folder in DatabaseFolders(dir))
            {
                var dbPath = Path.Combine(dir, folder);
                var info = TsvDataset.Load(dbPath + @"\DatabaseInfo.tsv").ToDictionary();
                // Name and DbId come from DatabaseInfo.tsv; a DbId that is not an integer makes
                // int.Parse throw.
                var db = new Database
                {
                    Name = info["Name"],
                    Path = dbPath,
                    DbId = int.Parse(info["DbId"], CultureInfo.InvariantCulture),
                    Server = server,
                    DatabaseInfo = info,
                    TableSizes = TsvDataset.Load(dbPath + @"\TableSizes.tsv").Rows,
                    BackupHistory = TsvDataset.Load(dbPath + @"\BackupHistory.tsv").Rows,
                    DatabaseFiles = TsvDataset.Load(dbPath + @"\DatabaseFiles.tsv").Rows,
                    ExtendedStoredProcedures = TsvDataset.Load(dbPath + @"\ExtendedStoredProcedures.tsv").Rows,
                };
                // Keyed by name, so a later folder with the same database name replaces an earlier
                // one.
                server.Databases[db.Name] = db;
            }

            servers.Add(server);
            return true;
        }

        /// <summary>The "Key: Value" lines of the folder's Readme.txt, or null where it has none.</summary>
        public static Dictionary<string, string> ReadReadme(string dir)
        {
            if (!File.Exists(FolderManager.MapPath(dir + @"\Readme.txt")))
                return null;

            var readme = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Lines split on '\n' and Trim drops the '\r' of CRLF; the key is the text before the
            // first colon, so "Path: C:\x" keeps "C:\x" as its value. Lines with no colon, or one
            // at the start, are skipped, and a repeated key keeps its last value.
            foreach (var line in FolderManager.ReadAllText(dir + @"\Readme.txt").Split('\n'))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                    readme[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return readme;
        }

        /// <summary>The names of the subfolders that hold a database (a DatabaseInfo.tsv).</summary>
        public static IEnumerable<string> DatabaseFolders(string dir)
        {
            // Returns folder names only, in case-insensitive order; the filter and ordering run
            // when the result is enumerated.
            return Directory.GetDirectories(FolderManager.MapPath(dir))
                .Where(t => File.Exists(FolderManager.MapPath(t + @"\DatabaseInfo.tsv")))
                .Select(t => Path.GetFileName(t))
                .OrderBy(t => t, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The [name].sql scripts of a folder: name -> path.</summary>
        public static Dictionary<string, string> ReadScripts(string folder)
        {
            // Keys compare with case, and two files that give one name, such as [a].sql and a.sql,
            // make ToDictionary throw.
            return ListFiles(folder, "*.sql", SearchOption.TopDirectoryOnly).ToDictionary(t => NameOf(t), t => t);
        }

        // The files of a folder, as the folder's path joined with '\' to their path in it.
        static IEnumerable<string> ListFiles(string folder, string pattern, SearchOption option)
        {
            var mapped = FolderManager.MapPath(folder);
            // Each file is made relative to the mapped folder and joined to the unmapped one with
            // backslashes: a file p.dtsx in Sub under "X\Server\SSIS" gives
            // "X\Server\SSIS\Sub\p.dtsx".
            return FolderManager.GetFiles(folder, pattern, option).Select(t => folder + "\\" + Path.GetRelativePath(mapped, t).Replace('/', '\\'));
        }

        static string NameOf(string path)
        {
            // Backslashes become slashes so either separator ends the directory part; one
            // surrounding pair of brackets is removed, so "[Nightly Load].sql" gives "Nightly
            // Load".
            var name = Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
            return name.StartsWith("[") && name.EndsWith("]") ? name.Substring(1, name.Length - 2) : name;
        }
    }
}
