/*
 * Builds the per-server inventory report: an HTML server page, an HTML batch page for Agent jobs,
 * DTS and SSIS packages, a tab-separated rule-results file and a tab-separated SSIS connection
 * list, all named from the escaped server name. GenerateServerReport drives everything in a fixed
 * order, writing server, disk, database, rule, backup and per-database sections before handing the
 * batch page to the package and job processors. Agent job processing fills a shared list of job
 * commands that SSIS processing then searches to tell which jobs call each package. The trace
 * analyzer built by ProcessTraces is passed on to the cross-database dependency step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SqlScripter.BusinessEntity;
using SqlScripter.BusinessLogic.Analyzer;
using SqlScripter.BusinessLogic.Rules;

namespace SqlScripter.BusinessLogic
{
	/// <summary>
	/// Holds one analyzer per batch artifact kind; the same instance is reused for every server
	/// this object reports on.
	/// </summary>
	class HtmlReport
	{
		readonly AgentJobAnalyzer agentJobAnalyzer = new AgentJobAnalyzer();
		readonly DtsAnalyzer dtsAnalyzer = new DtsAnalyzer();
		readonly SSISAnalyzer ssisAnalyzer = new SSISAnalyzer();
		readonly FilenameAnalyzer filenameAnalyzer = new FilenameAnalyzer();

		/// <summary>
		/// Passes one configuration path to each of the four analyzers held in the fields; the
		/// trace analyzer made in ProcessTraces loads its own configuration from the current
		/// directory instead.
		/// </summary>
		public void LoadConfig(string path)
		{
			agentJobAnalyzer.LoadConfig(path);
			dtsAnalyzer.LoadConfig(path);
			ssisAnalyzer.LoadConfig(path);
			filenameAnalyzer.LoadConfig(path);
		}

		/// <summary>
		/// Writes every output file for one server into path; server.Readme must hold "Date" and
		/// server.Info the version, edition and cluster keys, or the lookups before the try block
		/// fail.
		/// </summary>
		public void GenerateServerReport(Server server, RuleProcessor ruleProcessor, string path)
		{
			ConsoleLogger.LogInfo("Generating Html Results for " + server.Name);
			var title = server.Name;

			var htmlTitle = title + " (" + AsLocalDate(server.Readme["Date"]) + ")";
			var resultsFilename = EscapeName(server.Name) + ".Server.Inventory.html";
			var batchFilename = EscapeName(server.Name) + ".Batch.Inventory.html";
			// All four output names share the bracketed server name, so the files of one server
			// sort together in the output folder.
			var ruleResultsFilename = EscapeName(server.Name) + ".RuleResults.tab";
			var sqlConnectionsFilename = EscapeName(server.Name) + ".SSISConections.tab";
			// Only rule results already attached to databases go into this file; package and job
			// results are produced later in this method and are not included.
			OutputRuleResults(server, path, ruleResultsFilename);

			// The connection list is opened before the HTML writers and closed after them, so
			// ProcessSSIS can append rows while both pages are still open.
			using (var sqlConnections = new StreamWriter(Path.Combine(path, sqlConnectionsFilename), false, System.Text.Encoding.UTF8, 8096))
			{
				sqlConnections.WriteLine("Path\tPackage\tFound In Jobs\tJobs\tConnection Name\tProvider\tConnection String");
				using (var swServer = new HtmlOutputWriter(path + "\\" + resultsFilename, "TemplatePageLight.htm", htmlTitle))
				{
					using (var swBatch = new HtmlOutputWriter(path + "\\" + batchFilename, "TemplatePageLight.htm", htmlTitle))
					{
						// Any exception in the sections below is written as a subtitle on the
						// server page instead of propagating; the using blocks still dispose all
						// three writers.
						try
						{
							swServer.WriteTitle(htmlTitle);
							swBatch.WriteTitle(htmlTitle);

							var dbs = server.Databases.Values.OrderBy(d => d.Name);
							// Only the text before the first '(' of the formatted Windows version
							// is kept, so "Name (build)" becomes "Name ".
							swServer.WriteSubTitle(VersionHelper.FormatWindowsVersion(server.Info["WindowsVersion"]).Split('(')[0] + " - " + VersionHelper.FormatMinorVersion(server.Info["SqlMinorVersion"]) + " - " + server.Info["SqlEdition"] + (server.Info["IsClustered"] == "1" ? " (Cluster)" : ""));

							WriteServerInfo(server, swServer, dbs);
							WriteDiskInfo(server, swServer, dbs);
							WriteDatabasesSummary(server, swServer, dbs);

							WriteRulesSummary(server, swServer, dbs);

							WriteDatabaseBackupsAndConnectionSummary(server, swServer, dbs);

							// WriteTopTables reports whether it already wrote the database heading
							// with its anchor, so WriteInterestingObjects adds the anchor only
							// when no heading exists yet.
							foreach (var db in dbs)
							{
								ConsoleLogger.LogInfo("Writing HTML Report for " + server.Name + " Db " + db.Name);
								var topTablesWritten = WriteTopTables(path, swServer, db);
								WriteInterestingObjects(path, swServer, db, topTablesWritten);
							}

							WriteNonDefaultConfig(server, swServer);
							WriteLinkedServerDetails(server, swServer);

							swBatch.WriteHtml("<h3>" +
												string.Format("<a href='#AgentJobs'> {0}({1:n0}) <a/> - ", LocalizedText.AgentJobs, server.AgentJobs.Count) +
												string.Format("<a href='#DtsPackages'> {0}({1:n0}) <a/> - ", LocalizedText.DtsPackages, server.DtsPackages.Count) +
												string.Format("<a href='#SSISPackages'> {0}({1:n0}) <a/></h3>", LocalizedText.SSISPackages, server.SSISPackages.Count));

							ProcessFilenames(server, swServer, swBatch);

							// ProcessAgentJobs must run before ProcessSSIS: it fills this list
							// with job commands, which ProcessSSIS scans for each package path to
							// find the calling jobs.
							List<KeyValuePair<string, string>> agentJobsCommands = new List<KeyValuePair<string, string>>();
							ProcessAgentJobs(server, ruleProcessor, batchFilename, swServer, swBatch, agentJobsCommands);
							ProcessDts(server, ruleProcessor, batchFilename, swServer, swBatch);
							ProcessSSIS(server, ruleProcessor, batchFilename, swServer, swBatch, sqlConnections, agentJobsCommands);

							var traceAnalyzer = ProcessTraces(server, ruleProcessor);
							ProcessDependencies(server, traceAnalyzer);
						}
						catch (Exception ex)
						{
							swServer.WriteSubTitle2(ex.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes a single key/value block; linked servers, jobs and packages show a count with a
		/// tooltip listing every key and an anchor to the matching section further down.
		/// </summary>
		private void WriteServerInfo(Server server, HtmlOutputWriter swServer, IOrderedEnumerable<Database> dbs)
		{
			swServer.WriteValues
				(
					new KeyValueDetails(LocalizedText.Windows, server.Info["WindowsVersion"]),
					new KeyValueDetails(LocalizedText.Sql, server.Info["SqlMinorVersion"]),
					new KeyValueDetails(LocalizedText.Processors, AsLong(server.Info["ProcessorCount"])),
					new KeyValueDetails(LocalizedText.MemoryInMB, AsLong(server.Info["PhysicalMemoryMB"])),
					new KeyValueDetails(LocalizedText.Collation, server.Info["ServerCollation"]),
					new KeyValueDetails(LocalizedText.Databases, dbs.Count()),
					new KeyValueDetails(LocalizedText.LinkedServers, new TooltipInfo(server.LinkedServers.Count().ToString("n0"), string.Join("\n", server.LinkedServers.Select(t => t.Key)), "LinkedServers")),
					new KeyValueDetails(LocalizedText.AgentJobs, new TooltipInfo(server.AgentJobs.Count().ToString("n0"), string.Join("\n", server.AgentJobs.Select(t => t.Key)), "AgentJobs")),
					new KeyValueDetails(LocalizedText.DtsPackages, new TooltipInfo(CountAndDistinctCount(server.DtsPackages.Keys), string.Join("\n", server.DtsPackages.Select(t => t.Key)), "DtsPackages")),
					new KeyValueDetails(LocalizedText.SSISPackages, new TooltipInfo(CountAndDistinctCount(server.SSISPackages.Keys), string.Join("\n", server.SSISPackages.Select(t => t.Key)), "SSISPackages"))
				);
		}

		/// <summary>
		/// Counts keys and also counts distinct package names, ignoring folder, extension,
		/// surrounding brackets and case; "a\[Load].dtsx" and "b\load.dtsx" give "2 (1 unique)",
		/// while all-distinct keys show just the count.
		/// </summary>
		private string CountAndDistinctCount(IEnumerable<string> keys)
		{
			var distinctFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var path in keys)
			{
				// Backslashes are turned into forward slashes first so the folder part is stripped
				// whichever separator the key uses.
				var name = Path.GetFileNameWithoutExtension(path.Replace('\\', '/'));
				if (name.StartsWith("[") && name.EndsWith("]"))
				{
					name = name.Substring(1, name.Length - 2);
				}
				distinctFiles.Add(name);
			}

			var count = keys.Count();
			var distinctCount = distinctFiles.Count();
			if (count == distinctCount)
				return count.ToString("n0");
			return string.Format("{0:n0} ({1:n0} unique)", count, distinctCount);
		}

		/// <summary>
		/// Each linked server value is a script file path; the file is ensured to exist before its
		/// link is written.
		/// </summary>
		private void WriteLinkedServerDetails(Server server, HtmlOutputWriter swServer)
		{
			swServer.WriteSubTitle(LocalizedText.LinkedServers, "LinkedServers");
			foreach (var items in server.LinkedServers)
			{
				FolderManager.EnsureFileExists(items.Value);
			}
			// The link target drops everything up to and including the first backslash found from
			// index 2 on, so "S1\Linked\a.sql" links to "Linked\a.sql".
			swServer.WriteValues(new[] { LocalizedText.ObjectName, LocalizedText.Value }, server.LinkedServers, t => new FileLink(t.Value.Substring(t.Value.IndexOf('\\', 2) + 1), t.Key), t => GetLinkedServerInfo(t.Value));
		}

		/// <summary>
		/// Keeps the first batch of the script minus its opening line: text is cut just after the
		/// CRLF that precedes the first "GO" line, then starts after the first CRLF, and the padded
		/// ",@" parameter prefixes and the NULL location, provstr and catalog lines are removed.
		/// </summary>
		private object GetLinkedServerInfo(string filename)
		{
			var script = FolderManager.ReadAllText(filename);
			return script.Substring(0, script.IndexOf("\r\nGO\r\n") + 2).Substring(script.IndexOf("\r\n") + 2).Replace("                       ,@", "").Replace("location=NULL\r\n", "").Replace("provstr=NULL\r\n", "").Replace("catalog=NULL\r\n", "");
		}

		/// <summary>
		/// Lists only the server settings whose name/value pair is not in FilterServerSetting's
		/// list of known defaults.
		/// </summary>
		private void WriteNonDefaultConfig(Server server, HtmlOutputWriter swServer)
		{
			swServer.WriteSubTitle(LocalizedText.NonDefaultServerConfiguration);
			swServer.WriteValues(new[] { LocalizedText.Configuration, LocalizedText.Value }, FilterServerSetting(server.Config), t => t.Key, t => t.Value);
		}

		/// <summary>
		/// Adds the rule results for one database, sorted by object name, and writes nothing when
		/// the database has none.
		/// </summary>
		private void WriteInterestingObjects(string path, HtmlOutputWriter swServer, Database db, bool headerWritten)
		{
			var results = db.RuleResults.OrderBy(t => t.ObjectName);
			if (results.Count() > 0)
			{
				// The anchor named after the database is only added here when WriteTopTables did
				// not write one, so the page never has two anchors with the same name.
				if (headerWritten)
				{
					swServer.WriteSubTitle3(string.Format(LocalizedText.InterestingObjects, db.Name));
				}
				else
				{
					swServer.WriteSubTitle3(string.Format(LocalizedText.InterestingObjects, db.Name), db.Name);
				}

				EnsureFileExists(path, results.Select(t => t.FilePath));

				swServer.WriteValues(new[] { LocalizedText.ObjectName, LocalizedText.Type, LocalizedText.Description, LocalizedText.Code },
									results,
									t => new FileLink(t.FilePath, t.ObjectName),
									t => new FileLink(t.FilePath, t.Severity.ToString()),
									t => new FileLink(t.FilePath, new Bold(t.Description, (t.Severity == RuleResult.ResultSeverity.MustChange))),
									t => new FileLink(t.FilePath, GenerateSnippet(t.Text, t.Position, t.HighlightText))
									);
			}
		}

		/// <summary>
		/// Lists up to ten tables with more than 1,048,576 in "Space Used", largest first, skipping
		/// names that start with '#'; returns true only when that list is non-empty and the
		/// database heading was written.
		/// </summary>
		private bool WriteTopTables(string path, HtmlOutputWriter swServer, Database db)
		{
			var tables = db.TableSizes.Where(t => t.GetLong("Space Used") > 1024 * 1024 && !t.GetString("TableName").StartsWith("#")).OrderByDescending(t => t.GetLong("Space Used")).Take(10);
			if (tables.Count() > 0)
			{
				var dbPath = Path.GetFileName(db.Path);

				swServer.WriteSubTitle2(db.Name, db.Name);
				swServer.WriteSubTitle3(string.Format(LocalizedText.TopTablesBySize, db.Name, AsLong(db.DatabaseInfo["Table Size"]) / 1024d / 1024d, AsLong(db.DatabaseInfo["Database Files Size"]) / 1024d / 1024d), null);

				// Table script paths are built as database folder, "Tables", and escaped
				// "[schema].[table].sql", so the links match the file names used by EscapeName.
				EnsureFileExists(path, tables.Select(t => dbPath + "\\Tables\\" + EscapeName(t.GetString("Schema")) + "." + EscapeName(t.GetString("TableName")) + ".sql"));

				swServer.WriteValues(new[] { LocalizedText.TableName, LocalizedText.Type, LocalizedText.Rows, LocalizedText.ReservedMB, LocalizedText.DataMB, LocalizedText.IndexMB, LocalizedText.ReservedAvgRowSize, LocalizedText.AvgRowSize },
					tables,
					t => new FileLink(dbPath + "\\Tables\\" + EscapeName(t.GetString("Schema")) + "." + EscapeName(t.GetString("TableName")) + ".sql", "[" + t.GetString("Schema") + "].[" + t.GetString("TableName") + "]"),
					t => t.GetString("Type") + (t.GetInt("Blob Columns") > 0 ? " (" + t.GetInt("Blob Columns") + " Blobs)" : ""),
					t => t.GetLong("Rows"),
					t => t.GetLong("Reserve Space") / 1024d / 1024d,
					t => t.GetLong("Space Used") / 1024d / 1024d,
					t => t.GetLong("Index Space Used") / 1024d / 1024d,
					t => t.GetLong("Rows") <= 0 ? (object)null : new Bold((int)(t.GetLong("Reserve Space") / t.GetLong("Rows")), (t.GetLong("Reserve Space") / t.GetLong("Rows") > 4000 && t.GetLong("Reserve Space") > t.GetLong("Space Used") * 2)),
					t => t.GetLong("Rows") <= 0 ? (object)null : (int)(t.GetLong("Space Used") / t.GetLong("Rows")));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes one row per database with backup history, sizes, connections and cross-database
		/// references; the first BackupHistory row is what both "last backup" columns read.
		/// </summary>
		private void WriteDatabaseBackupsAndConnectionSummary(Server server, HtmlOutputWriter swServer, IOrderedEnumerable<Database> dbs)
		{
			swServer.WriteValues
				(new[] { LocalizedText.Db, LocalizedText.CreationDate, LocalizedText.RecoveryMode, LocalizedText.BackupHistory, LocalizedText.LastBackupDays, LocalizedText.BackupTime90percentile, LocalizedText.MaxBackupSize, LocalizedText.LastBackupSize, LocalizedText.DataFileSizeMB, LocalizedText.LogFileSizeMB, LocalizedText.ActiveConnections, LocalizedText.CrossDatabaseReferences },
				dbs,
				db => new TooltipInfo(new Bold(db.Name, Options(db).Length > 0), Options(db) + " " + db.DatabaseInfo["Collation"], db.Name),
				db => AsLocalDate(db.DatabaseInfo["Creation Date"]),
				db => TitleCaps(db.DatabaseInfo["Recovery Model"]),
				db => new TextAndSparkLine("", db.BackupHistory.GroupBy(t =>
					{
						var date = DateTime.Parse(t.GetString("StartDate").Substring(0, 10), CultureInfo.InvariantCulture);
						// Subtracting Day-1 days maps a backup on the 17th of a month to the 1st
						// of that month.
						return date.AddDays(-date.Day + 1);
					}).OrderBy(t => t.Key).Select(t => t.Max(v => v.GetDouble("Size")))),
				db => db.BackupHistory.Count() <= 0 ? (int?)null : (int)Convert.ToDateTime(server.Readme["Date"], CultureInfo.InvariantCulture).Subtract(Convert.ToDateTime(db.BackupHistory.First().GetString("StartDate"), CultureInfo.InvariantCulture)).TotalDays,
				db => (int?)Percentile(90, db.BackupHistory.Select(t => t.GetDouble("Minutes"))),
				db => db.BackupHistory.Count() <= 0 ? (double?)null : db.BackupHistory.Max(t => t.GetLong("Size")) / 1024d / 1024d,
				db => db.BackupHistory.Count() <= 0 ? (double?)null : db.BackupHistory.First().GetLong("Size") / 1024d / 1024d,
				db => AsLong(db.DatabaseInfo["Database Files Size"]) / 1024d / 1024d,
				db => AsLong(db.DatabaseInfo["Log Files Size"]) / 1024d / 1024d,
				db => AsLong(db.DatabaseInfo["Active Connections"]),
				db => string.Join(", ", db.CrossDbCalls.Keys.Distinct().OrderBy(t => t).Where(t => t != db.Name)));
		}

		/// <summary>
		/// Builds a matrix with one column per rule name found in any database (ReferenceAnalisys
		/// excluded) and one row per database; each cell shows the total hit count with a
		/// per-severity tooltip.
		/// </summary>
		private void WriteRulesSummary(Server server, HtmlOutputWriter swServer, IOrderedEnumerable<Database> dbs)
		{
			var ruleNames = server.Databases.SelectMany(db => db.Value.RuleResults, (db, rules) => new { db, rules })
					  .Where(d => d.rules.RuleName != typeof(ReferenceAnalisys).Name)
					  .GroupBy(d => d.rules.RuleName, d => d.rules)
					  .OrderBy(s => s.Key).Select(s => s.Key).ToList();
			// Slot 0 becomes the database column, so rule columns start at index 1 in both
			// ruleNames and rulesToPrint.
			ruleNames.Insert(0, LocalizedText.Db);

			var rulesToPrint = new HtmlOutputWriter.ValueFormater<Database>[ruleNames.Count];
			rulesToPrint[0] = db => new TooltipInfo(new Bold(db.Name, Options(db).Length > 0), Options(db) + " Compatibility " + VersionHelper.FormatSqlVersion(AsLong(db.DatabaseInfo["Compatibility Level"])) + " " + db.DatabaseInfo["Collation"] + " (dbid=" + db.DbId + ")", db.Name);

			for (int i = 1; i < ruleNames.Count; i++)
			{
				// The raw rule name is copied into a loop-local variable before the header entry
				// is replaced with its title form; the lambda must match RuleResults against this
				// raw name, and capturing i instead would read the value it has after the loop.
				string ruleName = ruleNames[i];
				rulesToPrint[i] = db =>
				{
					var infoCount = GetRuleCount(db, ruleName, RuleResult.ResultSeverity.Info);
					var warningCount = GetRuleCount(db, ruleName, RuleResult.ResultSeverity.Warning);
					var mustChangeCount = GetRuleCount(db, ruleName, RuleResult.ResultSeverity.MustChange);
					var ruleErrorCount = GetRuleCount(db, ruleName, RuleResult.ResultSeverity.RuleError);
					// The format string is assembled from only the non-zero severity parts, but
					// all four counts are always passed so placeholders {0} to {3} keep their
					// positions.
					return new TooltipInfo(new NonZero(infoCount + warningCount + mustChangeCount + ruleErrorCount),
						ruleName + "\n" +
						string.Format((infoCount > 0 ? "Info {0:n0}\n" : "") + (warningCount > 0 ? "Warning {1:n0}\n" : "") + (mustChangeCount > 0 ? "Must Change {2:n0}\n" : "") + (ruleErrorCount > 0 ? "Rule Error {3:n0}" : ""), infoCount, warningCount, mustChangeCount, ruleErrorCount), db.Name);
				};
				ruleNames[i] = StringHelper.FormatToTitle(ruleNames[i]);
			}
			swServer.WriteValues(ruleNames.ToArray(), dbs, rulesToPrint);
		}

		/// <summary>
		/// One row per database with sizes, object counts and counts of results from specific
		/// rules; NonZero cells wrap counts that may be zero.
		/// </summary>
		private void WriteDatabasesSummary(Server server, HtmlOutputWriter swServer, IOrderedEnumerable<Database> dbs)
		{
			swServer.WriteValues
			(new[] { LocalizedText.Db, LocalizedText.Compatibility, LocalizedText.DataFileSizeMB, LocalizedText.DataMB, LocalizedText.Rows, LocalizedText.Tables, LocalizedText.TablesGreaterThan500MBBlobs, LocalizedText.StoredProceduresFunctionsAndView, LocalizedText.NonAnsi_StoredProcedures, LocalizedText.XP_CmdShellStoredProcedures, LocalizedText.OA_StoredProcedures, LocalizedText.OpenRowset_StoredProcedures, LocalizedText.Extended_StoredProcedures, LocalizedText.Encrypted_StoredProcedures },
			dbs,
			db => new TooltipInfo(new Bold(db.Name, Options(db).Length > 0), Options(db) + " " + db.DatabaseInfo["Collation"] + " (dbid=" + db.DbId + ")", db.Name),
			db => new Bold(VersionHelper.FormatSqlVersion(AsLong(db.DatabaseInfo["Compatibility Level"])), server.Readme["SQL Version"] != db.DatabaseInfo["Compatibility Level"]),
			db => AsLong(db.DatabaseInfo["Database Files Size"]) / 1024d / 1024d,
			db => AsLong(db.DatabaseInfo["Table Size"]) / 1024d / 1024d,
			db => AsLong(db.DatabaseInfo["Rows"]),
			db => AsLong(db.DatabaseInfo["Tables"]),
			db => new NonZero(AsLong(db.DatabaseInfo["Tables >500 MB With Blobs"])),
			db => (AsLong(db.DatabaseInfo["Stored Procedures"]) + AsLong(db.DatabaseInfo["Functions"]) + AsLong(db.DatabaseInfo["Views"]) + AsLong(db.DatabaseInfo["Triggers"])),
			db => new NonZero(db.RuleResults.Count(t => t.RuleName == typeof(NonAnsiJoin).Name)),
			db => new NonZero(db.RuleResults.Count(t => t.RuleName == typeof(Xp_cmdshell).Name)),
			db => new NonZero(db.RuleResults.Count(t => t.RuleName == typeof(OleAutomationProcedures).Name)),
			db => new NonZero(db.RuleResults.Count(t => t.RuleName == typeof(OpenDatasource).Name || t.RuleName == typeof(OpenDataset).Name || t.RuleName == typeof(OpenQuery).Name || t.RuleName == typeof(OpenRowset).Name)),
			db => new TooltipInfo(new NonZero(AsLong(db.DatabaseInfo["Extended Stored Procedures"])), string.Join("\n", db.ExtendedStoredProcedures.Select(row => "[" + row.GetString("Schema") + "].[" + row.GetString("Name") + "] " + row.GetString("Dll")))),
			db => new NonZero(db.EncryptedProcedures + db.EncryptedFunctions + db.EncryptedTriggers + db.EncryptedViews)
			);
		}

		/// <summary>
		/// Per-disk table in GB; any exception while building it replaces the table with a short
		/// message so the rest of the report still renders.
		/// </summary>
		private void WriteDiskInfo(Server server, HtmlOutputWriter swServer, IOrderedEnumerable<Database> dbs)
		{
			try
			{
				swServer.WriteValues(new[] { LocalizedText.DiskName, LocalizedText.DiskSizeGB, LocalizedText.FreeSpaceGB, LocalizedText.DataFileSizeGB, LocalizedText.LogFileSizeGB, LocalizedText.OtherFilesGB },
				server.Disks,
				t => t.GetString("Disk Name") + " " + (t.Dataset.Fields.ContainsKey("Label") ? t.GetString("Label") : ""),
				t => (int)(t.GetDouble("Size MB") / 1024),
				t => (int)(t.GetDouble("Free MB") / 1024),
				t => GetDatabaseFiles(dbs, t.GetString("Disk Name"), false),
				t => GetDatabaseFiles(dbs, t.GetString("Disk Name"), true),
				t => Math.Max(0, (int)(t.GetDouble("Size MB") / 1024) - GetDatabaseFiles(dbs, t.GetString("Disk Name")) - (int)(t.GetDouble("Free MB") / 1024)));
			}
			catch
			{
				swServer.WriteHtml("Error reading disks.tsv information: ");
			}
		}

		/// <summary>
		/// Writes one tab-separated line per database rule result under a localized header row.
		/// </summary>
		private static void OutputRuleResults(Server server, string path, string ruleResultsFilename)
		{
			ConsoleLogger.LogInfo("Writing Rule Results for " + server.Name);
			using (var writer = new BufferedStreamWriter(path + "\\" + ruleResultsFilename))
			{
				writer.WriteLine(LocalizedText.Database + "\t" + LocalizedText.ObjectName + "\t" + LocalizedText.Type + "\t" + LocalizedText.RuleName + "\t" + LocalizedText.Description + "\t" + LocalizedText.Highlight + "\t" + LocalizedText.Code);
				foreach (var db in server.Databases)
				{
					foreach (var rule in db.Value.RuleResults)
					{
						// Tabs become spaces, CR is dropped and LF becomes " ; ; ; " so each
						// result stays on one line with the same column count; null highlight or
						// text is written as empty.
						writer.WriteLine(db.Value.Name + "\t" + rule.ObjectName + "\t" + rule.Severity.ToString() + "\t" + rule.RuleName + "\t" + rule.Description + "\t" + (rule.HighlightText ?? "").Replace("\t", " ").Replace("\r", "").Replace("\n", " ; ; ; ") + "\t" + (rule.Text ?? "").Replace("\t", " ").Replace("\r", "").Replace("\n", " ; ; ; "));
					}
				}
			}
		}

		/// <summary>
		/// Sums data or log file sizes, in GB, for every database whose file name starts with
		/// diskName; the tooltip has one "n1 GB name" line per database with a non-zero total.
		/// </summary>
		private object GetDatabaseFiles(IOrderedEnumerable<Database> dbs, string diskName, bool isLog)
		{
			var message = new System.Text.StringBuilder();
			double total = 0;
			foreach (var db in dbs)
			{
				double row = 0;
				foreach (var file in db.DatabaseFiles)
				{
					// Matching is a plain prefix test on the file name, so "C:" matches every file
					// whose path begins with "C:".
					if (file.GetString("File Name").StartsWith(diskName))
					{
						// Is Log is compared as the string "True"; any other value counts as a
						// data file.
						if (isLog && file.GetString("Is Log") == "True")
						{
							row += file.GetDouble("File Size") / 1024 / 1024 / 1024;
						}
						else if (!isLog && file.GetString("Is Log") != "True")
						{
							row += file.GetDouble("File Size") / 1024 / 1024 / 1024;
						}
					}
				}

				if (row != 0)
				{
					message.AppendLine(row.ToString("n1").PadLeft(4) + " GB " + db.Name);
					total += row;
				}
			}

			// The log total stays fractional, while the data total is truncated to whole GB for
			// display.
			if (isLog)
			{
				return new TooltipInfo(new NonZero(total), message.ToString());
			}
			else
			{
				return new TooltipInfo(new NonZero((int)total), message.ToString());
			}
		}

		/// <summary>
		/// Same prefix match as the other overload but counts data and log files together;
		/// WriteDiskInfo uses it for the "other files" column.
		/// </summary>
		private double GetDatabaseFiles(IOrderedEnumerable<Database> dbs, string diskName)
		{
			double total = 0;
			foreach (var db in dbs)
			{
				foreach (var file in db.DatabaseFiles)
				{
					if (file.GetString("File Name").StartsWith(diskName))
					{
						total += file.GetDouble("File Size") / 1024 / 1024 / 1024;
					}
				}
			}
			return total;
		}

		/// <summary>
		/// Counts one database's results that match both the rule name and the severity exactly.
		/// </summary>
		private static int GetRuleCount(Database db, string rulename, RuleResult.ResultSeverity severity)
		{
			return db.RuleResults.Where(rules => rules.RuleName == rulename && rules.Severity == severity).Count();
		}

		/// <summary>
		/// Each name is combined with rootPath before being passed on, so callers give paths
		/// relative to the output folder.
		/// </summary>
		private void EnsureFileExists(string rootPath, IEnumerable<string> filenames)
		{
			foreach (var file in filenames)
			{
				FolderManager.EnsureFileExists(Path.Combine(rootPath, file));
			}
		}

		/// <summary>
		/// The filename analyzer writes its executables summary to both pages itself.
		/// </summary>
		private void ProcessFilenames(Server server, HtmlOutputWriter swServer, HtmlOutputWriter swBatch)
		{
			ConsoleLogger.LogInfo("Analyzing Executable files for " + server.Name);
			filenameAnalyzer.GenerateExecutablesSummary(server, swServer, swBatch);
		}

		/// <summary>
		/// Runs the rule processor over the SQL extracted from each DTS package, writes a section
		/// per package on the batch page, and then a summary table on the server page linking to
		/// those sections.
		/// </summary>
		private void ProcessDts(Server server, RuleProcessor ruleProcessor, string batchFilename, HtmlOutputWriter swServer, HtmlOutputWriter swBatch)
		{
			ConsoleLogger.LogInfo("Analyzing DTS packages for " + server.Name);
			swServer.WriteSubTitle(LocalizedText.DtsPackages, "DtsPackages");
			swBatch.WriteSubTitle(LocalizedText.DtsPackages, "DtsPackages");
			List<Tuple<string, string>> ruleNames = new List<Tuple<string, string>>();
			foreach (var dtsPackage in server.DtsPackages.Values)
			{
				List<KeyValuePair<string, string>> dtsPackageCommands = new List<KeyValuePair<string, string>>();
				List<KeyValuePair<string, string>> dtsPackageViewSource = new List<KeyValuePair<string, string>>();
				List<KeyValuePair<string, string>> dtsPackageProcedures = new List<KeyValuePair<string, string>>();

				string dtsPackageHtml = dtsAnalyzer.GenerateDtsSummary(dtsPackage.FileName, dtsPackageCommands, dtsPackageViewSource, dtsPackageProcedures, dtsPackage);
				// The analyzer signals an encrypted package by returning exactly the localized
				// encrypted message; such a package gets one MustChange result and none of its SQL
				// is evaluated.
				if (dtsPackageHtml == LocalizedText.EncryptedDtsPackage)
				{
					dtsPackage.RuleResults.Add(new RuleResult() { FilePath = dtsPackage.FileName, RuleName = "EncryptedDtsPackage", Description = LocalizedText.EncryptedDtsPackage, ObjectName = dtsPackage.Name, Severity = RuleResult.ResultSeverity.MustChange, HighlightText = LocalizedText.EncryptedDtsPackage, Position = 0, Text = LocalizedText.EncryptedDtsPackage });
				}
				else
				{
					// The three extracted lists differ only in the object type given to the rule
					// processor; all results go into the package's own RuleResults list.
					foreach (var sql in dtsPackageCommands)
					{
						var sqlCode = new SqlCode(sql.Value, null, null)
						{
							Path = dtsPackage.FileName,
							ServerName = server.Name,
							DbName = "msdb",
							ObjectType = SqlObjectType.DtsPackage,
							ObjectName = dtsPackage.Name,
							RuleResults = dtsPackage.RuleResults
						};
						ruleProcessor.EvalRules(sqlCode);
					}

					foreach (var sql in dtsPackageViewSource)
					{
						var sqlCode = new SqlCode(sql.Value, null, null)
						{
							Path = dtsPackage.FileName,
							ServerName = server.Name,
							DbName = "msdb",
							ObjectType = SqlObjectType.ViewSources,
							ObjectName = dtsPackage.Name,
							RuleResults = dtsPackage.RuleResults
						};
						ruleProcessor.EvalRules(sqlCode);
					}

					foreach (var sql in dtsPackageProcedures)
					{
						var sqlCode = new SqlCode(sql.Value, null, null)
						{
							Path = dtsPackage.FileName,
							ServerName = server.Name,
							DbName = "msdb",
							ObjectType = SqlObjectType.DtsPackageProcedure,
							ObjectName = dtsPackage.Name,
							RuleResults = dtsPackage.RuleResults
						};
						ruleProcessor.EvalRules(sqlCode);
					}
				}

				// The summary lists each distinct rule name once per package, one per line.
				ruleNames.Add(new Tuple<string, string>(dtsPackage.Name, string.Join("\n", dtsPackage.RuleResults.Select(t => t.RuleName).Distinct())));

				// The anchor "[DTS]_" plus the package name is the target of the server page link
				// written at the end of this method.
				swBatch.WriteSubTitle2(dtsPackage.Name + " (DTS)", "[DTS]_" + dtsPackage.Name);
				swBatch.WriteValues(new[] { LocalizedText.Type, LocalizedText.Description, LocalizedText.Code }, dtsPackage.RuleResults, t => t.Severity.ToString(), t => new Bold(t.Description, t.Severity == RuleResult.ResultSeverity.MustChange), t => GenerateSnippet(t.Text, t.Position, t.HighlightText));
				swBatch.WriteHtml(dtsPackageHtml);
			}
			swServer.WriteValues(new[] { LocalizedText.DtsName, LocalizedText.RuleName }, ruleNames, t => new FileLink(batchFilename + "#[DTS]_" + t.Item1, t.Item1), t => t.Item2);
		}

		/// <summary>
		/// Like ProcessDts for SSIS packages; it also matches each package path against the Agent
		/// job commands and appends one row per package connection to the connections file.
		/// </summary>
		private void ProcessSSIS(Server server, RuleProcessor ruleProcessor, string batchFilename, HtmlOutputWriter swServer, HtmlOutputWriter swBatch, StreamWriter swSSISConnections, List<KeyValuePair<string, string>> commands)
		{
			ConsoleLogger.LogInfo("Analyzing SSIS packages for " + server.Name);
			swServer.WriteSubTitle(LocalizedText.SSISPackages, "SSISPackages");
			swBatch.WriteSubTitle(LocalizedText.SSISPackages, "SSISPackages");
			List<Tuple<string, string>> ruleNames = new List<Tuple<string, string>>();
			var i = 0;
			var total = server.SSISPackages.Count();
			foreach (var ssisPackage in server.SSISPackages.Values)
			{
				// The counter is advanced before the skip test below, so the progress message
				// every 100 packages counts skipped packages too.
				i++;
				if (i % 100 == 0)
				{
					ConsoleLogger.LogInfo("Analyzing SSIS packages for " + server.Name + string.Format(" ({0:n0}/{1:n0})", i, total));
				}
				// Packages ending with these eight names, with or without brackets around the
				// name, are skipped entirely and appear in neither report.
				if (ssisPackage.FileName.EndsWith("PerfCountersCollect.dtsx") || ssisPackage.FileName.EndsWith("PerfCountersUpload.dtsx") || ssisPackage.FileName.EndsWith("QueryActivityCollect.dtsx") || ssisPackage.FileName.EndsWith("QueryActivityUpload.dtsx") || ssisPackage.FileName.EndsWith("SqlTraceCollect.dtsx") || ssisPackage.FileName.EndsWith("SqlTraceUpload.dtsx") || ssisPackage.FileName.EndsWith("TSQLQueryCollect.dtsx") || ssisPackage.FileName.EndsWith("TSQLQueryUpload.dtsx")
					|| ssisPackage.FileName.EndsWith("[PerfCountersCollect].dtsx") || ssisPackage.FileName.EndsWith("[PerfCountersUpload].dtsx") || ssisPackage.FileName.EndsWith("[QueryActivityCollect].dtsx") || ssisPackage.FileName.EndsWith("[QueryActivityUpload].dtsx") || ssisPackage.FileName.EndsWith("[SqlTraceCollect].dtsx") || ssisPackage.FileName.EndsWith("[SqlTraceUpload].dtsx") || ssisPackage.FileName.EndsWith("[TSQLQueryCollect].dtsx") || ssisPackage.FileName.EndsWith("[TSQLQueryUpload].dtsx"))
					continue;

				List<KeyValuePair<string, string>> ssisPackageCommands = new List<KeyValuePair<string, string>>();
				List<KeyValuePair<string, string>> ssisPackageViewSource = new List<KeyValuePair<string, string>>();
				List<KeyValuePair<string, string>> ssisPackageProcedures = new List<KeyValuePair<string, string>>();
				List<KeyValuePair<string, string>> ssisConnections = new List<KeyValuePair<string, string>>();

				var ssisFolderIndex = ssisPackage.FileName.IndexOf("\\Server\\SSIS\\");
				// The folder marker "\Server\SSIS\" is 13 characters long, so the next character
				// is read as a drive letter and two characters later the path resumes;
				// "...\Server\SSIS\C\Pkg\a.dtsx" becomes "C:\Pkg\a.dtsx".
				var originalName = ssisPackage.FileName.Substring(ssisFolderIndex + 13, 1) + ":\\" + ssisPackage.FileName.Substring(ssisFolderIndex + 15);
				string ssisPackageHtml = ssisAnalyzer.GenerateSSISSummary(ssisPackage.FileName, ssisPackageCommands, ssisPackageViewSource, ssisPackageProcedures, ssisConnections, ssisPackage);

				foreach (var sql in ssisPackageCommands)
				{
					var sqlCode = new SqlCode(sql.Value, null, null)
					{
						Path = ssisPackage.FileName,
						ServerName = server.Name,
						DbName = "msdb",
						ObjectType = SqlObjectType.SqlStatement,
						ObjectName = ssisPackage.Name,
						RuleResults = ssisPackage.RuleResults
					};
					ruleProcessor.EvalRules(sqlCode);
				}

				foreach (var sql in ssisPackageViewSource)
				{
					var sqlCode = new SqlCode(sql.Value, null, null)
					{
						Path = ssisPackage.FileName,
						ServerName = server.Name,
						DbName = "msdb",
						ObjectType = SqlObjectType.ViewSources,
						ObjectName = ssisPackage.Name,
						RuleResults = ssisPackage.RuleResults
					};
					ruleProcessor.EvalRules(sqlCode);
				}

				foreach (var sql in ssisPackageProcedures)
				{
					var sqlCode = new SqlCode(sql.Value, null, null)
					{
						Path = ssisPackage.FileName,
						ServerName = server.Name,
						DbName = "msdb",
						ObjectType = SqlObjectType.DtsPackageProcedure,
						ObjectName = ssisPackage.Name,
						RuleResults = ssisPackage.RuleResults
					};
					ruleProcessor.EvalRules(sqlCode);
				}

				ruleNames.Add(new Tuple<string, string>(ssisPackage.Name, string.Join("\n", ssisPackage.RuleResults.Select(t => t.RuleName).Distinct())));

				// A job counts as calling the package when its command text contains the rebuilt
				// original path, ignoring case.
				var jobsFound = commands.Where(t => t.Value.IndexOf(originalName, StringComparison.OrdinalIgnoreCase) != -1).Select(t => t.Key);
				var calledFromAgentJob = commands.Where(t => t.Value.IndexOf(originalName, StringComparison.OrdinalIgnoreCase) != -1).Count() > 0;

				swBatch.WriteSubTitle2(ssisPackage.Name + " (SSIS)" + (calledFromAgentJob ? " (Called From Agent Job)" : ""), "[SSIS]_" + ssisPackage.Name);
				swBatch.WriteHtml(originalName);
				if (calledFromAgentJob)
				{
					// The job anchor is the text between the leading '[' and the first "].[", so a
					// key "[Nightly].[Step 1]" links to "[SqlAgent]_Nightly".
					swBatch.WriteValues(new[] { LocalizedText.AgentJobs }, jobsFound, t => new TooltipInfo(t, t, "[SqlAgent]_" + t.Substring(1, t.IndexOf("].[") - 1)));
				}

				foreach (var connection in ssisConnections)
				{
					// Columns are folder, package name, whether any job calls it, the calling
					// jobs, connection name and connection string with line breaks turned into
					// spaces.
					swSSISConnections.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", Path.GetDirectoryName(originalName.Replace('\\', '/')).Replace('/', '\\'), Path.GetFileNameWithoutExtension(originalName.Replace('\\', '/')), calledFromAgentJob, string.Join(", ", jobsFound), connection.Key, connection.Value.Replace("\n", " ").Replace("\r", " ")));
				}

				swBatch.WriteValues(new[] { LocalizedText.Type, LocalizedText.Description, LocalizedText.Code }, ssisPackage.RuleResults, t => t.Severity.ToString(), t => new Bold(t.Description, t.Severity == RuleResult.ResultSeverity.MustChange), t => GenerateSnippet(t.Text, t.Position, t.HighlightText));
				swBatch.WriteHtml(ssisPackageHtml);
			}
			swServer.WriteValues(new[] { LocalizedText.SSISName, LocalizedText.RuleName }, ruleNames, t => new FileLink(batchFilename + "#[SSIS]_" + t.Item1, t.Item1), t => t.Item2);
		}

		/// <summary>
		/// Analyzes each job script, evaluates its step SQL, writes a section per job on the batch
		/// page and a summary table on the server page; the commands list is shared and grows with
		/// every job.
		/// </summary>
		private void ProcessAgentJobs(Server server, RuleProcessor ruleProcessor, string batchFilename, HtmlOutputWriter swServer, HtmlOutputWriter swBatch, List<KeyValuePair<string, string>> commands)
		{
			swServer.WriteSubTitle(LocalizedText.AgentJobs, "AgentJobs");
			swBatch.WriteSubTitle(LocalizedText.AgentJobs, "AgentJobs");
			List<Tuple<string, string, string>> agentJobSummaries = new List<Tuple<string, string, string>>();
			foreach (KeyValuePair<string, string> agentJob in server.AgentJobs)
			{
				// Results are collected in a list local to this job and are not attached to the
				// server or written to the rule-results file.
				List<RuleResult> ruleResults = new List<RuleResult>();
				List<KeyValuePair<string, string>> sourceCodeList = new List<KeyValuePair<string, string>>();
				List<Tuple<string, string>> referencedTables = new List<Tuple<string, string>>();

				// agentJob.Value is the job's script path; the analyzer fills sourceCodeList,
				// referencedTables and appends to commands.
				string agentJobHtml = agentJobAnalyzer.GenerateAgentJobSummary(agentJob.Value, sourceCodeList, referencedTables, commands);
				foreach (KeyValuePair<string, string> sourceCode in sourceCodeList)
				{
					var sqlCode = new SqlCode(sourceCode.Value, null, null)
					{
						Path = agentJob.Value,
						ServerName = server.Name,
						DbName = "msdb",
						ObjectType = SqlObjectType.SqlAgentJobStep,
						ObjectName = agentJob.Key,
						RuleResults = ruleResults
					};
					ruleProcessor.EvalRules(sqlCode);
				}

				// Referenced tables are written as "first (second)", one per line, followed by the
				// distinct rule names.
				agentJobSummaries.Add(new Tuple<string, string, string>(agentJob.Key, string.Join("\n", referencedTables.Select(t => string.Format("{0} ({1})", t.Item1, t.Item2))), string.Join("\n", ruleResults.Select(t => t.RuleName).Distinct())));

				swBatch.WriteSubTitle2(agentJob.Key, "[SqlAgent]_" + agentJob.Key);
				swBatch.WriteValues(new[] { LocalizedText.Type, LocalizedText.Description, LocalizedText.Code }, ruleResults, t => t.Severity.ToString(), t => new Bold(t.Description, t.Severity == RuleResult.ResultSeverity.MustChange), t => GenerateSnippet(t.Text, t.Position, t.HighlightText));
				swBatch.WriteHtml(agentJobHtml);
			}
			swServer.WriteValues(new[] { LocalizedText.JobName, LocalizedText.Summary, LocalizedText.RuleName }, agentJobSummaries, t => new FileLink(batchFilename + "#[SqlAgent]_" + t.Item1, t.Item1), t => t.Item2, t => t.Item3);
		}

		/// <summary>
		/// Creates one trace analyzer for the server, writes its database-name summary, then
		/// processes each "SqlTrace-*.tab" file in the server folder and returns the analyzer for
		/// the dependency step.
		/// </summary>
		static public TraceAnalyzer ProcessTraces(Server server, RuleProcessor ruleProcessor)
		{
			var traceAnalyzer = new TraceAnalyzer(new TraceAnalisysConfig(new string[0]) { Server = server });
			traceAnalyzer.LoadConfig(".");
			traceAnalyzer.GenerateDbNameSummary(server.Path + "\\server");

			foreach (var trace in FolderManager.GetFiles(server.Path + "\\server", "SqlTrace-*.tab", SearchOption.TopDirectoryOnly))
			{
				// This case-sensitive suffix test leaves out the non-ANSI query outputs from
				// processing.
				if (trace.EndsWith(".NonAnsiQueries.Tab"))
					continue;

				// Dropping the last three characters keeps the dot, so "SqlTrace-1.tab" gives
				// outputs such as "SqlTrace-1.dgml" and "SqlTrace-1.TopQueries.html".
				string prefix = trace.Substring(0, trace.Length - 3);
				ConsoleLogger.LogInfo("Processing trace information: " + Path.GetFileName(trace) + " (" + server.Name + ")");

				traceAnalyzer.ReadProcessedTraceFile(trace);

				ConsoleLogger.LogInfo("Generating Dependency Graph for " + server.Name);
				traceAnalyzer.GenerateDependencyGraph(prefix + "dgml", null, true, false);
				traceAnalyzer.GenerateDependencyGraph(prefix + "GroupedUnusedDbs.dgml", null, true, true);

				foreach (var kvp in server.Databases)
				{
					ConsoleLogger.LogInfo("Generating Dependency Graph for " + server.Name + " Db " + kvp.Key);
					// Per-database graphs go into each database's folder, named from the trace
					// file and database name, with a full and a reduced variant.
					string dbPrefix = kvp.Value.Path + "\\" + Path.GetFileNameWithoutExtension(trace) + ".";
					traceAnalyzer.GenerateDependencyGraph(dbPrefix + kvp.Key + ".full.dgml", kvp.Key, true, false);
					traceAnalyzer.GenerateDependencyGraph(dbPrefix + kvp.Key + ".dgml", kvp.Key, false, false);
				}

				ConsoleLogger.LogInfo("Generating Top Queries Report for " + server.Name);
				traceAnalyzer.GenerateTopQueriesReport(prefix + "TopQueries.html", server);
			}

			return traceAnalyzer;
		}

		/// <summary>
		/// Writes the cross-database dependency files under a "[server].Dependency" prefix, using
		/// the trace analyzer returned by ProcessTraces.
		/// </summary>
		private void ProcessDependencies(Server server, TraceAnalyzer traceAnalyzer)
		{
			var analyzer = new CrossDatabaseCallsAnalyzer();
			analyzer.GenerateDependencyFiles(server, "[" + PathHelper.GetSafeFileName(server.Name) + "].Dependency", null, true, traceAnalyzer, false);
		}

		/// <summary>
		/// Hides settings whose "name&lt;TAB&gt;value" pair is in this set, compared
		/// case-insensitively; several names have more than one listed value, and any listed value
		/// hides them.
		/// </summary>
		private IEnumerable<KeyValuePair<string, string>> FilterServerSetting(Dictionary<string, string> dictionary)
		{
			HashSet<string> defaultConfigurationValues = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) {
				"affinity I/O mask\t0",
				"affinity mask\t0",
				"affinity64 I/O mask\t0",
				"affinity64 mask\t0",
				"Allow cross db ownership chaining\t0",
				"Allow recursion for server level triggers\t1",
				"Allow remote access\t1",
				"Allow triggers to be invoked within triggers\t1",
				"Allow updates to system tables\t0",
				"Blocked process reporting threshold\t0",
				"c2 audit mode\t0",
				"CLR user code execution enabled in the server\t0",
				"Common Criteria compliance mode enabled\t0",
				"cost threshold for parallelism\t5",
				"Create DTC transaction for remote procedures\t0",
				"cursor threshold\t-1",
				"DB connection timeout for full-text protocol handler (s)\t60",
				"Dedicated Admin Connections are allowed from remote clients\t0",
				"Default fill factor percentage\t0",
				"default full-text language\t1033",
				"Default hash bucket count for the access check result security cache\t0",
				"default language\t0",
				"Default quota for the access check result security cache\t0",
				"Disallow returning results from triggers\t0",
				"Enable compression of backups by default\t0",
				"Enable or disable Ad Hoc Distributed Queries\t0",
				"Enable or disable Agent XPs\t0",
				"Enable or disable command shell\t0",
				"Enable or disable Database Mail XPs\t0",
				"Enable or disable EKM provider\t0",
				"Enable or disable Ole Automation Procedures\t0",
				"Enable or disable Replication XPs\t0",
				"Enable or disable SMO and DMO XPs\t1",
				"Enable or disable the default trace\t1",
				"Enables contained databases and contained authentication\t0",
				"Max number of full-text crawl buffers\t100",
				"Max number of full-text notifications buffers\t100",
				"Maximum  crawl ranges allowed in full-text indexing\t4",
				"maximum degree of parallelism\t0",
				"Maximum estimated cost allowed by query governor\t0",
				"Maximum recovery interval in minutes\t0",
				"Maximum size of a text field in replication.\t65536",
				"Maximum size of server memory (MB)\t2147483647",
				"maximum time to wait for query memory (s)\t-1",
				"Maximum worker threads\t0",
				"Memory for index create sorts (kBytes)\t0",
				"minimum memory per query (kBytes)\t1024",
				"Minimum size of server memory (MB)\t16",
				"Network packet size\t4096",
				"Number of locks for all users\t0",
				"Number of open database objects\t0",
				"Number of reserved full-text crawl buffers\t0",
				"Number of reserved full-text notifications buffers\t0",
				"Number of user connections allowed\t0",
				"Priority boost\t0",
				"Recovery policy for DTC transactions with unknown outcome\t0",
				"remote login timeout\t10",
				"remote query timeout\t600",
				"scan for startup stored procedures\t1",
				"set working set size\t0",
				"Sets the FILESTREAM access level\t0",
				"show advanced options\t0",
				"Tape retention period in days\t0",
				"Transform noise words for full-text query\t0",
				"two digit year cutoff\t2049",
				"Use precomputed rank for full-text query\t0",
				"User mode scheduler uses lightweight pooling\t0",
				"user options\t0",
				"When this option is set, plan cache size is further reduced for single-use adhoc OLTP workload.\t0",
				"Create DTC Transaction for RPC\t0",
				"Cross DB Ownership Chaining\t0",
				"Maximum worker threads.\t255",
				"network packet size\t4096",
				"query wait (s)\t-1",
				"max text repl size\t65536",
				"Media retention period in days\t0",
				"AWE enabled in server\t0",
				"remote connection inactivity timeout\t10",
				"Maximum estimated cost of query allowed to run by query governor\t0",
				"scan for startup stored procedures\t0",
				"remote login timeout\t0",
				"Minor revision number of config data.\t0",
				"Minimum Server Memory size (MB)\t0",
				"show advanced options\t0",
				"show advanced options\t1",
				"remote login timeout\t20",
				"Major revision number of config data.\t8",
				"Configuration boot source.\t2",
				"Reconfigure revision number of config data\t39",
			};

			// The key and value are joined with a tab in the same form as the set entries; a value
			// that differs from every listed pair is shown.
			return dictionary.Where(t => !defaultConfigurationValues.Contains(t.Key + "\t" + t.Value));
		}

		public EnhancedDataCell GenerateSnippet(string text, int pos, params string[] highlightText)
		{
			return GenerateSnippet(text, pos, 80, highlightText);
		}

		/// <summary>
		/// Picks a one-line excerpt around pos: it starts at the later of the character after the
		/// preceding line break and pos - maxLength/2, takes at most maxLength characters, trims,
		/// and cuts at the first remaining line break when that break lies past maxLength/4.
		/// </summary>
		public EnhancedDataCell GenerateSnippet(string text, int pos, int maxLength, params string[] highlightText)
		{
			// With maxLength 80, pos 100 and the last break at 70, the start is max(71, 60) = 71.
			pos = Math.Max(text.LastIndexOfAny(new char[] { '\n', '\r' }, pos) + 1, pos - maxLength / 2);
			string snippet = text.Substring(pos, Math.Min(text.Length - pos, maxLength)).Trim();
			var sizeLimit = snippet.IndexOfAny(new char[] { '\n', '\r' });
			// A break at index 20 or earlier, or none at all, leaves the trimmed excerpt uncut.
			if (sizeLimit > maxLength / 4)
			{
				snippet = snippet.Substring(0, sizeLimit);
			}
			return new HighlightedText(snippet, highlightText);
		}

		/// <summary>
		/// Capitalizes the first letter and lowercases the rest of every space-separated word
		/// longer than three characters; "BULK_LOGGED" becomes "Bulk_logged" and shorter words are
		/// left as they are.
		/// </summary>
		string TitleCaps(string text)
		{
			var t = text.Split(new char[] { ' ' })
					.Select(word => word.Length <= 3 ? word : (word.Substring(0, 1).ToUpperInvariant() + word.Substring(1).ToLowerInvariant()));
			return string.Join(" ", t.ToArray());
		}

		/// <summary>
		/// Joins the database flags whose value is "True"; Substring(1) removes only the leading
		/// comma, so the result is like " Offline, Read Only", and it is empty when no flag is set.
		/// </summary>
		string Options(Database db)
		{
			var builder = new System.Text.StringBuilder();
			if (db.DatabaseInfo["Offline"] == "True") builder.Append(", Offline");
			if (db.DatabaseInfo["Read Only"] == "True") builder.Append(", Read Only");
			if (db.DatabaseInfo["Dbo Use Only"] == "True") builder.Append(", Dbo Use Only");
			if (db.DatabaseInfo["Single User"] == "True") builder.Append(", Single User");

			var text = builder.ToString();
			if (text.Length > 1)
				return text.Substring(1);
			return "";
		}

		/// <summary>
		/// Sorts the data and returns the element at position floor(count * percentile / 100); for
		/// five values at 90 that is the 4th smallest, and when the product truncates to 0 the
		/// maximum is returned, with null for no data.
		/// </summary>
		private double? Percentile(double percentile, IEnumerable<double> data)
		{
			var count = data.Count();
			if (count == 0)
				return null;

			count = (int)(count * percentile / 100);
			if (count == 0)
			{
				return data.Max();
			}
			return data.OrderBy(t => t).Take(count).Last();
		}

		/// <summary>
		/// Wraps the safe file name in brackets; every output file name in this class is built with
		/// it.
		/// </summary>
		public string EscapeName(string name)
		{
			return "[" + PathHelper.GetSafeFileName(name) + "]";
		}

		/// <summary>
		/// Parses with the invariant culture and formats with the localized date pattern.
		/// </summary>
		private string AsLocalDate(string date)
		{
			return Convert.ToDateTime(date, CultureInfo.InvariantCulture).ToString(LocalizedText.DateFormat);
		}

		/// <summary>
		/// Uses invariant-culture parsing, so a non-numeric or empty value throws a
		/// FormatException.
		/// </summary>
		private long AsLong(string text)
		{
			return long.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
