using System;
using System.IO;
using System.Linq;

namespace SqlScripter.BusinessLogic
{
    /// <summary>
    /// All file access of the program goes through here: paths are Windows paths, joined with '\' and
    /// of any letter case, and are mapped onto the files of this file system.
    /// </summary>
    public static class FolderManager
    {
        /// <summary>
        /// Tries the path as given first. Otherwise it maps the parent recursively and looks for an
        /// entry whose name matches ignoring case. With no match it returns the mapped parent plus
        /// the name, so a new file lands in the folder's real casing.
        /// </summary>
        public static string MapPath(string path)
        {
            // On Windows the path is left as it is.
            if (Path.DirectorySeparatorChar != '\\')
                path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(path) || Directory.Exists(path))
                return path;

            var parent = Path.GetDirectoryName(path);
            var name = Path.GetFileName(path);
            // Recursion stops at a root, or at a path that ends in a separator.
            if (string.IsNullOrEmpty(parent) || name.Length == 0)
                return path;

            parent = MapPath(parent);
            if (Directory.Exists(parent))
            {
                // Where several entries differ only in case, the first enumerated wins.
                var match = Directory.EnumerateFileSystemEntries(parent).FirstOrDefault(t => string.Equals(Path.GetFileName(t), name, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    return match;
            }
            return Path.Combine(parent, name);
        }

        /// <summary>The files of a folder that match the pattern, ignoring case; none where the folder is missing.</summary>
        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            var folder = MapPath(path);
            if (!Directory.Exists(folder))
                return new string[0];

            var options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive, RecurseSubdirectories = searchOption == SearchOption.AllDirectories };
            // Sorted ordinally so every file system gives the same order.
            return Directory.GetFiles(folder, searchPattern, options).OrderBy(t => t, StringComparer.Ordinal).ToArray();
        }

        public static string ReadAllText(string path)
        {
            return ReadAllText(path, true);
        }

        /// <summary>Reads a file; where it cannot be read, throws or, without throwOnError, gives "".</summary>
        public static string ReadAllText(string path, bool throwOnError)
        {
            try
            {
                // FileNotFoundException and DirectoryNotFoundException are IOExceptions, so
                // without throwOnError a missing file gives "".
                return File.ReadAllText(MapPath(path));
            }
            catch (Exception e) when (!throwOnError && (e is IOException || e is UnauthorizedAccessException))
            {
                return "";
            }
        }

        /// <summary>Creates the file empty, with its folder, where it is missing.</summary>
        public static void EnsureFileExists(string path)
        {
            var file = MapPath(path);
            if (!File.Exists(file))
            {
                // GetFullPath gives a bare file name a folder to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.WriteAllText(file, "");
            }
        }

        public static StreamWriter CreateText(string path)
        {
            // Overwrites the file, as UTF-8 without a byte order mark.
            return new StreamWriter(MapPath(path), false, new System.Text.UTF8Encoding(false), 65536);
        }
    }
}
