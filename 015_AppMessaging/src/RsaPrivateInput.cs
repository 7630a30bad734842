/*
 * RSA private key spec holding a modulus and exponent; RsaFullPrivateInput extends it with the CRT
 * fields.
 */
namespace App.Messaging
{
internal class RsaPrivateInput : IKeySpec {
private BigNumber modulus = null;
private BigNumber exponent = null;
public RsaPrivateInput(BigNumber modulus, BigNumber exponent) {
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
