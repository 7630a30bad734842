namespace EvdeFen.Sql {

/**
 * SqlMergeInsertSpec class.
 */
public class SqlMergeInsertSpec : SqlMergeOpSpec {

    // Constructor.
    public SqlMergeInsertSpec(SqlCollection<SqlColumn> insertColumns) : base(SqlMergeOpType.MERGE_INSERT) {
      // The collection is stored as passed, not copied, and null is not rejected here.
      this.fInsertColumns = insertColumns;
    }

    #region Get Methods

    // Gets the explicit list of columns to insert into
    public SqlCollection<SqlColumn> GetInsertColumns() {
      // Returns the stored collection itself, so changes made by the caller show up in this spec.
      return this.fInsertColumns;
    }

    #endregion

    #region Private Data Members

    private SqlCollection<SqlColumn> fInsertColumns;

    #endregion
}  // class SqlMergeInsertSpec

}  // namespace EvdeFen.Sql
