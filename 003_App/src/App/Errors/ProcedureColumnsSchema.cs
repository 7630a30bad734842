/*
 * Declares the 19-column result shape for procedure parameter and result column metadata and
 * creates its empty row set, adding no rows itself.
 */
using System;

namespace App.Errors
{
    internal sealed class ProcedureColumnsSchema : TableSchemaBase
    {
        public override string TableTypeName
        {
            get
            {
                return "ProcedureColumns";
            }
        }

        public override void DefineColumns()
        {
            // Each column's position here is its ordinal in the result. NUM_PREC_RADIX,
            // COLUMN_DEF, SQL_DATETIME_SUB and CHAR_OCTET_LENGTH have empty source names, and
            // DECIMAL_DIGITS and REMARKS use the lowercase source names 'scale' and 'description'.
            base.AddColumn(1, "PROCEDURE_CAT", ColumnKind.String, "PROCEDURE_CAT");
            base.AddColumn(2, "PROCEDURE_SCHEM", ColumnKind.String, "PROCEDURE_SCHEM");
            base.AddColumn(3, "PROCEDURE_NAME", ColumnKind.String, "PROCEDURE_NAME");
            base.AddColumn(4, "COLUMN_NAME", ColumnKind.String, "COLUMN_NAME");
            base.AddColumn(5, "COLUMN_TYPE", ColumnKind.SmallInt, "COLUMN_TYPE");
            base.AddColumn(6, "DATA_TYPE", ColumnKind.SmallInt, "DATA_TYPE");
            base.AddColumn(7, "TYPE_NAME", ColumnKind.String, "TYPE_NAME");
            base.AddColumn(8, "COLUMN_SIZE", ColumnKind.Integer, "COLUMN_SIZE");
            base.AddColumn(9, "BUFFER_LENGTH", ColumnKind.Integer, "BUFFER_LENGTH");
            base.AddColumn(10, "DECIMAL_DIGITS", ColumnKind.SmallInt, "scale");
            base.AddColumn(11, "NUM_PREC_RADIX", ColumnKind.SmallInt, "");
            base.AddColumn(12, "NULLABLE", ColumnKind.SmallInt, "NULLABLE");
            base.AddColumn(13, "REMARKS", ColumnKind.String, "description");
            base.AddColumn(14, "COLUMN_DEF", ColumnKind.String, "");
            base.AddColumn(15, "SQL_DATA_TYPE", ColumnKind.SmallInt, "SQL_DATA_TYPE");
            base.AddColumn(16, "SQL_DATETIME_SUB", ColumnKind.SmallInt, "");
            base.AddColumn(17, "CHAR_OCTET_LENGTH", ColumnKind.Integer, "");
            base.AddColumn(18, "ORDINAL_POSITION", ColumnKind.Integer, "ORDINAL_POSITION");
            base.AddColumn(19, "IS_NULLABLE", ColumnKind.String, "IS_NULLABLE");

            base.EnsureRows();
        }
    }
}
