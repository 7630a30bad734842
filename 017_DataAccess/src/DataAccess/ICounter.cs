/*
 * Has the same GetCount signature as ICountable, but it is a distinct type.
 */
namespace DataAccess {
  internal interface ICounter {
     int GetCount();
  }
}
