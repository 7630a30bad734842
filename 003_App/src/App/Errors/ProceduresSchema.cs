/*
 * Declares the eight-column result shape for procedure metadata and creates its empty row set.
 */
using System;
using System.Data.Common;

namespace App.Errors
{
    internal sealed class ProceduresSchema : TableSchemaBase
    {
        public override string TableTypeName
        {
            get
            {
                return "Procedures";
            }
        }

        public override void DefineColumns()
        {
            base.AddColumn(1, "PROCEDURE_CAT", ColumnKind.String, "PROCEDURE_CAT");
            base.AddColumn(2, "PROCEDURE_SCHEM", ColumnKind.String, "PROCEDURE_SCHEM");
            base.AddColumn(3, "PROCEDURE_NAME", ColumnKind.String, "PROCEDURE_NAME");
            // The three count columns and REMARKS have empty source names, and the counts are
            // declared as strings, so each gets the string type with length 512.
            base.AddColumn(4, "NUM_INPUT_PARAMS", ColumnKind.String, "");
            base.AddColumn(5, "NUM_OUTPUT_PARAMS", ColumnKind.String, "");
            base.AddColumn(6, "NUM_RESULT_SETS", ColumnKind.String, "");
            base.AddColumn(7, "REMARKS", ColumnKind.String, "");
            base.AddColumn(8, "PROCEDURE_TYPE", ColumnKind.SmallInt, "PROCEDURE_TYPE");

            base.EnsureRows();
        }
    }
}
