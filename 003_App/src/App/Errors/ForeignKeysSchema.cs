/*
 * Declares the 14-column result shape for foreign key metadata, each column sourced under its own
 * name, and creates the empty row set. No rows are filled here, so a result built from it has only
 * the declared columns unless rows are added through AddRow.
 */
using System;

namespace App.Errors
{
    internal sealed class ForeignKeysSchema : TableSchemaBase
    {
        public override string TableTypeName
        {
            get
            {
                return "ForeignKeys";
            }
        }

        public override void DefineColumns()
        {
            base.AddColumn(1, "PKTABLE_CAT", ColumnKind.String, "PKTABLE_CAT");
            base.AddColumn(2, "PKTABLE_SCHEM", ColumnKind.String, "PKTABLE_SCHEM");
            base.AddColumn(3, "PKTABLE_NAME", ColumnKind.String, "PKTABLE_NAME");
            base.AddColumn(4, "PKCOLUMN_NAME", ColumnKind.String, "PKCOLUMN_NAME");
            base.AddColumn(5, "FKTABLE_CAT", ColumnKind.String, "FKTABLE_CAT");
            base.AddColumn(6, "FKTABLE_SCHEM", ColumnKind.String, "FKTABLE_SCHEM");
            base.AddColumn(7, "FKTABLE_NAME", ColumnKind.String, "FKTABLE_NAME");
            base.AddColumn(8, "FKCOLUMN_NAME", ColumnKind.String, "FKCOLUMN_NAME");

            // From KEY_SEQ on, every column is a small integer except the two key name columns.
            base.AddColumn(9, "KEY_SEQ", ColumnKind.SmallInt, "KEY_SEQ");
            base.AddColumn(10, "UPDATE_RULE", ColumnKind.SmallInt, "UPDATE_RULE");
            base.AddColumn(11, "DELETE_RULE", ColumnKind.SmallInt, "DELETE_RULE");
            base.AddColumn(12, "FK_NAME", ColumnKind.String, "FK_NAME");
            base.AddColumn(13, "PK_NAME", ColumnKind.String, "PK_NAME");
            base.AddColumn(14, "DEFERRABILITY", ColumnKind.SmallInt, "DEFERRABILITY");
            base.EnsureRows(); 
        }
    }
}
