/*
 * Declares session operations, most keyed by a session name string and returning text, bytes,
 * profile settings, descriptor arrays or value wrappers. OpenSession and OpenSessionShort share
 * the same leading parameters; only the first also takes a trailing options string.
 */
using System;
using System.Collections;

namespace DataAccess {
  internal interface IClientSession {
     void OpenSession(string host, int port, int timeout, int flags, ConnectionDescriptor descriptor, ProfileSettings2 profile, ItemList items, string user, int mode, string password, string options);
     void AttachSession(CertificateBuilder writer);
     void CloseSessionName(string name);
     ProfileSettings2 CreateSessionBytes(string name, byte[] data);
     ProfileSettings2 CreateSessionText(string name, string text);
     byte[] GetSessionBytes(string name);
     ConnectionDescriptor[] GetSessionList(string name);
     /// <summary>
     /// IntPtr width follows the process's pointer size, so the handle is 32 or 64 bits;
     /// SetSessionHandle takes the same type.
     /// </summary>
     IntPtr GetSessionHandle();
     int GetSessionCount();
     string FindSession(string name, string value);
     bool HasSession(string name);
     string GetSessionName(string name);
     ValueReader MakeSessionA(string name, string value);
     string MakeSessionB(string name, byte[] data);
     ComparableValue MakeSessionC(string name, byte[] data);
     void UpdateSession(string name, string value, string options, int flags);
     void UpdateSessionBytes(byte[] data, string name, string options, int flags);
     void OpenSessionShort(string host, int port, int timeout, int flags, ConnectionDescriptor descriptor, ProfileSettings2 profile, ItemList items, string user, int mode, string password);
     void SendSessionBytes(int id, byte[] data, string name);
     void CloseAllSessions();
     void SetSessionHandle(IntPtr handle);
     string ComputeSessionHash(byte[] data, long position, int offset, int count, string algorithm);
     /// <summary>
     /// Hashtable is non-generic, so callers get keys and values as object and must cast them.
     /// </summary>
     Hashtable GetSessionTable();
  }
}
