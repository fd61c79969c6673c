/*
 * Two path helpers: one makes a name usable as a file name, the other maps the name of a script's
 * parent folder to a SQL object type.
 */
using System;
using SqlScripter.BusinessEntity;

namespace SqlScripter.BusinessLogic
{
    public static class PathHelper
    {
        public static string GetSafeFileName(string name)
        {
            // Each of the nine characters Windows forbids in file names becomes '_', e.g.
            // "Sales/Returns" gives "Sales_Returns"; a null name throws on the first Replace.
            foreach (char c in "\\/:*?\"<>|")
                name = name.Replace(c, '_');
            return name;
        }

        /// <summary>The object type of a script, from the folder that holds it.</summary>
        public static SqlObjectType GetObjectType(string path)
        {
            // Either separator splits the path and the folder is the second-to-last part, compared
            // ignoring case: "Db\views\[dbo].[v].sql" gives CtView, and a bare file name gives
            // SqlStatement.
            var parts = path.Split('\\', '/');
            var folder = parts.Length > 1 ? parts[parts.Length - 2] : "";
            switch (folder.ToUpperInvariant())
            {
                case "TABLES": return SqlObjectType.CtTable;
                case "VIEWS": return SqlObjectType.CtView;
                case "STOREDPROCEDURES": return SqlObjectType.CtStoredProcedure;
                case "TRIGGERS": return SqlObjectType.CtTrigger;
                case "SCALARFUNCTIONS": return SqlObjectType.CtFunctionScalar;
                case "INLINEFUNCTIONS": return SqlObjectType.CtFunctionInlined;
                case "TABLEFUNCTIONS": return SqlObjectType.CtFunctionMultiLine;
                default: return SqlObjectType.SqlStatement;
            }
        }
    }
}
