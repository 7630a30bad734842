/*
 * A SymmetricCipher built from owner and value with the fixed code 9.
 */
namespace App.Messaging {
internal sealed class FlagAttribute : SymmetricCipher {
public FlagAttribute(object owner, object value) : base(owner, value, 9) {
}
}
}
