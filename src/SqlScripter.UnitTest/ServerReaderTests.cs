/*
 * Loads the copied example run into ReportGenerator and checks what it finds for each server
 * folder: databases, server info, linked servers, agent jobs, DTS and SSIS packages. It also
 * checks helpers that resolve backslash paths of any letter case against the real folders, and
 * helpers that format version numbers, titles and file names. Only the folder-without-servers test
 * makes its own fresh temporary folder; the other tests read the example folder through
 * ExampleRun.
 */
using System.IO;
using System.Linq;
using SqlScripter.BusinessLogic;
using Xunit;

namespace SqlScripter.UnitTest
{
    public class ServerReaderTests
    {
        [Fact]
        public void LoadData_OnTheExample_FindsBothServersWithTheirObjects()
        {
            var report = new ReportGenerator();

            Assert.True(ExampleRun.Load(report, ExampleRun.CopyExample()));

            Assert.Equal(new[] { "HOST\\SQL2012", "SRV2" }, report.Servers.Select(t => t.Name).OrderBy(t => t));
            var srv1 = report.Servers.Single(t => t.Name == "HOST\\SQL2012");
            Assert.Equal(new[] { "Reporting", "Sales" }, srv1.Databases.Keys.OrderBy(t => t));
            // Database lookup ignores case, so "Sales" and "SALES" give the same object, while
            // Keys still holds one entry per database.
            Assert.Same(srv1.Databases["Sales"], srv1.Databases["SALES"]);
            Assert.Equal("11", srv1.Info["SqlMayorVersion"]);
            Assert.Equal(2, srv1.Databases["Sales"].TableSizes.Count);
            // Linked servers map to the full path of their script, built from the server's Path
            // with backslash separators.
            Assert.Equal(srv1.Path + @"\Server\LinkedServers\[REMOTESRV].sql", srv1.LinkedServers["REMOTESRV"]);
            Assert.Equal(new[] { "Nightly Load" }, srv1.AgentJobs.Keys);
            Assert.Equal(new[] { "ImportCustomers", "Payroll" }, srv1.DtsPackages.Values.Select(t => t.Name).OrderBy(t => t));
            Assert.Equal(srv1.Path + @"\Server\SSIS\C\ETL\LoadSales.dtsx", srv1.SSISPackages.Values.Single().FileName);
            Assert.Equal(new[] { "Inventory" }, report.Servers.Single(t => t.Name == "SRV2").Databases.Keys);
        }

        [Fact]
        public void LoadData_OnAFolderWithoutServers_LoadsNothing()
        {
            // The only subfolder is not a server folder, so Load must return false and leave
            // Servers empty.
            var folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "NotAServer"));
            var report = new ReportGenerator();

            Assert.False(ExampleRun.Load(report, folder));
            Assert.Empty(report.Servers);
        }

        [Fact]
        public void FolderManager_MapsWindowsPathsOfAnyCase()
        {
            var srv1 = Path.Combine(ExampleRun.ExampleFolder, "SRV1");

            Assert.Equal(Path.Combine(srv1, "Server", "ServerInfo.tsv"), FolderManager.MapPath(srv1 + @"\SERVER\serverinfo.TSV"));
            // File patterns match regardless of case, so "sqltrace-*.TAB" finds exactly one trace
            // file.
            Assert.Single(FolderManager.GetFiles(srv1 + @"\server", "sqltrace-*.TAB", SearchOption.TopDirectoryOnly));
            Assert.Empty(FolderManager.GetFiles(srv1 + @"\Missing", "*", SearchOption.AllDirectories));
            // With false, a missing file or a folder yields an empty string; the default call
            // throws FileNotFoundException instead.
            Assert.Equal("", FolderManager.ReadAllText(srv1 + @"\Missing.txt", false));
            Assert.Equal("", FolderManager.ReadAllText(srv1 + @"\Server", false));
            Assert.Throws<FileNotFoundException>(() => FolderManager.ReadAllText(srv1 + @"\Missing.txt"));
        }

        [Fact]
        public void VersionAndTitleFormats()
        {
            Assert.Equal("Windows Server 2012 R2 (6.3.9600)", VersionHelper.FormatWindowsVersion("6.3.9600"));
            Assert.Equal("SQL Server 2008 R2 (10.50.6000)", VersionHelper.FormatMinorVersion("10.50.6000.34"));
            Assert.Equal("SQL Server 2012", VersionHelper.FormatSqlVersion(110));
            Assert.Equal("SQL Server 2008 R2", VersionHelper.FormatSqlVersion(105));
            // A version string it does not recognise comes back unchanged.
            Assert.Equal("99.1.2", VersionHelper.FormatMayorVersion("99.1.2"));
            Assert.Equal("Non Ansi Join", StringHelper.FormatToTitle("NonAnsiJoin"));
            Assert.Equal("Xp cmdshell", StringHelper.FormatToTitle("Xp_cmdshell"));
            // The backslash in an instance name becomes an underscore so the name can serve as a
            // file name.
            Assert.Equal("HOST_SQL2012", PathHelper.GetSafeFileName(@"HOST\SQL2012"));
        }
    }
}
