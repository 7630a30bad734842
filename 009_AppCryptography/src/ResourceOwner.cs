/*
 * Owns one resource handle, freeing it and dropping the reference on release.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace App.Cryptography {
internal class ResourceOwner : ResourceBase {
public ResourceHandle Handle = null;
public void Release() {
Handle.Free();
Handle = null;
}
}
}
