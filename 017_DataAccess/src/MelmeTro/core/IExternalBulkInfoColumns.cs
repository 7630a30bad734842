using MelmeTro.core.j2cs;

namespace MelmeTro.core {
  /** 
   * {@summary <p>
   * Provide extended bulk operation information defined by external information.
   * </p> }
   */
  public interface IExternalBulkInfoColumns {
    /** 
     * {@summary <p>
     * Retrieve the additional information column that is derived from the external information.
     * </p> }
     * {@returns {@link EvdeFen.Sql.ColumnInfo}[] Return a null value if no need the column. }
     */
    EvdeFen.Sql.ColumnInfo[] GetExternalBulkInfoColumns();
  } 
}
