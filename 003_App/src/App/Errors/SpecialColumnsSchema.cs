/*
 * Declares the eight-column result shape for special column metadata and creates its empty row
 * set.
 */
using System;

namespace App.Errors
{
    internal sealed class SpecialColumnsSchema : TableSchemaBase
    {
        /// <summary>
        /// Holds the same string as ColumnsSchema.ColumnSizeColumnName and serves as the
        /// COLUMN_SIZE source name.
        /// </summary>
        public static string ColumnSizeKeyName = "ODBC_COLUMN_TYPE_COLUMN_SIZE";

        public SpecialColumnsSchema()
        {
        }

        public override string TableTypeName
        {
            get
            {
                return "SpecialColumns";
            }
        }

        public override void DefineColumns()
        {
            base.AddColumn(1, "SCOPE", ColumnKind.SmallInt, "SCOPE");
            // Source names here are ColumnName, DataType, DataTypeName and NumericScale, the same
            // keys ColumnsSchema reads from its source.
            base.AddColumn(2, "COLUMN_NAME", ColumnKind.String, "ColumnName");
            base.AddColumn(3, "DATA_TYPE", ColumnKind.SmallInt, "DataType");
            base.AddColumn(4, "TYPE_NAME", ColumnKind.String, "DataTypeName");
            base.AddColumn(5, "COLUMN_SIZE", ColumnKind.Integer, SpecialColumnsSchema.ColumnSizeKeyName);
            base.AddColumn(6, "BUFFER_LENGTH", ColumnKind.Integer, "BUFFER_LENGTH");
            base.AddColumn(7, "DECIMAL_DIGITS", ColumnKind.SmallInt, "NumericScale");
            base.AddColumn(8, "PSEUDO_COLUMN", ColumnKind.SmallInt, "PSEUDO_COLUMN");
            base.EnsureRows();
        }
    }
}
