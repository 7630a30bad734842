/*
 * Cursor that returns BigNumber record sets for the first, next and previous positions.
 */
namespace DataAccess {
  internal interface IRecordSetCursor {
     BigNumber GetFirstRecordSet();
     BigNumber GetNextRecordSet();
     BigNumber GetPreviousRecordSet();
  }
}
