/*
 * Turns Windows and SQL Server version numbers, and compatibility levels, into product names by
 * looking up their first two dotted parts in two fixed tables. A version not in a table comes back
 * unchanged, and the long formats then add no parentheses, since they compare the name with the
 * input to detect a miss.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlScripter.BusinessLogic
{
    public static class VersionHelper
    {
        static readonly Dictionary<string, string> WindowsVersions = new Dictionary<string, string>
        {
            { "5.0", "Windows 2000" },
            { "5.2", "Windows Server 2003" },
            { "6.0", "Windows Server 2008" },
            { "6.1", "Windows Server 2008 R2" },
            { "6.2", "Windows Server 2012" },
            { "6.3", "Windows Server 2012 R2" },
            { "10.0", "Windows Server 2016" },
        };

        static readonly Dictionary<string, string> SqlVersions = new Dictionary<string, string>
        {
            { "8.0", "SQL Server 2000" },
            { "9.0", "SQL Server 2005" },
            { "10.0", "SQL Server 2008" },
            { "10.50", "SQL Server 2008 R2" },
            { "11.0", "SQL Server 2012" },
            { "12.0", "SQL Server 2014" },
            { "13.0", "SQL Server 2016" },
            { "14.0", "SQL Server 2017" },
            { "15.0", "SQL Server 2019" },
            { "16.0", "SQL Server 2022" },
        };

        /// <summary>"6.3.9600" -> "Windows Server 2012 R2 (6.3.9600)".</summary>
        public static string FormatWindowsVersion(string version)
        {
            var name = FormatShortWindowsVersion(version);
            // "6.3" alone gives "Windows Server 2012 R2 (6.3)"; "5.1.2600" is not in the table and
            // is returned as is.
            return name == version ? version : name + " (" + version + ")";
        }

        /// <summary>"6.3.9600" -> "Windows Server 2012 R2".</summary>
        public static string FormatShortWindowsVersion(string version)
        {
            // "10.0.17763" is looked up as "10.0", Windows Server 2016.
            return WindowsVersions.TryGetValue(FirstParts(version, 2), out var name) ? name : version;
        }

        /// <summary>"11.0.6020.0" -> "SQL Server 2012".</summary>
        public static string FormatMayorVersion(string version)
        {
            // Parts compare as text, so "10.50.6000" finds SQL Server 2008 R2 while "10.5" finds
            // nothing.
            return SqlVersions.TryGetValue(FirstParts(version, 2), out var name) ? name : version;
        }

        /// <summary>"11.0.6020.0" -> "SQL Server 2012 (11.0.6020)".</summary>
        public static string FormatMinorVersion(string version)
        {
            var name = FormatMayorVersion(version);
            // Three parts are shown: "11.0.6020.0" gives "SQL Server 2012 (11.0.6020)".
            return name == version ? version : name + " (" + FirstParts(version, 3) + ")";
        }

        /// <summary>A compatibility level, 110 -> "SQL Server 2012".</summary>
        public static string FormatSqlVersion(long compatibilityLevel)
        {
            // Tens become the major part and units the minor: 110 gives "11.0", 105 gives "10.50",
            // SQL Server 2008 R2, and 65 gives "6.50", which is not in the table, so "65" is
            // returned.
            var version = (compatibilityLevel / 10).ToString(CultureInfo.InvariantCulture) + "." + (compatibilityLevel % 10 == 0 ? "0" : (compatibilityLevel % 10 * 10).ToString(CultureInfo.InvariantCulture));
            return SqlVersions.TryGetValue(version, out var name) ? name : compatibilityLevel.ToString(CultureInfo.InvariantCulture);
        }

        static string FirstParts(string version, int count)
        {
            // A null version gives an empty string; a version with fewer parts than count keeps
            // them all.
            return string.Join(".", (version ?? "").Split('.').Take(count));
        }
    }
}
