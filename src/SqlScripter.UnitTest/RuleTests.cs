/*
 * Checks the rules in four ways. It checks object counts, cross-database calls and findings on the
 * shared example run. It checks each rule on a hit and on a near miss, through a RuleProcessor
 * loaded with SRV1's metadata. It checks that a throwing rule gives an error result while the
 * other rules still run, and it checks the object name filter.
 */
using System;
using System.IO;
using System.Linq;
using SqlScripter.BusinessEntity;
using SqlScripter.BusinessLogic.Rules;
using Xunit;

namespace SqlScripter.UnitTest
{
    public class RuleTests
    {
        [Fact]
        public void InspectDatabaseCode_OnTheExample_CountsObjectsCallsAndFindings()
        {
            var srv1 = ExampleRun.Instance.Srv1;
            var sales = srv1.Databases["Sales"];

            // DatabaseInfo holds its counts as strings.
            Assert.Equal("2", sales.DatabaseInfo["Tables"]);
            Assert.Equal("3", sales.DatabaseInfo["Stored Procedures"]);
            Assert.Equal("1", sales.DatabaseInfo["Views"]);
            Assert.Equal("1", sales.DatabaseInfo["Extended Stored Procedures"]);
            Assert.Equal(1, sales.EncryptedViews);
            // Sales and Reporting each record one call from the other.
            Assert.Equal(1, sales.CrossDbCalls["Reporting"]);
            Assert.Equal(1, srv1.Databases["Reporting"].CrossDbCalls["Sales"]);

            var rules = sales.RuleResults.Select(t => t.RuleName + "/" + t.Severity).ToList();
            Assert.Contains("NonAnsiJoin/MustChange", rules);
            Assert.Contains("Xp_cmdshell/Warning", rules);
            Assert.Contains("OpenQuery/Warning", rules);
            Assert.Contains("UsingExtendedStoredProcedures/MustChange", rules);
            // Exactly one Sp_Execute result is expected in Sales, not merely some.
            Assert.Single(sales.RuleResults, t => t.RuleName == nameof(Sp_Execute));
            var replication = sales.RuleResults.Where(t => t.ObjectName == "[dbo].[sp_MSins_dboOrders]");
            // Single means the replication object has only its Info result and no other findings.
            Assert.Equal("ReplicationObject/Info", replication.Select(t => t.RuleName + "/" + t.Severity).Single());
            Assert.Contains(srv1.Databases["Reporting"].RuleResults, t => t.RuleName == nameof(OrderByWithAlias));
            Assert.Empty(ExampleRun.Instance.Srv2.Databases["Inventory"].RuleResults);
        }

        static RuleProcessor Processor()
        {
            var processor = new RuleProcessor();
            // The metadata is read from the example folder itself, not from the run's copy.
            processor.LoadServerMetadata(Path.Combine(ExampleRun.ExampleFolder, "SRV1"));
            return processor;
        }

        static SqlCode Eval(RuleProcessor processor, string text)
        {
            // With null normalized forms, SqlCode computes them from the text when they are first
            // read.
            var code = new SqlCode(text, null, null) { DbName = "Sales", ObjectName = "[dbo].[usp_Test]" };
            processor.EvalRules(code);
            return code;
        }

