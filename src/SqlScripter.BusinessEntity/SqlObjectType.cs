/*
 * Names the kind of object a piece of SQL comes from. SqlCode carries one in its ObjectType
 * property.
 */
namespace SqlScripter.BusinessEntity
{
    public enum SqlObjectType
    {
        /// <summary>
        /// Members have no explicit values, so inserting or reordering members changes their
        /// numbers.
        /// </summary>
        CtTable,
        CtStoredProcedure,
        CtView,
        CtTrigger,
        CtFunctionInlined,
        CtFunctionMultiLine,
        CtFunctionScalar,
        AgentJobStep,
        StandaloneProcedure,
        StandaloneTrigger,
        ActiveScript,
        ExtendedProcedure,
        DtsPackage,
        ViewSources,
        DtsPackageProcedure,
        SqlStatement,
        SqlAgentJobStep,
        ExtendedStoredProcedure,
    }
}
