/*
 * Single-method contract that reports an int count.
 */
namespace DataAccess {
  internal interface ICountable {
     int GetCount();
  }
}
