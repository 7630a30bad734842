/*
 * Holds two small SQL records: a status that pairs a statement with a clause type, and an
 * offset/fetch record whose offset part is fixed at construction while its fetch part is filled in
 * later by a separate call.
 */
namespace EvdeFen.Sql
{
    public class SqlModifierStatus
    {
        public readonly SqlModifier.CLAUSE_TYPE Clause;
        public readonly SqlStatement Statement;
        /// <summary>
        /// Both fields are readonly, so this constructor is the only place the pair is set.
        /// </summary>
        public SqlModifierStatus(SqlStatement stmt, SqlModifier.CLAUSE_TYPE clause)
        {
            Statement = stmt;
            Clause = clause;
        }

        /// <summary>
        /// Returns the next byte of the stream as 0–255, or -1 at end of stream, per
        /// Stream.ReadByte.
        /// </summary>
        internal static int ReadStreamByteCode<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            return stream.ReadByte();
        }
    }
    public sealed class SqlOffsetFetch
    {
        /// <summary>
        /// Until SetFetchExpr runs, the fetch expression is null.
        /// </summary>
        private SqlExpression fetchExpression; private bool fetchFirst; private SqlExpression offsetExpression; private bool offsetRows; private bool fetchRows; public SqlOffsetFetch(SqlExpression offset, bool offset_rows) { offsetExpression = offset; offsetRows = offset_rows; } public void SetFetchExpr(SqlExpression fetchExpr, bool fetch_first, bool fetch_rows) { fetchExpression = fetchExpr; fetchFirst = fetch_first; fetchRows = fetch_rows; } public bool GetOffsetRows() { return offsetRows; } public bool GetFetchRows() { return fetchRows; } public SqlExpression GetFetchExpr() { return fetchExpression; } public SqlExpression GetOffsetExpr() { return offsetExpression; } public bool GetFetchFirst() { return fetchFirst; } 
    }
}
