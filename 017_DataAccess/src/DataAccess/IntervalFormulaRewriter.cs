/*
 * Rewrites two-argument add and subtract formula calls into a single call of another function,
 * whose arguments are a unit string, a signed amount and the original first argument. IsMappable
 * accepts a formula column whose name is in either name list and whose second argument is a plain
 * value or an interval. MapColumn then picks the unit, applies the sign for subtraction and keeps
 * any alias. The name lists and unit constants are static and are filled by the static
 * constructor, which registers the resource resolver first.
 */
using System;

using EvdeFen.Sql;

using Formula = DataAccess.ReturnValueCommand;
using Search = DataAccess.StringResolver;
using MelmeTroUtilities = MelmeTro.core.Utilities;

namespace DataAccess {
	internal sealed class IntervalFormulaRewriter : IColumnExpressionMapper {
private static String[] AddFunctionNames;
private static String[] SubtractFunctionNames;
private static SqlValueExpression YearUnit;
private static SqlValueExpression MonthUnit;
private static SqlValueExpression DayUnit;
private static SqlValueExpression HourUnit;
private static SqlValueExpression MinuteUnit;
private static SqlValueExpression SecondUnit;
/// <summary>
/// Numeric constant that an interval's value is multiplied by when the function subtracts; it is
/// built once in the static constructor.
/// </summary>
private static SqlValueExpression SignFactor;
public SqlExpression MapColumn(SqlColumn column) {
object formula;
formula = (SqlFormulaColumn)column;
object parameters = new SqlCollection<SqlExpression>();
Boolean negate; 
// negate is true when the column name is found, case-insensitively, in SubtractFunctionNames;
// otherwise the call adds.
negate = !(MelmeTroUtilities.IndexOfIgnoreCase(SubtractFunctionNames, column.GetColumnName()) == -1);
object result;
// A plain value as the second argument is treated as a day count: for a subtract call with 5, the
// list becomes DayUnit, -5, then the first argument.
if (((SqlFormulaColumn)formula).GetParameters().Get(1) is SqlValueExpression) {
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)DayUnit);
if (negate) {
// The value is evaluated now and negated as an int, then written back as a NUMBER literal, so the
// second argument is folded into a literal rather than kept as an expression.
int amount = ((SqlFormulaColumn)formula).GetParameters().Get(1).Evaluate().GetValueAsInt(0);
amount = -amount;
(parameters as SqlCollection<SqlExpression>).Add(new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, SubExpressionWrapper.ToText<object>(amount, 'ħ', 356))));
} else 
(parameters as SqlCollection<SqlExpression>).Add(((SqlFormulaColumn)formula).GetParameters().Get(1));
(parameters as SqlCollection<SqlExpression>).Add(((SqlFormulaColumn)formula).GetParameters().Get(0));
} else {
SqlExpression interval;
object startField;
// IsMappable admitted only value or interval expressions, so anything reaching this branch is an
// interval, and the unit comes from its start field.
interval = (SqlIntervalExpression)((SqlFormulaColumn)formula).GetParameters().Get(1);
startField = ((SqlIntervalExpression)interval).GetStartField();
// If the start field is none of the six listed types, no unit is added and the new call gets only
// two arguments.
if (((SqlIntervalField)startField).GetFieldType() == SqlIntervalFieldTypes.YEAR)
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)YearUnit);
else if (((SqlIntervalField)startField).GetFieldType() == SqlIntervalFieldTypes.MONTH)
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)MonthUnit);
else if (((SqlIntervalField)startField).GetFieldType() == SqlIntervalFieldTypes.DAY)
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)DayUnit);
else if (((SqlIntervalField)startField).GetFieldType() == SqlIntervalFieldTypes.HOUR)
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)HourUnit);
else if (((SqlIntervalField)startField).GetFieldType() == SqlIntervalFieldTypes.MINUTE)
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)MinuteUnit);
else if (((SqlIntervalField)startField).GetFieldType() == SqlIntervalFieldTypes.SECOND)
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)SecondUnit);
// Interval values are not evaluated; for subtraction they are wrapped as SignFactor times the
// value.
if (!negate)
(parameters as SqlCollection<SqlExpression>).Add(((SqlIntervalExpression)interval).GetIvValue());
else 
(parameters as SqlCollection<SqlExpression>).Add((SqlExpression)new SqlOperationExpression(SqlOperationType.MULTIPLY, SignFactor, ((SqlIntervalExpression)interval).GetIvValue()));
(parameters as SqlCollection<SqlExpression>).Add(((SqlFormulaColumn)formula).GetParameters().Get(0));
}
// Only the function name varies with the alias: the rewritten call keeps the original alias when
// there is one.
if (!column.HasAlias())
result = new SqlFormulaColumn(MelmeTro.core.ConnectionOption.DecodeString(5, 1116035393, 1), (SqlCollection<SqlExpression>)parameters);
else 
result = new SqlFormulaColumn(MelmeTro.core.ConnectionOption.DecodeString(11, 1116035394, 2), ((SqlFormulaColumn)formula).GetAlias(), (SqlCollection<SqlExpression>)parameters);
return (SqlExpression)result;
}
public Boolean IsMappable(SqlColumn column) {
object formula;
Boolean result = false;
if (column is SqlFormulaColumn) {
formula = (SqlFormulaColumn)column;
if (-1 != MelmeTroUtilities.IndexOfIgnoreCase(AddFunctionNames, column.GetColumnName()) || -1 != MelmeTroUtilities.IndexOfIgnoreCase(SubtractFunctionNames, column.GetColumnName())) {
// Exactly two arguments are required, because MapColumn reads positions 0 and 1 without checking
// the count.
if (2 == ((SqlFormulaColumn)formula).GetParameters().Size())
result = ((SqlFormulaColumn)formula).GetParameters().Get(1) is SqlValueExpression || ((SqlFormulaColumn)formula).GetParameters().Get(1) is SqlIntervalExpression;
}
}
return result;
}
/// <summary>
/// The resolver is registered before any of the name and unit strings below are decoded, and the
/// static fields are set once, when the class is first used.
/// </summary>
static IntervalFormulaRewriter() {
QueryNormalizer2.RegisterResourceResolver();
AddFunctionNames = new String[2];
AddFunctionNames[0] = Search.DecodeString(6L, null, 994084936, 2);
AddFunctionNames[1] = MelmeTro.core.MIMEPart.DecodeString(null, 2, 'Í', 278938038);
SubtractFunctionNames = new String[2];
SubtractFunctionNames[0] = Formula.DecodeTableEntry(1079432929, 10, 6, 13L);
SubtractFunctionNames[1] = ResponseParser.DecodeStringAlternate(8, 333554093, '\u001E');
YearUnit = new SqlValueExpression(new SqlValue(SqlValueType.STRING, Search.DecodeString(9L, null, 994180604, 4)));
MonthUnit = new SqlValueExpression(new SqlValue(SqlValueType.STRING, nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675282738)));
DayUnit = new SqlValueExpression(new SqlValue(SqlValueType.STRING, MelmeTro.Formatters.toitalic.DecodeString(991533357, 'd', 5)));
HourUnit = new SqlValueExpression(new SqlValue(SqlValueType.STRING, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.function), 3, 1094184872)));
MinuteUnit = new SqlValueExpression(new SqlValue(SqlValueType.STRING, MelmeTro.Formatters.toitalic.DecodeString(991533351, '\u0097', 0)));
SecondUnit = new SqlValueExpression(new SqlValue(SqlValueType.STRING, Search.DecodeString(15L, null, 994177075, 4)));
SignFactor = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, MelmeTro.core.ConnectionOption.DecodeString(14, 1116022698, 4)));
}
	}
}
