/*
 * Runs a subquery whose result rows are read as group keys, one key per row, and exposes them as a
 * distinct set of values. OnValidateQueryResult accepts a result only when its column count equals
 * the count given at construction. OnAcceptQueryResult appends each row's column values to a new
 * GroupKey, gathers the keys in a Groups collection, and copies them into a DistinctValueSet.
 * OnGetListedGroups runs the subquery and turns each key's values into SQL literal expressions.
 */
using System;
using EvdeFen.Sql;
using DataAccess;

namespace execmodel
{
    public class ScalarGroupsSubQuery : ScalarListSubQuery
    {
        /// <summary>
        /// Column count used both to check the subquery's width and to size the listedGroupCols
        /// array.
        /// </summary>
        private int nColumns;
        internal ScalarGroupsSubQuery(SqlSubQueryExpression wrappedSql, String levelMappingAlias, IOperator parent, bool isHavingBranch, IDataAccessExt queryExecutor, IDataConnection connection, int nColumnCnt)
            : base(wrappedSql, levelMappingAlias, parent, isHavingBranch, queryExecutor, connection)
        {
            nColumns = nColumnCnt;
            listedGroupCols = new int[nColumnCnt];
            // The listedGroupCols array gets one entry per column, and every entry is set to 1.
            for (int i = 0; i < nColumnCnt; i++)
            {
                listedGroupCols[i] = 1;
            }
        }
        protected override SourceColumn CreateNewInstance(SqlSubQueryExpression wrappedSql, String levelMappingAlias, IOperator parent, bool isHavingBranch, IDataAccessExt queryExecutor, IDataConnection connection)
        {
            // Passes nColumns on, so the new instance checks results against the same column
            // count.
            return new ScalarGroupsSubQuery(wrappedSql, levelMappingAlias, parent, isHavingBranch, queryExecutor, connection, nColumns);
        }
        protected override bool OnValidateQueryResult(IResultSet subQueryResult)
        {
            // Validate for column count
            return subQueryResult.GetColumnCount() == nColumns;
        }
        protected override IValue OnAcceptQueryResult(IResultSet subQueryResult)
        {
            ColumnInfo[] columnList = subQueryResult.GetMetadata();
            Groups allGroups = new Groups();

            while (subQueryResult.Next())
            {
                // A new key is built for each row, and the listedGroupCols array is passed as both
                // of its array arguments.
                GroupKey keyToAdd = new GroupKey(true, "ANY", null, listedGroupCols, listedGroupCols);
                for (int i = 0; i < columnList.Length; i++)
                {
                    Object colVal = subQueryResult.GetValue(i);
                    ((GroupKey)keyToAdd).Append(new Value(colVal, columnList[i].GetDataType()));
                }
                // Only the key matters here; the value stored with it is null.
                allGroups.PutGroupValue(keyToAdd, null);
            }
            // DistinctValueSet compares keys without string conversion, so the group keys are
            // added as they are.
            DistinctValueSet toReturn = new DistinctValueSet();
            foreach (IGroupKey groupKey in allGroups.Keys())
            {
                toReturn.AddValue(groupKey as IValue);
            }
            return toReturn;
        }
        protected override String OnGetPushedInClause()
        {
            // Building a pushed-down IN clause is not supported, and this method always throws.
            throw new MelmeTro.core.NotSupportException("Not supported");
        }

        protected override MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.j2cs.JavaArrayList<SqlExpression>>OnGetListedGroups()
        {
            // The cast expects ExecuteSubQuery to return the DistinctValueSet built in
            // OnAcceptQueryResult.
            var groupsListResult = (DistinctValueSet)ExecuteSubQuery();

            // An empty result returns null rather than an empty list.
            if (groupsListResult.Size() == 0)
            {
                return null;
            }

            var toReturn = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.j2cs.JavaArrayList<SqlExpression>>();
            foreach (GroupKey eachKey in groupsListResult.Keys)
            {
                MelmeTro.core.j2cs.JavaArrayList<SqlExpression> currentGroupKeyVals = new MelmeTro.core.j2cs.JavaArrayList<SqlExpression>();

                foreach (IValue eachVal in eachKey)
                {
                    if (eachVal.GetIsNull())
                    {
                        // A null value becomes a SQL NULL literal, and the loop moves on to the
                        // next value.
                        currentGroupKeyVals.Add(new SqlValueExpression(new SqlValue(SqlValueType.NULL, "")));
                        continue;
                    }
                    // Every non-null value is turned into a string literal through the data
                    // converter, whatever its original type.
                    String strVal = QueryContext.DataConverter(false).ConvertToString(eachVal.GetValue());
                    currentGroupKeyVals.Add(new SqlValueExpression(new SqlValue(SqlValueType.STRING, strVal)));
                }
                toReturn.Add(currentGroupKeyVals);
            }
            return toReturn;
        }
    }
}
