/*
 * Checks a JavaFile against a name and returns a boolean.
 */
namespace DataAccess {
  internal interface IJavaFileValidator {
     bool IsValidFile(MelmeTro.core.j2cs.JavaFile file, string name);
  }
}
