/*
 * Replaces a parameterless formula column with one specific name by a call to another function
 * whose two arguments are a fixed nested formula and a fixed string constant, keeping any alias.
 * IsMappable accepts only such columns, while MapColumn checks the name itself and passes other
 * columns through unchanged. The arguments are built once in the static constructor, after the
 * resource resolver is registered.
 */
using System;

using EvdeFen.Sql;

using Formula = DataAccess.ReturnValueCommand;
using Search = DataAccess.DaemonDataSourceFactory;

namespace DataAccess {
	internal sealed class StringFormulaRewriter : IColumnExpressionMapper {
private static SqlValueExpression ConstantArgument;
private static SqlFormulaColumn FunctionArgument;
public SqlExpression MapColumn(SqlColumn column) {
// The name is checked again here, so a column with any other name is returned unchanged without
// reaching the cast below.
if (!MelmeTro.core.Utilities.EqualIgnoreCase(Formula.DecodeTableEntry(1079432953, 10, 5, 6L), column.GetColumnName()))
return column;
SqlColumn formula;
formula = (SqlFormulaColumn)column;
// The same static FunctionArgument and ConstantArgument objects are passed, in that order, for
// every rewritten column.
object parameters = new SqlCollection<SqlExpression>();
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)FunctionArgument);
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)ConstantArgument);
if (!column.HasAlias())
return new SqlFormulaColumn(MelmeTro.core.MIMEPart.DecodeString(null, 4, '¹', 278974296), parameters as SqlCollection<SqlExpression>);
return new SqlFormulaColumn(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'û', 278974297), ((SqlFormulaColumn)formula).GetAlias(), parameters as SqlCollection<SqlExpression>);
}
public Boolean IsMappable(SqlColumn column) {
SqlColumn formula;
Boolean result = false;
if (column is SqlFormulaColumn) {
formula = (SqlFormulaColumn)column;
if (MelmeTro.core.Utilities.EqualIgnoreCase(Formula.DecodeTableEntry(1079432948, 18, 8, 6L), ((SqlFormulaColumn)formula).GetColumnName()))
result = 0 == ((SqlFormulaColumn)formula).GetParameters().Size();
else
result = false;
}
return result;
}
static StringFormulaRewriter() {
QueryNormalizer2.RegisterResourceResolver();
// Both template arguments are created once, and FunctionArgument is itself a formula column with
// an empty parameter list.
ConstantArgument = new SqlValueExpression(SqlValueType.STRING, Search.ResolveName('ø', 4, 1485140741, typeof(MelmeTro.core.EvdeFenConnection)));
FunctionArgument = new SqlFormulaColumn(Search.ResolveName('\u001C', 5, 1485121396, typeof(DataAccess.CipherEncryptor)), new SqlCollection<SqlExpression>());
}
	}
}
