/*
 * Removes references in the criteria clause to columns of one table that cannot be filtered on,
 * and collapses the conditions around them. A column counts as filterable when it is a key or its
 * IsValidInWhere extra info parses to true. Columns of a table missing from the map are kept.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
namespace App.Messaging {
internal class WhereClauseColumnFilter : SqlModifier{
private readonly KeyValueMap<string,ColumnInfoCollection> tableColumns;
private readonly bool removeUnfilterable;
private readonly SqlTable table;	
public WhereClauseColumnFilter(KeyValueMap<string,ColumnInfoCollection> columns,SqlTable table,bool removeUnfilterable){
tableColumns=columns;	
this.removeUnfilterable=removeUnfilterable;
this.table=table;
}
protected override SqlColumn Visit(SqlColumn column){ 
// Only general columns inside the criteria clause are checked; everything else passes through.
if(!_clause.Equals(CLAUSE_TYPE.CRITERIA)||!(column is SqlGeneralColumn))return base.Visit(column);
string tableName=StringUtil.ToLower(table.GetName());
if(tableColumns.ContainsKey(tableName)){
ColumnInfo info=tableColumns.Get(tableName).ColumnByName( column.GetColumnName() );
bool valid=false;
if(info!=null){ 
if(info.GetIsKey() || StringUtil.ParseBool(info.GetExtraInfo("IsValidInWhere"),false) ) valid=true;
}
// When removeUnfilterable is false, nothing is dropped.
if(!valid && removeUnfilterable)return null;
}	 
return base.Visit(column);
}
protected override SqlConditionNode Visit(SqlConditionNode node){ 
if(node is SqlCondition){
SqlCondition condition=(SqlCondition)node;
SqlExpression left=Visit(condition.GetLeft()),
right=Visit(condition.GetRight());
// Example: in "a = 1 AND b = 2" with b unfilterable, the b criterion becomes null and the
// condition is replaced by the a criterion alone. If both sides vanish, the condition itself
// becomes null.
if(left!=condition.GetLeft() || right!=condition.GetRight()){
if(left!=null && right!=null) return new SqlCondition(left,condition.GetLogicOp(),right);
else if(left!=null){ return (SqlConditionNode)(object)left;} 
else if(right!=null){ return (SqlConditionNode)(object)right;}
return null;
}
return condition;
} else if(node is SqlCriteria){
SqlCriteria criteria=(SqlCriteria)node;
SqlExpression left=Visit(criteria.GetLeft()),
right=Visit(criteria.GetRight());
if(left!=criteria.GetLeft() || right!=criteria.GetRight()){
// A criterion that loses either side is dropped whole.
if(left!=null && right!=null){ return new SqlCriteria( left,criteria.GetOperator(),right);}
return null;
}
return criteria;
}
return base.Visit(node);
}   
}
}
