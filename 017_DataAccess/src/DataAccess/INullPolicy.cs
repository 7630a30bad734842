/*
 * Sets null handling with separate int policies for reads and for writes.
 */
namespace DataAccess {
  internal interface INullPolicy {
     void SetNullValuePolicy(int readPolicy, int writePolicy);
  }
}
