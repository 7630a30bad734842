namespace EvdeFen.Sql {

/**
 * SqlMergeDeleteSpec class.
 */
public class SqlMergeDeleteSpec : SqlMergeOpSpec {

    /// <summary>
    /// Adds no data; the delete action is carried by its op type alone.
    /// </summary>
    public SqlMergeDeleteSpec() : base(SqlMergeOpType.MERGE_DELETE) {
    }

}  // class SqlMergeDeleteSpec

}  // namespace EvdeFen.Sql
