namespace EvdeFen.Sql
{
    /// <summary>
    /// Records the statement and clause a modifier belongs to; both are fixed at construction.
    /// </summary>
    public class SqlModifierStatus
    {
        public readonly CLAUSE_TYPE Clause;
        public readonly SqlStatement Statement;
        public SqlModifierStatus(SqlStatement stmt, CLAUSE_TYPE clause)
        {
            Statement = stmt;
            Clause = clause;
        }

        internal static int ReadStreamByteCode<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            return stream.ReadByte();
        }
    }
    public sealed class SqlOffsetFetch
    {
        /// <summary>
        /// The offset expression and both row flags live in one holder: IsOptional keeps
        /// offset_rows, IsActive keeps fetch_rows. GetOffsetExpr returns null when the stored
        /// Expression is not a SqlExpression. Until SetFetchExpr runs, the fetch expression is
        /// null.
        /// </summary>
        private SqlExpression fetchExpression; private bool fetchFirst; private DataAccess.ByteBuffer5.ExpressionHolder offsetHolder = new DataAccess.ByteBuffer5.ExpressionHolder(); public SqlOffsetFetch(SqlExpression offset, bool offset_rows) { offsetHolder.Expression = offset; offsetHolder.IsOptional = offset_rows; } public void SetFetchExpr(SqlExpression fetchExpr, bool fetch_first, bool fetch_rows) { fetchExpression = fetchExpr; fetchFirst = fetch_first; offsetHolder.IsActive = fetch_rows; } public bool GetOffsetRows() { return offsetHolder.IsOptional; } public bool GetFetchRows() { return offsetHolder.IsActive; } public SqlExpression GetFetchExpr() { return fetchExpression; } public SqlExpression GetOffsetExpr() { object expression = offsetHolder.Expression; return expression as SqlExpression; } public bool GetFetchFirst() { return fetchFirst; } 
    }
}
