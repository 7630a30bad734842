/*
 * Tests a FileLocator against an owner string and returns a boolean.
 */
namespace DataAccess {
  internal interface IOwnershipCheck {
     bool CheckOwnership(FileLocator locator, string owner);
  }
}
