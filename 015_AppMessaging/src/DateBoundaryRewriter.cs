/*
 * Rewrites criteria that compare a column of data type 5 with a literal D. "<= D" becomes "< next
 * day" and "> D" becomes ">= next day", where next day keeps only the year, month and day of D
 * after AddDays(1). Column metadata for the statement is resolved once, on the first
 * column-versus-value criterion, and reused for later nodes.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging {
internal sealed class DateBoundaryRewriter : SqlModifier{
private ConnectionBase connection;
private KeyValueMap<string,ColumnInfoCollection> tableColumns;
public DateBoundaryRewriter(ConnectionBase connection){this.connection=connection;tableColumns=null;}
protected override SqlConditionNode Visit(SqlConditionNode node){ 
if(node is SqlCriteria){
SqlCriteria criteria=(SqlCriteria)node;
SqlExpression left=criteria.GetLeft(),right=criteria.GetRight();
if(left is SqlGeneralColumn  && right is SqlValueExpression){
SqlColumn column=(SqlColumn)left;
if(tableColumns==null) tableColumns=connection.ResolveStatementColumns(_statement);
// A column with no table qualifier is resolved with a null alias.
SqlTable table=_statement.GetResolvedTable(column.GetTable()==null?null:column.GetTable().GetAlias());	
ColumnInfoCollection columns=tableColumns.Get(table.GetName().ToLower());
if(columns!=null && columns.FindColumnIndex(column.GetColumnName(),column.GetAlias())!=-1 && columns.ColumnByName(column.GetColumnName()).GetDataType()==5){
SqlValueExpression value=(SqlValueExpression)right;
ComparisonType comp=criteria.GetOperator();
if(comp.Equals(ComparisonType.SMALLER_EQUAL) || comp.Equals(ComparisonType.BIGGER)){
SqlValueExpression shifted=null;
int valueType=value.GetParameterDataType();
// A string literal of type 16 is parsed invariantly and rebuilt as a string. A date value of type
// 5 or 6 keeps its parameter name and data type.
if(valueType==16){
DateValue parsed=DateValue.ParseInvariant((string)value.GetParameterValueAsString(),false);
parsed.AddDays(1);//+1
DateValue nextDay=new DateValue(parsed.GetYear(),parsed.GetMonth(),parsed.GetDay());
shifted=new SqlValueExpression(SqlValueType.STRING, nextDay.ToString());
}else if(valueType==5 || valueType==6 ){
DateValue current=(DateValue)value.GetParameterValue();
current.AddDays(1);//+1
DateValue nextDay=new DateValue(current.GetYear(),current.GetMonth(),current.GetDay());
shifted=new SqlValueExpression(value.GetParameterName(), new SqlValue(value.GetParameterDataType(),nextDay,SqlValue.DEFAULTDATETIMEFORMAT));
} 
if(shifted!=null){ 
if(comp.Equals(ComparisonType.BIGGER)) node= new SqlCriteria(left,ComparisonType.BIGGER_EQUAL,shifted);
else if(comp.Equals(ComparisonType.SMALLER_EQUAL))node= new SqlCriteria(left,ComparisonType.SMALLER,shifted);
}
}
}
}
}
return base.Visit(node);
}
}
}
