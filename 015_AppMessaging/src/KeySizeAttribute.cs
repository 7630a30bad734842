/*
 * A SymmetricCipher with code 8 whose key size override starts at 192.
 */
namespace App.Messaging {
internal sealed class KeySizeAttribute : SymmetricCipher {
public KeySizeAttribute(object owner, object value) : base(owner, value, 8) {
SetKeySizeOverride(192);
}
}
}
