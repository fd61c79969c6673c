/*
 * Loads scripted server data, scans each database's .sql object scripts, counts object kinds,
 * encrypted objects and cross-database references, and runs rules on them through one
 * RuleProcessor per server, logging per-database result counts to the console. LoadData fills
 * Servers, and InspectDatabaseCode then creates and stores a RuleProcessor for each chosen server
 * in ServerRuleProcessor. GenerateHtmlReport looks those processors up and removes them, so it
 * must follow inspection of the same servers. GenerateTsvSummary reads the DatabaseInfo entries
 * and RuleResults that inspection fills, for every server in Servers. Databases of one server are
 * inspected in parallel, so shared counters use Interlocked and ConcurrentDictionary.
 */
using SqlScripter.Analyzer;
using SqlScripter.BusinessEntity;
using SqlScripter.BusinessLogic.Rules;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SqlScripter.BusinessLogic
{
    /// <summary>
    /// Holds the loaded servers and, between inspection and HTML reporting, each server's
    /// RuleProcessor.
    /// </summary>
    class ReportGenerator
    {
        /// <summary>
        /// Returns the result of ServerReader.LoadData, which is handed the Servers list. On
        /// success it finishes the current console line with SqlMayorVersion from the last server
        /// in Servers. On failure it only ends the line.
        /// </summary>
        public bool LoadData(string dir)
        {
            bool result = ServerReader.LoadData(dir, Servers);

            if (result)
            {
                Console.WriteLine(" " + Servers.Last().Info["SqlMayorVersion"]);
            }
            else
            {
                Console.WriteLine();
            }

            return result;
        }

        /// <summary>
        /// Inspects one server when selectedServer is given, otherwise every server in Servers. A
        /// first pass registers a fresh RuleProcessor per server with Dictionary.Add, which throws
        /// if that server already has one. This happens when a server is inspected twice without
        /// GenerateHtmlReport removing its entry in between.
        /// </summary>
        public void InspectDatabaseCode(bool skipRuleEvaluation, Server selectedServer = null)
        {
            var serverList = (selectedServer != null) ? new List<Server>{ selectedServer } : Servers;             
            foreach(Server server in serverList)
            {
                var ruleProcessor = new RuleProcessor();
                ServerRuleProcessor.Add(server, ruleProcessor);             
            }

            ConsoleLogger.LogInfo("");

            foreach (Server server in serverList)
            {
                // For each server, metadata is loaded and StartOfBatch is called before any
                // database is inspected. EndOfBatch runs only after Parallel.ForEach has returned,
                // which is after all of that server's databases are done.
                RuleProcessor ruleProcessor = ServerRuleProcessor[server];
                ConsoleLogger.LogInfo("Loading Server Metadata: " + server.Name);
                ruleProcessor.LoadServerMetadata(server.Path);
                ruleProcessor.StartOfBatch();
                ConsoleLogger.LogInfo("Processing server: " + server.Name);
                // Built once per server and shared by all database tasks below. Building it also
                // resets every database's CrossDbCalls, so counts from an earlier run are dropped.
                Searcher<KeyValuePair<string, string>> crossDbSearcher = GenerateCrossDbSearcher(server);

                // All databases of the server run concurrently with the same ruleProcessor and
                // searcher. Console lines from different databases can therefore interleave.
                Parallel.ForEach(server.Databases.Values, db => {                                                           //Foreach db
                        InspectDatabaseCode(ruleProcessor, db, crossDbSearcher, skipRuleEvaluation);
                
                        // Groups this database's results by rule name, once per severity, and
                        // sorts each set of groups by rule name. Messages are logged as info,
                        // warnings as warnings and errors as errors, in that order.
                        var messages = from rules in db.RuleResults where rules.Severity == RuleResult.ResultSeverity.Message group rules by rules.RuleName into s orderby s.Key ascending select s;
                        var warnings = from rules in db.RuleResults where rules.Severity == RuleResult.ResultSeverity.Warning group rules by rules.RuleName into s orderby s.Key ascending select s;
                        var errors = from rules in db.RuleResults where rules.Severity == RuleResult.ResultSeverity.Error group rules by rules.RuleName into s orderby s.Key ascending select s;

                        // Tracks whether any rule line was logged for this database; if none was,
                        // a single OK line is logged instead.
                        bool written = false;

                        foreach (var message in messages)
                        {
                            if (message.Count() > 0)
                            {
                                written = true;
                                // Line layout: server and database name padded to 60 characters,
                                // the rule name padded to 30, then the count with group separators
                                // padded left to 5. For example, 1234 becomes "1,234" under an
                                // en-US culture.
                                ConsoleLogger.LogInfo("   " + (server.Name + " " + db.Name).PadRight(60) + "   " + message.Key.PadRight(30) + ": " + message.Count().ToString("n0").PadLeft(5));
                            }
                        }

                        foreach (var warning in warnings)
                        {
                            if (warning.Count() > 0)
                            {
                                written = true;
                                ConsoleLogger.LogWarning("   " + (server.Name + " " + db.Name).PadRight(60) + "   " + warning.Key.PadRight(30) + ": " + warning.Count().ToString("n0").PadLeft(5));
                            }
                        }

                        foreach (var error in errors)
                        {
                            if (error.Count() > 0)
                            {
                                written = true;
                                ConsoleLogger.LogError("   " + (server.Name + " " + db.Name).PadRight(60) + "   " + error.Key.PadRight(30) + ": " + error.Count().ToString("n0").PadLeft(5));
                            }
                        }

                        if (written == false)
                        {
                            ConsoleLogger.LogInfo("   " + (server.Name + " " + db.Name).PadRight(60) + "   OK");
                        }
                    });

                ruleProcessor.EndOfBatch();
            }
        }

        /// <summary>
        /// Writes an HTML report per server using the RuleProcessor stored by InspectDatabaseCode.
        /// The indexer throws if the server was not inspected first. The config is loaded from the
        /// current working directory.
        /// </summary>
        public void GenerateHtmlReport(Server selectedServer = null)
        {
            var serverList = (selectedServer != null) ? new List<Server> { selectedServer } : Servers;
            ConsoleLogger.LogInfo("");
            ConsoleLogger.LogInfo("Generating Reports");

            var htmlReport = new HtmlReport();
            htmlReport.LoadConfig(".");
            
            foreach (Server server in serverList.ToList())
            {
                htmlReport.GenerateServerReport(server, ServerRuleProcessor[server], server.Path);

                // Dropping the entry after reporting lets InspectDatabaseCode register the server
                // again later. A second report for the same server needs a new inspection.
                ServerRuleProcessor.Remove(server);
            }
        }

        /// <summary>
        /// Builds one case-sensitive searcher over patterns made of a separator character, the
        /// upper-cased database name and a dot, each mapped back to the database's real name. For
        /// database Sales this gives " SALES.", "(SALES.", "[SALES." and so on. The dot is removed
        /// from the separators, so a name preceded by a dot is not matched. A bracketed name such
        /// as [SALES].dbo is not matched either, because the dot must follow the name directly.
        /// </summary>
        private static Searcher<KeyValuePair<string, string>> GenerateCrossDbSearcher(Server server)
        {
            var dbNames = new List<KeyValuePair<string, string>>();
            foreach (Database db in server.Databases.Values)
            {
                // ConcurrentDictionary because tasks for different databases can add counts to the
                // same referenced database at once.
                db.CrossDbCalls = new ConcurrentDictionary<string, int>();
                string separators = "()[]{}/\\<>+-*=%&$#?!@'\".,;\n\r\t ".Replace(".", "");
                foreach (char separator in separators) dbNames.Add(new KeyValuePair<string, string>(separator + db.Name.ToUpperInvariant() + ".", db.Name));
            }

            return Searcher<KeyValuePair<string, string>>.CreateCaseSensitive(dbNames, (KeyValuePair<string, string> t) => t.Key);
        }

        /// <summary>
        /// Scans one database's script files and records results in db.RuleResults. Each SqlCode it
        /// builds shares that list, so the rule processor's findings accumulate there. Object
        /// counters are incremented only for objects the filter sends to evaluation. Cross-database
        /// references are counted for every script whose name ends in "].sql".
        /// </summary>
        private void InspectDatabaseCode(RuleProcessor ruleProcessor, Database db, Searcher<KeyValuePair<string, string>> crossDbSearcher, bool skipRuleEvaluation)
        {
            // A fresh list per run, so results from an earlier inspection of this database are
            // discarded.
            db.RuleResults = new List<RuleResult>();


            // Length of the parent folder of db.Path, used to make script paths relative to it.
            // For db.Path "C:\out\SRV1\Sales" the length is 11. The script
            // "C:\out\SRV1\Sales\Procs\[dbo].[P1].sql" then becomes "Sales\Procs\[dbo].[P1].sql"
            // after Substring(12).
            int baseDirLength = Path.GetDirectoryName(db.Path).Length;
            var scriptList = FolderManager.GetFiles(db.Path, "[*.sql", SearchOption.AllDirectories);
            int currentFile = 0;
            int totalFile = scriptList.Length;
            
            foreach (var script in scriptList)
            {
                currentFile++;
                // Progress is logged only at every 10,000th file, such as 10,000 and 20,000, so
                // small databases log no progress.
                if (currentFile % 10000 == 0)
                {
                    ConsoleLogger.LogInfo("   " + db.Server.Name + " " + db.Name + " (" + currentFile.ToString("n0") + "/" + totalFile.ToString("n0") + ")");
                }

                // Keeps only names ending in "].sql", ignoring case; "[dbo].[P1].sql" passes and
                // "[dbo].[P1].sql.bak" does not.
                if (script.EndsWith("].sql", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The object name is the file name without ".sql", for example "[dbo].[P1]".
                    // The type is derived from the full script path.
                    var sqlCode = new SqlCode(FolderManager.ReadAllText(script, false), null, null)
                    {
                        Path = script.Substring(baseDirLength + 1),
                        ServerName = db.Server.Name,
                        DbName = db.Name,
                        ObjectType = PathHelper.GetObjectType(script),
                        ObjectName = System.IO.Path.GetFileNameWithoutExtension(script),
                        RuleResults = db.RuleResults,
                    };

                    // Each match adds one to the referenced database's counter, keyed by the name
                    // of the database holding this script. If code in Sales mentions HR. twice in
                    // a form the searcher reports twice, HR.CrossDbCalls["Sales"] grows by 2.
                    // References to the database itself are counted too. Counting happens before
                    // the exclusion check, so excluded objects still contribute.
                    foreach (SearchResult<KeyValuePair<string, string>> result in crossDbSearcher.FindAll(sqlCode.NormalizedTextNoStrings))
                    {
                        Database crossDb;
                        if(db.Server.Databases.TryGetValue(result.Item.Value, out crossDb))
                        {
                            crossDb.CrossDbCalls.AddOrUpdate(db.Name, 1, (key, oldValue) => oldValue + 1);
                        }
                    }

                    string excludedReason = null;
                    // The filter decides the object's fate. ExcludeObject records one Message
                    // result per exclusion reason per database, and further objects excluded for
                    // the same reason add nothing. EvaluteCode counts and evaluates the object.
                    // Any other action leaves it uncounted and unevaluated.
                    DynamicFilterRule.NextAction nextAction = ruleProcessor.GetExcludeReason(sqlCode, ref excludedReason);
                    if (nextAction == DynamicFilterRule.NextAction.ExcludeObject)
                    {
                        if (sqlCode.RuleResults.FindIndex(t => t.RuleName == excludedReason) == -1)
                            sqlCode.AddResult(RuleResult.ResultSeverity.Message, excludedReason, StringHelper.FormatToTitle(excludedReason));
                    }
                    else if (nextAction == DynamicFilterRule.NextAction.EvaluteCode)
                    {
                        // Objects whose normalized text contains WITH ENCRYPTION are counted by
                        // kind, with the three function kinds sharing one counter. Any other kind
                        // triggers Debug.Fail, which reports only in builds with DEBUG defined.
                        if (SqlNormalizer.IndexOfKeyword(sqlCode.NormalizedTextNoStrings, "WITH ENCRYPTION") != -1)
                        {
                            switch (sqlCode.ObjectType)
                            {                                
                                case SqlObjectType.CtStoredProcedure:
                                    // Interlocked.Increment takes its target by ref, so these
                                    // counters must be fields of Database, not properties.
                                    Interlocked.Increment(ref db.EncryptedProcedures);
                                    break;
                                case SqlObjectType.CtView:
                                    Interlocked.Increment(ref db.EncryptedViews);
                                    break;
                                case SqlObjectType.CtTrigger:
                                    Interlocked.Increment(ref db.EncryptedTriggers);
                                    break;
                                case SqlObjectType.CtFunctionInlined:
                                    Interlocked.Increment(ref db.EncryptedFunctions);
                                    break;
                                case SqlObjectType.CtFunctionMultiLine:
                                    Interlocked.Increment(ref db.EncryptedFunctions);
                                    break;
                                case SqlObjectType.CtFunctionScalar:
                                    Interlocked.Increment(ref db.EncryptedFunctions);
                                    break;
                                default:
                                    Debug.Fail("Unspected sqlCode.ObjectType: " + sqlCode.ObjectType.ToString());
                                    break;
                            }
                        }

                        // Adds each evaluated object to the database's totals. Function kinds
                        // share Functions, and standalone procedures and triggers go into the same
                        // totals as ordinary ones. ActiveScript, ExtendedProcedure and unlisted
                        // kinds are not counted.
                        switch (sqlCode.ObjectType)
                        {
                            case SqlObjectType.CtTable:
                                Interlocked.Increment(ref db.Tables);
                                break;
                            case SqlObjectType.CtStoredProcedure:
                                Interlocked.Increment(ref db.Procedures);
                                break;
                            case SqlObjectType.CtView:
                                Interlocked.Increment(ref db.Views);
                                break;
                            case SqlObjectType.CtTrigger:
                                Interlocked.Increment(ref db.Triggers);
                                break;
                            case SqlObjectType.CtFunctionInlined:
                                Interlocked.Increment(ref db.Functions);
                                break;
                            case SqlObjectType.CtFunctionMultiLine:
                                Interlocked.Increment(ref db.Functions);
                                break;
                            case SqlObjectType.CtFunctionScalar:
                                Interlocked.Increment(ref db.Functions);
                                break;
                            case SqlObjectType.AgentJobStep:
                                Interlocked.Increment(ref db.Functions);
                                break;
                            case SqlObjectType.StandaloneProcedure:
                                Interlocked.Increment(ref db.Procedures);
                                break;
                            case SqlObjectType.StandaloneTrigger:
                                Interlocked.Increment(ref db.Triggers);
                                break;
                            case SqlObjectType.ActiveScript:
                                break;
                            case SqlObjectType.ExtendedProcedure:
                                break;
                            default:
                                break;
                        }
                        // Skipping rule evaluation still counts objects, cross-database references
                        // and exclusion messages.
                        if (skipRuleEvaluation == false)
                        {
                            ruleProcessor.EvalRules(sqlCode);
                        }
                    }

                    sqlCode = null;
                }
            }

      
            // Counters are stored as invariant-culture strings. GenerateTsvSummary later reads
            // "Extended Stored Procedures" back through AsLong, and the other values as text.
            db.DatabaseInfo["Tables"] = db.Tables.ToString(System.Globalization.CultureInfo.InvariantCulture);
            db.DatabaseInfo["Stored Procedures"] = db.Procedures.ToString(System.Globalization.CultureInfo.InvariantCulture);
            db.DatabaseInfo["Functions"] = db.Functions.ToString(System.Globalization.CultureInfo.InvariantCulture);
            db.DatabaseInfo["Views"] = db.Views.ToString(System.Globalization.CultureInfo.InvariantCulture);
            db.DatabaseInfo["Triggers"] = db.Triggers.ToString(System.Globalization.CultureInfo.InvariantCulture);
            db.DatabaseInfo["Extended Stored Procedures"] = db.ExtendedStoredProcedures.Count().ToString(System.Globalization.CultureInfo.InvariantCulture);
            foreach (var extendedStoredProcedure in db.ExtendedStoredProcedures)
            {
                // Each extended stored procedure becomes a SqlCode whose text is its Dll value.
                // Its path is the database folder name plus "\ExtendedStoredProcedures.tsv", for
                // example "Sales\ExtendedStoredProcedures.tsv". These objects bypass the exclusion
                // filter.
                SqlCode sqlCode = new SqlCode(extendedStoredProcedure.GetString("Dll"), null, null)
                {
                    Path = System.IO.Path.GetFileName(db.Path) + @"\ExtendedStoredProcedures.tsv",
                    ServerName = db.Server.Name,
                    DbName = db.Name,
                    ObjectType = SqlObjectType.ExtendedStoredProcedure,
                    ObjectName = extendedStoredProcedure.GetString("Name"),
                    RuleResults = db.RuleResults,
                };

                // Runs whatever skipRuleEvaluation was passed to the caller.
                ruleProcessor.EvalRules(sqlCode);
            }
        }

        /// <summary>
        /// Writes two tab-separated files into outputPath, one row per server and one row per
        /// database of every server. In each call, every formatter sits at the same position as its
        /// header, as the trailing column comments show. A new column needs a header and a
        /// formatter at matching positions.
        /// </summary>
        public void GenerateTsvSummary(string outputPath)
        {
            // "Group" is always "Group 1". SQL Version and Patch Level both come from
            // SqlMinorVersion. SQL Edition drops the word "Edition", so "Enterprise Edition"
            // becomes "Enterprise". Is Clustered is 0 only for the exact text "0" and 1 otherwise.
            // User Databases excludes names in SystemAndSampleDbNames. Rule columns sum matching
            // results across the server's databases. Alias in order by, Using Extended SP and
            // ActiveX CreateObject count only Error results. Dynamic SQL combines Sp_Execute and
            // Execute.
            TxtTsvWriter.SaveTSV(Path.Combine(outputPath, "SummaryServer.tab"), new[] {
                "Group", "Server Name", "OS Version", "SQL Version", "SQL Patch Level", "SQL Edition", "Physical Memory MB", "Processors", "Processor Type", "Server Collation",
                "Is Clustered", "Databases", "User Databases", "Extended SP", "Non Ansi Joins", "Alias in order by", "Using Extended SP", "Using For Xml Auto", "Ole Automation", 
                "Using ActiveX CreateObject", "Using Xp_cmdshell", "Insert Select With Order By", "Dynamic SQL", "Hardcoded Paths", "Hardcoded ServerName", "OpenRowset OpenQuery OpenDatasource",
                "Linked Servers", "SQL Agent Jobs", "DTSs", "Db Connections In DTSs", "Text Connections In DTSs", "Excel Connections In DTSs", "ActiveX Script Tasks In DTSs", 
                "SQL Scripts Tasks In DTSs", "Non Ansi Joins In DTSs", ".exe", ".bat", ".vbs", ".cmd", ".ps1", ".dts", ".dtsx",
            }, Servers, new TxtTsvWriter.ValueFormater<Server>[] {
                s => "Group 1",
                s => s.Name,
                s => VersionHelper.FormatShortWindowsVersion(s.Info["WindowsVersion"]), //"OS Version",
                s => VersionHelper.FormatMayorVersion(s.Info["SqlMinorVersion"]), //"SQL Version",
                s => VersionHelper.FormatMinorVersion(s.Info["SqlMinorVersion"]), //"SQL Patch Level",
                s => s.Info["SqlEdition"].Replace("Edition", "").Trim(), //"SQL Edition",
                s => s.Info["PhysicalMemoryMB"], //"Physical Memory MB", 
                s => s.Info["ProcessorCount"], //"Processors", 
                s => s.Info["ProcessorType"], //"Processor Type", 
                s => s.Info["ServerCollation"], //"Server Collation",
                s => s.Info["IsClustered"] == "0" ? 0 : 1, //"Is Clustered",
                s => s.Databases.Count(), //"Databases", 
                s => s.Databases.Count(db => !SystemAndSampleDbNames.Contains(db.Value.Name)), //"User Databases", 
                s => s.Databases.Values.Sum(db => AsLong(db.DatabaseInfo["Extended Stored Procedures"])), //"Extended SP", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(NonAnsiJoin))), //"Non Ansi Joins", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(OrderByWithAlias) && t.Severity == RuleResult.ResultSeverity.Error)), //"Alias in order by", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(UsingExtendedStoredProcedures) && t.Severity == RuleResult.ResultSeverity.Error)), //"Using Extended SP", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(UsingForXmlAuto))), //"Using For Xml Auto", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(OleAutomationProcedures))), //"Ole Automation", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(ActivexCreateObject) && t.Severity == RuleResult.ResultSeverity.Error)), //"Using ActiveX CreateObject", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(Xp_cmdshell))), //"Using Xp_cmdshell", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(InsertSelectWithOrderBy))), //"Insert Select With Order By", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(Sp_Execute) || t.RuleName == nameof(Execute))), //"Dynamic SQL", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(AbsolutePath))), //"Hardcoded Paths", 
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(HardcodedServerName))), //"Hardcoded ServerName",
                s => s.Databases.Values.Sum(db => db.RuleResults.Count(t => t.RuleName == nameof(OpenDatasource) || t.RuleName == nameof(OpenDataset) || t.RuleName == nameof(OpenQuery) || t.RuleName == nameof(OpenRowset))), //"OpenRowset OpenQuery OpenDatasource",
                s => s.LinkedServers.Count(), //"Linked Servers",
                s => s.AgentJobs.Count(), //"SQL Agent Jobs", 
                s => s.DtsPackages.Count(), //"DTSs", 
                s => s.DtsPackages.Values.Sum(dts => dts.DbConnections), //"Db Connections In DTSs", 
                s => s.DtsPackages.Values.Sum(dts => dts.TextConnections), //"Text Connections In DTSs", 
                s => s.DtsPackages.Values.Sum(dts => dts.ExcelConnections), //"Excel Connections In DTSs", 
                s => s.DtsPackages.Values.Sum(dts => dts.ActiveXScripts), //"ActiveX Script Tasks In DTSs", 
                s => s.DtsPackages.Values.Sum(dts => dts.SqlScripts), //"SQL Scripts Tasks In DTSs", 
                s => s.DtsPackages.Values.SelectMany(dts => dts.RuleResults).Count(t => t.RuleName == nameof(NonAnsiJoin)), //"Non Ansi Joins In DTSs", 
                s => s.Exe,
                s => s.Bat,
                s => s.Vbs,
                s => s.Cmd,
                s => s.Ps1,
                s => s.Dts,
                s => s.Dtsx,
            });

            // Sizes are converted from bytes to whole megabytes by integer division. For example,
            // 5,000,000 bytes gives 4,882 after the first division and 4 after the second. The
            // Tables column counts TableSizes entries, not the table scripts counted during
            // inspection. Rule columns follow the same severity choices as the server file.
            TxtTsvWriter.SaveTSV(Path.Combine(outputPath, "SummaryDatabase.tab"), new[] {
                "Group", "Server Name", "Database Name", "DbId", "User DB", "Collation", "Compatibility Level", "Database File Size MB", "Table Size MB", "Log File Size MB", 
                "Tables", "Tables >500MB", "Stored Procedures", "Triggers", "Views", "Functions", "Extended SP", "Non Ansi Joins", "Alias in order by", "Using Extended SP",
                "Using For Xml Auto", "Ole Automation", "Using ActiveX CreateObject", "Using Xp_cmdshell", "Insert Select With Order By", "Dynamic SQL", "Hardcoded Paths", "Hardcoded ServerName", "OpenRowset OpenQuery OpenDatasource",
            }, Servers.SelectMany(t => t.Databases.Values), new TxtTsvWriter.ValueFormater<Database>[] {
                db => "Group 1",
                db => db.Server.Name, //"Server Name", 
                db => db.Name, //"Database Name", 
                db => db.DbId, //"DbId", 
                db => SystemAndSampleDbNames.Contains(db.Name) ? 0 : 1, //"User DB", 
                db => db.DatabaseInfo["Collation"], //"Collation", 
                db => db.DatabaseInfo["Compatibility Level"], //"Compatibility Level", 
                db => AsLong(db.DatabaseInfo["Database Files Size"]) / 1024 / 1024, //"Database File Size MB", 
                db => AsLong(db.DatabaseInfo["Table Size"]) / 1024 / 1024, //"Table Size MB", 
                db => AsLong(db.DatabaseInfo["Log Files Size"]) / 1024 / 1024, //"Log File Size MB", 
                db => db.TableSizes.Count(), //"Tables", 
                db => db.DatabaseInfo["Tables >500 MB With Blobs"], //"Tables >500MB", 
                db => db.DatabaseInfo["Stored Procedures"], //"Stored Procedures", 
                db => db.DatabaseInfo["Triggers"], //"Triggers", 
                db => db.DatabaseInfo["Views"], //"Views", 
                db => db.DatabaseInfo["Functions"], //"Functions", 
                db => AsLong(db.DatabaseInfo["Extended Stored Procedures"]), //"Extended SP", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(NonAnsiJoin)), //"Non Ansi Joins", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(OrderByWithAlias) && t.Severity == RuleResult.ResultSeverity.Error), //"Alias in order by", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(UsingExtendedStoredProcedures) && t.Severity == RuleResult.ResultSeverity.Error), //"Using Extended SP", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(UsingForXmlAuto)), //"Using For Xml Auto", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(OleAutomationProcedures)), //"Ole Automation", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(ActivexCreateObject) && t.Severity == RuleResult.ResultSeverity.Error), //"Using ActiveX CreateObject", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(Xp_cmdshell)), //"Using Xp_cmdshell", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(InsertSelectWithOrderBy)), //"Insert Select With Order By", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(Sp_Execute) || t.RuleName == nameof(Execute)), //"Dynamic SQL", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(AbsolutePath)), //"Hardcoded Paths", 
                db => db.RuleResults.Count(t => t.RuleName == nameof(HardcodedServerName)), //"Hardcoded ServerName",
                db => db.RuleResults.Count(t => t.RuleName == nameof(OpenDatasource) || t.RuleName == nameof(OpenDataset) || t.RuleName == nameof(OpenQuery) || t.RuleName == nameof(OpenRowset)), // "OpenRowset OpenQuery OpenDatasource",
            });
        }

        /// <summary>
        /// Parses with invariant culture. long.Parse throws on null, on text that is not an integer
        /// and on values outside the long range.
        /// </summary>
        private long AsLong(string text)
        {
            return long.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Filled by LoadData. Its last element is the one LoadData reports on success.
        /// </summary>
        public List<Server> Servers = new List<Server>();
        /// <summary>
        /// Only touched outside Parallel.ForEach, so a plain Dictionary suffices. Entries live from
        /// InspectDatabaseCode until GenerateHtmlReport removes them.
        /// </summary>
        private Dictionary<Server, RuleProcessor> ServerRuleProcessor = new Dictionary<Server, RuleProcessor>();
        /// <summary>
        /// Names treated as non-user databases in the summaries. Contains here uses default string
        /// equality, which is case-sensitive, so "Master" would count as a user database.
        /// </summary>
        static string[] SystemAndSampleDbNames = { "master", "model", "msdb", "tempdb", "dbastats", "MDW", "pubs", "Northwind", "AdventureWorks", "AdventureWorks2008", "AdventureWorks2008R2", "AdventureWorks2012", "AdventureWorks2014", "AdventureWorksDW", "AdventureWorksDW2008", "AdventureWorksDW2008R2", "AdventureWorksDW2012", "AdventureWorksDW2014", "AdventureWorksLT", "AdventureWorksLT2008", "AdventureWorksLT2008R2", "AdventureWorksLT2012", "AdventureWorksLT2014", "ReportServer", "ReportServerTempDB" };
    }
}
