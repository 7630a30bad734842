/*
 * A query statement built from an ordered list of slice statements, passing null to the base
 * instead of a statement of its own. Visiting hands the visitor to each slice in insertion order.
 * Cloning deep-copies every slice and then copies base state. Ordering is ignored: the setter
 * discards its argument and the getter returns null.
 */
namespace execmodel
{
    using EvdeFen.Sql;
    using MelmeTro.core.j2cs;

    public class SqlSlicedStatement : SqlQueryStatement
    {
        private JavaArrayList<SqlQueryStatement> slices;

        public SqlSlicedStatement() : base(null)
        {
            this.slices = new JavaArrayList<SqlQueryStatement>();
        }

        public void AddSlice(SqlQueryStatement statementSlice)
        {
            this.slices.Add(statementSlice);
        }

        public JavaArrayList<SqlQueryStatement> GetSlices()
        {
            // Returns the live list, so changes made by callers alter this statement's slices.
            return slices;
        }

        public override void SetOrderBy(SqlCollection<SqlOrderSpec> order)
        {
        }

        public override SqlCollection<SqlOrderSpec> GetOrderBy()
        {
            return null;
        }

        public override void Accept(ISqlQueryVisitor visitor)
        {
            // With no slices the visitor is never called.
            foreach (SqlQueryStatement slice in slices)
            {
                slice.Accept(visitor);
            }
        }

        public override object Clone()
        {
            SqlSlicedStatement sqlQueryStatement = new SqlSlicedStatement();
            foreach (SqlQueryStatement statement in slices)
            {
                sqlQueryStatement.AddSlice((SqlQueryStatement)statement.Clone());
            }
            // Base state is copied onto the new statement after the cloned slices are added.
            sqlQueryStatement.Copy(this);
            return sqlQueryStatement;
        }
    }
}
