/*
 * Single-method contract that maps one string to another.
 */
namespace DataAccess {
  internal interface IStringResolver {
     string ResolveString(string value);
  }
}
