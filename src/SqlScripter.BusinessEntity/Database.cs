/*
 * Holds what was gathered for one database of a server: key/value details, tab-separated listings
 * of sizes, backups, files and extended procedures, its rule results, a count of cross-database
 * calls per name, and object counters.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SqlScripter.BusinessEntity
{
    public class Database
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public int DbId { get; set; }
        public Server Server { get; set; }
        public Dictionary<string, string> DatabaseInfo { get; set; } = new Dictionary<string, string>();
        public List<TsvRow> TableSizes { get; set; } = new List<TsvRow>();
        public List<TsvRow> BackupHistory { get; set; } = new List<TsvRow>();
        public List<TsvRow> DatabaseFiles { get; set; } = new List<TsvRow>();
        public List<TsvRow> ExtendedStoredProcedures { get; set; } = new List<TsvRow>();
        public List<RuleResult> RuleResults { get; set; } = new List<RuleResult>();
        /// <summary>
        /// A ConcurrentDictionary lets several threads add or update call counts for the same name
        /// without taking a lock.
        /// </summary>
        public ConcurrentDictionary<string, int> CrossDbCalls { get; set; } = new ConcurrentDictionary<string, int>();

        // Fields, not properties: ReportGenerator counts them with Interlocked.
        public int Tables;
        public int Procedures;
        public int Views;
        public int Triggers;
        public int Functions;
        public int EncryptedProcedures;
        public int EncryptedViews;
        public int EncryptedTriggers;
        public int EncryptedFunctions;
    }
}
