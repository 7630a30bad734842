/*
 * Defines lowercase string keys for SQL capability attributes, and a nested record holding an
 * operation's input and output formulas, its operation type and its return type.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace MelmeTro.core
{
    public class SqlCapabilityAttrs
    {
        public const string ALTER = "alter";
        public const string BULK_DELETE = "bulkdelete";
        public const string BULK_INSERT = "bulkinsert";
        public const string BULK_UPDATE = "bulkupdate";
        public const string BULK_UPSERT = "bulkupsert";
        public const string CREATE = "create";
        public const string DROP = "drop";

        /// <summary>
        /// Plain holder with no behavior, whose fields are set and read directly within the
        /// assembly.
        /// </summary>
        internal sealed class OperationInfo
        {
            internal IFormulaEx InputFormula;
            internal IFormulaEx OutputFormula;
            internal SqlOperationType OperationType;
            internal ReturnTypeInfo ReturnType;
        }
    }
}
