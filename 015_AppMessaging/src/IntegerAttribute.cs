/*
 * A SymmetricCipher with code 7 whose count is kept through the base's TeaVariant accessors.
 */
namespace App.Messaging {
internal sealed class IntegerAttribute : SymmetricCipher {
public IntegerAttribute(object owner, object value) : base(owner, value, 7) {
}
public void SetCount(int count) {
SetTeaVariant(count);
}
public int GetCount() {
return GetTeaVariant();
}
}
}
