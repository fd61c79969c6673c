/*
 * Checks the batch side of the report. It reads the inventory page, the SSIS connection table and
 * the server summary that the shared example run wrote. It then runs the agent job, SSIS and DTS
 * analyzers each on one small file written to its own temp folder, and asserts the code, tables,
 * commands and counts they collect into the lists passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SqlScripter.BusinessEntity;
using SqlScripter.BusinessLogic;
using SqlScripter.BusinessLogic.Analyzer;
using Xunit;

namespace SqlScripter.UnitTest
{
    public class BatchTests
    {
        [Fact]
        public void GenerateServerReport_WritesTheBatchInventoryAndTheSsisConnections()
        {
            // The shared run is built once, on first use, so this test only reads files already
            // written.
            var run = ExampleRun.Instance;
            var html = run.Read("SRV1", "[HOST_SQL2012].Batch.Inventory.html");

            // These assertions match the page text exactly, including the "<a/>" tags, so any
            // change to the writer's markup must change these strings too.
            Assert.Contains("Agent Jobs(1) <a/> - <a href='#DtsPackages'> Dts Packages(2) <a/> - <a href='#SSISPackages'> SSIS Packages(1)", html);
            Assert.Contains("<h3 id='[SqlAgent]_Nightly Load'>Nightly Load</h3>", html);
            // A finding's matched text is wrapped in <mark> inside the shown code.
            Assert.Contains("EXEC master..<mark>xp_cmdshell</mark>", html);
            Assert.Contains("<tr><td>Archive files</td><td>CmdExec</td><td>master</td><td>C:\\Scripts\\archive.bat</td></tr>", html);
            Assert.Contains("<h3 id='[DTS]_ImportCustomers'>ImportCustomers (DTS)</h3>", html);
            Assert.Contains("<tr><td>Connection</td><td>DTSFlatFile</td></tr>", html);
            Assert.Contains("WHERE c.Id <mark>*=</mark> o.CustomerId", html);
            Assert.Contains("<b>Encrypted DTS Package</b>", html);
            Assert.Contains("LoadSales (SSIS) (Called From Agent Job)", html);
            // The link target "#[SqlAgent]_Nightly Load" is the id of the job heading asserted at
            // 518, so the package's entry links back to the job that calls it.
            Assert.Contains("<a href='#[SqlAgent]_Nightly Load' title='[Nightly Load].[Load sales package]'>", html);
            Assert.Contains("<tr><td>C:\\Scripts\\archive.bat</td><td><a href='#[SqlAgent]_Nightly Load'>Nightly Load</a></td></tr>", html);
            Assert.Contains("<td>C:\\ETL\\LoadSales.dtsx</td>", html);

            // Skip(1) drops the header row, and TrimEnd('\r') removes the CR left by CRLF line
            // ends before splitting on tabs.
            var connections = run.Read("SRV1", "[HOST_SQL2012].SSISConections.tab").TrimEnd().Split('\n').Skip(1).Select(t => t.TrimEnd('\r').Split('\t')).ToList();
            Assert.Equal(new[] { "C:\\ETL", "LoadSales", "True", "[Nightly Load].[Load sales package]", "SalesDb", "OLEDB", "Data Source=HOST\\SQL2012;Initial Catalog=Sales;Provider=SQLNCLI11.1;Integrated Security=SSPI;" }, connections[0]);
            Assert.Equal(new[] { "C:\\ETL", "LoadSales", "True", "[Nightly Load].[Load sales package]", "SalesExport", "FLATFILE", "C:\\Export\\sales.csv" }, connections[1]);

            var summary = run.Read("SummaryServer.tab").Split('\n').Select(t => t.Split('\t')).ToList();
            // The Length > 1 check passes over lines with no tab, such as an empty last line;
            // column 1 holds the server name.
            var srv1 = summary.Single(t => t.Length > 1 && t[1] == "HOST\\SQL2012");
            // Columns are found by header name, so a reordering of columns doesn't break the test;
            // a missing header gives index -1 and throws.
            string Column(string name) => srv1[Array.IndexOf(summary[0], name)];
            Assert.Equal(new[] { "0", "2", "1", "1", "1", "1", "1" }, new[] { "Is Clustered", "DTSs", "Db Connections In DTSs", "Text Connections In DTSs", "SQL Scripts Tasks In DTSs", ".bat", ".dtsx" }.Select(Column));
        }

        static string WriteTemp(string name, byte[] content)
        {
            // Each call makes a fresh temp subdirectory, so files with the same name never
            // collide; they are not deleted afterwards.
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
            File.WriteAllBytes(file, content);
            return file;
        }

        [Fact]
        public void AgentJob_UnquotesCommandsAndKeepsOnlyTsqlStepsAsCode()
        {
            // Quotes inside the N'' strings are doubled, and the test expects them single again.
            // Of the two steps, only the first has the TSQL subsystem.
            var script = "EXEC msdb.dbo.sp_add_job @job_name=N'It''s daily'\r\n" +
                "EXEC msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Copy', @subsystem=N'TSQL', @command=N'INSERT INTO dbo.Log SELECT ''a, b'' FROM Sales.dbo.Orders', @database_name=N'Sales'\r\n" +
                "EXEC msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Run', @subsystem=N'CmdExec', @command=N'run.cmd', @database_name=N'master'\r\n";
            var code = new List<KeyValuePair<string, string>>();
            var tables = new List<Tuple<string, string>>();
            var commands = new List<KeyValuePair<string, string>>();

            // The job name appears both in the file name and in @job_name.
            new AgentJobAnalyzer().GenerateAgentJobSummary(WriteTemp("[It's daily].sql", Encoding.UTF8.GetBytes(script)), code, tables, commands);

            // Only the TSQL step becomes code. Both steps go into commands, keyed [job].[step].
            // Each table is paired with its step's @database_name.
            Assert.Equal("INSERT INTO dbo.Log SELECT 'a, b' FROM Sales.dbo.Orders", code.Single().Value);
            Assert.Equal(new[] { "[It's daily].[Copy]", "[It's daily].[Run]" }, commands.Select(t => t.Key));
            Assert.Equal("run.cmd", commands[1].Value);
            Assert.Equal(new[] { "dbo.Log (Sales)", "Sales.dbo.Orders (Sales)" }, tables.Select(t => t.Item1 + " (" + t.Item2 + ")"));
        }

        [Theory]
        [InlineData("<DTS:ConnectionManager DTS:CreationName='OLEDB' DTS:ObjectName='Db'><DTS:ObjectData><DTS:ConnectionManager DTS:ConnectionString='Data Source=A' /></DTS:ObjectData></DTS:ConnectionManager>")]
        [InlineData("<DTS:ConnectionManager><DTS:Property DTS:Name='ObjectName'>Db</DTS:Property><DTS:Property DTS:Name='CreationName'>OLEDB</DTS:Property><DTS:ObjectData><DTS:ConnectionManager><DTS:Property DTS:Name='ConnectionString'>Data Source=A</DTS:Property></DTS:ConnectionManager></DTS:ObjectData></DTS:ConnectionManager>")]
        public void SSIS_ReadsPropertiesAsAttributesAndAsElements(string connection)
        {
            // The connection is given either with attributes or with nested Property elements, and
            // both forms must give the same result.
            var xml = "<DTS:Executable xmlns:DTS='www.microsoft.com/SqlServer/Dts'>" + connection +
                "<SqlTaskData SqlStatementSource='EXEC dbo.usp_Load' /><property name='SqlCommand'>SELECT 1</property><property name='OpenRowset'>[dbo].[T]</property></DTS:Executable>";
            // Four empty lists in the order the call takes them: SqlCommand, OpenRowset,
            // SqlStatementSource and connections (name to type, a tab, then the connection
            // string).
            var lists = Enumerable.Range(0, 4).Select(t => new List<KeyValuePair<string, string>>()).ToList();

            new SSISAnalyzer().GenerateSSISSummary(WriteTemp("P.dtsx", Encoding.UTF8.GetBytes(xml)), lists[0], lists[1], lists[2], lists[3], new SSISPackage { Name = "P" });

            Assert.Equal("SELECT 1", lists[0].Single().Value);
            Assert.Equal("[dbo].[T]", lists[1].Single().Value);
            Assert.Equal("EXEC dbo.usp_Load", lists[2].Single().Value);
            Assert.Equal(new KeyValuePair<string, string>("Db", "OLEDB\tData Source=A"), lists[3].Single());
        }

        [Theory]
        [InlineData("utf-16")]
        [InlineData("us-ascii")]
        [InlineData("encrypted")]
        public void Dts_ReadsUtf16AndAsciiStringsAndTellsAnEncryptedPackage(string encoding)
        {
            var strings = new[] { "Conn", "SQLOLEDB", "Excel file", "Microsoft.Jet.OLEDB.4.0", "Excel 8.0", "DTSActiveScriptTask", "DTSExecuteSQLTask", "UPDATE dbo.T SET a = 1" };
            // Each string is encoded, then followed by the bytes 0, 0, 1, 0; the "encrypted" case
            // uses a fixed short array instead.
            var bytes = encoding == "encrypted" ? new byte[] { 1, 200, 3, 0, 0, 7, 99 } : strings.SelectMany(t => Encoding.GetEncoding(encoding).GetBytes(t).Concat(new byte[] { 0, 0, 1, 0 })).ToArray();
            var commands = new List<KeyValuePair<string, string>>();
            var package = new DtsPackage { Name = "P" };

            var html = new DtsAnalyzer().GenerateDtsSummary(WriteTemp("[P].dts", bytes), commands, new List<KeyValuePair<string, string>>(), new List<KeyValuePair<string, string>>(), package);

            if (encoding == "encrypted")
            {
                // For an encrypted package, the returned HTML is exactly the localized notice.
                Assert.Equal(LocalizedText.EncryptedDtsPackage, html);
                return;
            }
            Assert.Equal("UPDATE dbo.T SET a = 1", commands.Single().Value);
            // The eight strings give one database, Excel, ActiveX and SQL task each, and the
            // UPDATE statement is the single command.
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { package.DbConnections, package.ExcelConnections, package.ActiveXScripts, package.SqlScripts });
        }
    }
}