        /// <summary>
        /// Each row gives a rule, a hit that must give exactly one result of that rule, and a near
        /// miss that must give none. The near misses cover text inside comments, text inside
        /// strings, a longer word and a different statement shape.
        /// </summary>
        [Theory]
        [InlineData(nameof(NonAnsiJoin), "SELECT * FROM a, b WHERE a.x *= b.y", "SET @total *= 2")]
        [InlineData(nameof(OrderByWithAlias), "SELECT o.Total AS Amount FROM Orders o ORDER BY o.Amount", "SELECT o.Total AS Total FROM Orders o ORDER BY o.Total")]
        [InlineData(nameof(InsertSelectWithOrderBy), "INSERT INTO t (a) SELECT a FROM s ORDER BY a", "INSERT INTO t VALUES (1)\r\nSELECT a FROM s ORDER BY a")]
        [InlineData(nameof(UsingForXmlAuto), "SELECT * FROM t FOR XML AUTO", "SELECT * FROM t FOR XML PATH")]
        [InlineData(nameof(Xp_cmdshell), "EXEC master..xp_cmdshell 'dir'", "-- EXEC master..xp_cmdshell 'dir'")]
        [InlineData(nameof(OleAutomationProcedures), "EXEC sp_OACreate 'x', @o OUT", "PRINT 'sp_OACreate'")]
        [InlineData(nameof(UsingExtendedStoredProcedures), "EXEC master..xp_fixeddrives", "EXEC master..xp_cmdshell 'dir'")]
        [InlineData(nameof(ActivexCreateObject), "Set o = CreateObject(\"Scripting.FileSystemObject\")", "/* CreateObject( */ SELECT 1")]
        [InlineData(nameof(OpenRowset), "SELECT * FROM OPENROWSET('SQLNCLI', 'x', 'SELECT 1')", "SELECT 'OPENROWSET' AS Word")]
        [InlineData(nameof(OpenQuery), "SELECT * FROM OPENQUERY(LS, 'SELECT 1')", "SELECT OpenQueryCount FROM t")]
        [InlineData(nameof(OpenDatasource), "SELECT * FROM OPENDATASOURCE('SQLNCLI', 'Data Source=x').db.dbo.t", "/* OPENDATASOURCE */ SELECT 1")]
        [InlineData(nameof(OpenDataset), "SELECT * FROM OPENDATASET(x)", "SELECT * FROM OPENDATASOURCE(x)")]
        [InlineData(nameof(Sp_Execute), "EXEC sp_executesql @sql", "EXEC dbo.sp_executesqlLog @sql")]
        [InlineData(nameof(Execute), "EXEC (@sql)", "EXEC dbo.usp_Load @id")]
        [InlineData(nameof(AbsolutePath), "BULK INSERT t FROM '\\\\FILES01\\share\\orders.txt'", "-- BULK INSERT t FROM 'C:\\data\\orders.txt'")]
        [InlineData(nameof(HardcodedServerName), "SELECT * FROM [HOST\\SQL2012].Sales.dbo.Orders", "SELECT HOSTNAME FROM t")]
        [InlineData(nameof(ReferenceAnalisys), "SELECT * FROM Reporting.dbo.Totals", "SELECT * FROM dbo.Totals JOIN Sales.dbo.Orders o ON 1 = 1")]
        public void Rule_FindsItsPatternAndPassesOverItsNearMiss(string ruleName, string hit, string nearMiss)
        {
            var processor = Processor();

            var found = Eval(processor, hit).RuleResults.Single(t => t.RuleName == ruleName);
            // The highlight is cut from the original text at Position, which is valid because the
            // masked texts keep Text's length.
            Assert.Equal(found.HighlightText, hit.Substring(found.Position, found.HighlightText.Length));
            // Every result carries the whole code text it came from.
            Assert.Equal(hit, found.Text);
            Assert.DoesNotContain(Eval(processor, nearMiss).RuleResults, t => t.RuleName == ruleName);
        }

        class ThrowingRule : Rule
        {
            /// <summary>
            /// RuleName comes from GetType().Name, so the result is named "ThrowingRule".
            /// </summary>
            public override void Evaluate(SqlCode code) => throw new InvalidOperationException("broken rule");
        }

        [Fact]
        public void EvalRules_AThrowingRuleGivesARuleErrorAndTheOthersStillRun()
        {
            var processor = Processor();
            // The throwing rule is inserted first, so the assertions show that the later rules
            // still run after it throws.
            processor.Rules.Insert(0, new ThrowingRule());

            var results = Eval(processor, "EXEC xp_cmdshell 'dir'").RuleResults;

            var error = results.Single(t => t.RuleName == nameof(ThrowingRule));
            // The exception becomes a result with severity RuleError and the exception's message
            // as its description.
            Assert.Equal(RuleResult.ResultSeverity.RuleError, error.Severity);
            Assert.Equal("broken rule", error.Description);
            Assert.Contains(results, t => t.RuleName == nameof(Xp_cmdshell));
        }

        [Theory]
        [InlineData("[dbo].[sp_MSupd_dboOrders]", "ReplicationObject")]
        [InlineData("[dbo].[dt_addtosourcecontrol]", "DiagramObject")]
        [InlineData("[dbo].[sp_helpdiagrams]", "DiagramObject")]
        [InlineData("[dbo].[fn_diagramobjects]", "DiagramObject")]
        [InlineData("[dbo].[usp_MSReport]", null)]
        public void GetExcludeReason_FiltersOnTheObjectName(string objectName, string reason)
        {
            string excludedReason = null;

            // The text is empty, so the outcome depends only on ObjectName; the reason is returned
            // through ref.
            var action = new RuleProcessor().GetExcludeReason(new SqlCode("", null, null) { ObjectName = objectName }, ref excludedReason);

            // No reason means the object is evaluated (EvaluteCode); any reason means it is
            // excluded.
            Assert.Equal(reason == null ? DynamicFilterRule.NextAction.EvaluteCode : DynamicFilterRule.NextAction.ExcludeObject, action);
            Assert.Equal(reason, excludedReason);
        }
    }
}
