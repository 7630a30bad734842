/*
 * Declares the six-column result shape for primary key metadata and creates its empty row set. Its
 * first four columns use the same source names as the Columns and Statistics schemas.
 */
using System;

namespace App.Errors
{
    internal sealed class PrimaryKeysSchema : TableSchemaBase
    {
        public override string TableTypeName
        {
            get
            {
                return "PrimaryKeys";
            }
        }

        public override void DefineColumns()
        {
            base.AddColumn(1, "TABLE_CAT", ColumnKind.String, "CatalogName");
            base.AddColumn(2, "TABLE_SCHEM", ColumnKind.String, "SchemaName");
            base.AddColumn(3, "TABLE_NAME", ColumnKind.String, "TableName");
            base.AddColumn(4, "COLUMN_NAME", ColumnKind.String, "ColumnName");
            base.AddColumn(5, "KEY_SEQ", ColumnKind.SmallInt, "KEY_SEQ");
            base.AddColumn(6, "PK_NAME", ColumnKind.String, "PK_NAME");

            base.EnsureRows();
        }
    }
}
