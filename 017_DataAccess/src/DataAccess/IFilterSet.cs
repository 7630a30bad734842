/*
 * Exposes filter items as a string array, plus a presence check.
 */
namespace DataAccess {
  internal interface IFilterSet {
     string[] GetItems();
     bool HasItems();
  }
}
