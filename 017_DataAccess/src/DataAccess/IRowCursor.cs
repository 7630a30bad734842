/*
 * Row cursor with add, remove, current row, count and reset operations.
 */
namespace DataAccess {
  internal interface IRowCursor {
     void AddRow(execmodel.IRow row);
     void RemoveRow(execmodel.IRow row);
     execmodel.IRow GetCurrentRow();
     int GetRowCount();
     void ResetCursor();
  }
}
