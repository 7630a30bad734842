/*
 * Single-method contract that returns a long counter value.
 */
namespace DataAccess {
  internal interface ICounterSource {
     long GetCounterValue();
  }
}
