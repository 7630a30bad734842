/*
 * Modulus and exponent spec accepted by RsaKeyAlgorithm.CreatePublicKey. It does not derive from
 * RsaPrivateInput, so CreatePrivateKey rejects it.
 */
namespace App.Messaging
{
internal sealed class RsaPublicInput : IKeySpec {
private BigNumber modulus = null;
private BigNumber exponent = null;
public RsaPublicInput(BigNumber modulus, BigNumber exponent) {
this.modulus = modulus;
this.exponent = exponent;
}
public BigNumber GetModulus() {
return modulus;
}
public BigNumber GetExponent() {
return exponent;
}
}
}
