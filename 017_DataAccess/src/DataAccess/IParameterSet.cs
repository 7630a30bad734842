/*
 * Parameter holder with get and set pairs for name, size, offset, limit, an enabled flag and a
 * ConnectionDescriptor mode, plus read-only locked and visible checks.
 */
namespace DataAccess {
  internal interface IParameterSet {
     void SetName(string name);
     string GetName();
     void SetSize(int size);
     int GetSize();
     void SetOffset(int offset);
     int GetOffset();
     void SetLimit(int limit);
     int GetLimit();
     void SetEnabledFlag(bool enabled);
     bool IsEnabledFlag();
     bool IsLocked();
     bool IsVisible();
     /// <summary>
     /// The setter is named SetMode2 while the getter is GetMode; both use ConnectionDescriptor.
     /// </summary>
     void SetMode2(ConnectionDescriptor mode);
     ConnectionDescriptor GetMode();
  }
}
