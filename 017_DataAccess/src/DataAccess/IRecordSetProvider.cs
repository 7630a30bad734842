/*
 * Single-method contract that hands out an IRecordSetCursor.
 */
namespace DataAccess {
  internal interface IRecordSetProvider {
     IRecordSetCursor GetCursor();
  }
}
