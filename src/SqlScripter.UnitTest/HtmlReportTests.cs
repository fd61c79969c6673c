/*
 * Checks the HTML output. It checks the server inventory page and the rule results table from the
 * shared example run, and the rendering of each kind of value by HtmlOutputWriter.WriteValues on
 * its own.
 */
using System.Collections.Generic;
using System.Linq;
using SqlScripter.BusinessLogic;
using Xunit;

namespace SqlScripter.UnitTest
{
    public class HtmlReportTests
    {
        [Fact]
        public void GenerateServerReport_WritesTheServerInventory()
        {
            var html = ExampleRun.Instance.Read("SRV1", "[HOST_SQL2012].Server.Inventory.html");

            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("<title>HOST\\SQL2012 (30-Nov-26)</title>", html);
            Assert.Contains("Windows Server 2012 R2  - SQL Server 2012 (11.0.6020) - Enterprise Edition (64-bit)", html);
            Assert.Contains("<tr><th>Linked Servers</th><td><a href='#LinkedServers' title='REMOTESRV'>1</a></td></tr>", html);
            Assert.Contains("<tr><th>Agent Jobs</th><td><a href='#AgentJobs' title='Nightly Load'>1</a></td></tr>", html);
            // Numeric values get the class 'number', which IsNumber adds.
            Assert.Contains("<td>D:\\ Data</td><td class='number'>500</td><td class='number'>250</td>", html);
            Assert.Contains("<a href='#Sales' title='NonAnsiJoin\nMust Change 1\n'>1</a>", html);
            Assert.Contains("<svg class='sparkline'", html);
            Assert.Contains("<td>Sales</td></tr>", html);
            Assert.Contains("<a href='Sales/Tables/[dbo].[Orders].sql'>[dbo].[Orders]</a>", html);
            Assert.Contains("<h4>Interesting Objects in Sales</h4>", html);
            Assert.Contains("WHERE o.CustomerId <mark>*=</mark> c.Id", html);
            Assert.Contains("<tr><td>Maximum size of server memory (MB)</td><td>28672</td></tr>", html);
            Assert.DoesNotContain("cost threshold for parallelism", html);
            // WebUtility.HtmlEncode turns the single quotes of the code into &#39;.
            Assert.Contains("<a href='Server/LinkedServers/[REMOTESRV].sql'>REMOTESRV</a></td><td>EXEC master.dbo.sp_addlinkedserver @server = N&#39;REMOTESRV&#39;", html);
        }

        [Fact]
        public void GenerateServerReport_WritesOneRuleResultALine()
        {
            // The file has a header row, then one line per result.
            var lines = ExampleRun.Instance.Read("SRV1", "[HOST_SQL2012].RuleResults.tab").TrimEnd().Split('\n').Select(t => t.TrimEnd('\r').Split('\t')).ToList();

            Assert.Equal(new[] { "Database", "Object Name", "Type", "Rule Name", "Description", "Highlight", "Code" }, lines[0]);
            // The line count minus the header equals the sum of RuleResults over SRV1's databases,
            // so every result gets exactly one line.
            Assert.Equal(ExampleRun.Instance.Srv1.Databases.Values.Sum(t => t.RuleResults.Count), lines.Count - 1);
            var nonAnsi = lines.Single(t => t[3] == "NonAnsiJoin");
            Assert.Equal(new[] { "Sales", "[dbo].[usp_LoadOrders]", "MustChange" }, nonAnsi.Take(3));
            Assert.Equal("*=", nonAnsi[5]);
            Assert.Contains(" ; ; ; ", nonAnsi[6]);
        }

        [Fact]
        public void WriteValues_RendersEachKindOfValue()
        {
            // A writer made without a path writes no file on Dispose; ToString returns only the
            // body.
            var writer = new HtmlOutputWriter();

            // With one formater, t => t, each value becomes a row of one cell. For example,
            // 1234567 is an int and goes through "n0"; 2.75 is a double and goes through "n1",
            // giving 2.8.
            writer.WriteValues(new[] { "A<B" }, new object[] { null, 1234567, 2.75d, "x < y & z", new NonZero(0), new NonZero(3L), new Bold(new TooltipInfo(5, "a'b", "Sales"), true), new FileLink(@"Sales\Tables\[dbo].[T].sql", "T") }, t => t);

            var html = writer.ToString();
            Assert.Contains("<th>A&lt;B</th>", html);
            // Null renders as empty, and IsNumber(null) is false, so the cell has no class.
            Assert.Contains("<tr><td></td></tr>", html);
            Assert.Contains(">1,234,567</td>", html);
            Assert.Contains(">2.8</td>", html);
            Assert.Contains("<td>x &lt; y &amp; z</td>", html);
            // NonZero counts as a number, so both of its cells get class='number'; the test
            // expects 0 to show as empty and 3 as 3.
            Assert.Contains("<td class='number'></td>", html);
            Assert.Contains("<td class='number'>3</td>", html);
            // The tooltip title is encoded, so a'b becomes a&#39;b.
            Assert.Contains("<td><b><a href='#Sales' title='a&#39;b'>5</a></b></td>", html);
            // The backslashes of the file path come out as '/' in the href.
            Assert.Contains("<a href='Sales/Tables/[dbo].[T].sql'>T</a>", html);
            // Every match is marked, whatever its case ("B" and "b"), and the rest of the text is
            // encoded.
            Assert.Equal("a &lt;<mark>B</mark>&gt; <mark>b</mark>", new HighlightedText("a <B> b", "b", null).ToHtml());
        }
    }
}
