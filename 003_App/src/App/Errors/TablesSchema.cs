/*
 * Declares the five-column result shape for table metadata and creates its empty row set. The
 * static strings give the table type source name and the TABLE and VIEW type values.
 */
using System;
using System.Data.Common;

namespace App.Errors
{
    internal sealed class TablesSchema : TableSchemaBase
    {
        public static string TableTypeKeyName = "ODBC_TABLE_TYPE";
        public static string TableTypeTable = "TABLE";
        public static string TableTypeView = "VIEW";

        public override string TableTypeName
        {
            get
            {
                return "Tables";
            }
        }

        public override void DefineColumns()
        {
            base.AddColumn(1, "TABLE_CAT", ColumnKind.String, "catalogname");
            base.AddColumn(2, "TABLE_SCHEM", ColumnKind.String, "schemaname");
            base.AddColumn(3, "TABLE_NAME", ColumnKind.String, "tablename");
            base.AddColumn(4, "TABLE_TYPE", ColumnKind.String, TablesSchema.TableTypeKeyName);
            // REMARKS has an empty source name.
            base.AddColumn(5, "REMARKS", ColumnKind.String, "");

            base.EnsureRows();
        }
    }
}
