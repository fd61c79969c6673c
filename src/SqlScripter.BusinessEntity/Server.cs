/*
 * Gathers what was collected for one server: key/value detail files, its databases, disks, linked
 * servers, agent jobs, DTS and SSIS packages, and counts of script and package files by type.
 */
using System;
using System.Collections.Generic;

namespace SqlScripter.BusinessEntity
{
    public class Server
    {
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Readme and Databases look up keys without regard to case, so Master and master find the
        /// same entry. The other dictionaries compare keys exactly.
        /// </summary>
        public Dictionary<string, string> Readme { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Info { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Config { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, Database> Databases { get; } = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        public List<TsvRow> Disks { get; set; } = new List<TsvRow>();
        public Dictionary<string, string> LinkedServers { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AgentJobs { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, DtsPackage> DtsPackages { get; set; } = new Dictionary<string, DtsPackage>();
        public Dictionary<string, SSISPackage> SSISPackages { get; set; } = new Dictionary<string, SSISPackage>();

        /// <summary>
        /// As fields rather than properties, these counters can be passed by ref, for example to
        /// Interlocked.Increment.
        /// </summary>
        public int Exe;
        public int Bat;
        public int Vbs;
        public int Cmd;
        public int Ps1;
        public int Dts;
        public int Dtsx;
    }
}
