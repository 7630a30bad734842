/*
 * Renames a parameterless formula column with one specific name to another formula name, keeping
 * its alias and its parameter list. IsMappable picks the columns that qualify, and MapColumn
 * builds the replacement.
 */
using System;

using EvdeFen.Sql;

using Formula = DataAccess.ReturnValueCommand;

namespace DataAccess {
	internal sealed class AliasFormulaRewriter2 : IColumnExpressionMapper {
public SqlExpression MapColumn(SqlColumn column) {
SqlColumn formula;
Object result; 
// The cast throws InvalidCastException for any other column type, so MapColumn relies on
// IsMappable having accepted the column first.
formula = (SqlFormulaColumn)column;
if (!column.HasAlias())
result = new SqlFormulaColumn(Formula.DecodeTableEntry(1079471881, 30, 0, 12L), ((SqlFormulaColumn)formula).GetParameters());
else 
result = new SqlFormulaColumn(Formula.DecodeTableEntry(1079471886, 25, 7, 11L), ((SqlFormulaColumn)formula).GetAlias(), ((SqlFormulaColumn)formula).GetParameters());
return result as SqlExpression;
}
public Boolean IsMappable(SqlColumn column) {
SqlColumn formula;
Boolean result = false;
if (column is SqlFormulaColumn) {
formula = (SqlFormulaColumn)column;
if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.ConnectionOption.DecodeString(3, 1116065597, 6), ((SqlFormulaColumn)formula).GetColumnName()))
result = 0 == ((SqlFormulaColumn)formula).GetParameters().Size();
else 
    result = false;
}
return result;
}
static AliasFormulaRewriter2() {
QueryNormalizer2.RegisterResourceResolver();
}
internal sealed class NodeHolder {
internal MelmeTro.core.JsonNode Node;
}
	}
}
