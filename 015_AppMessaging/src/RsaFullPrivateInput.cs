/*
 * RSA private key spec with CRT fields. The modulus and exponent go to the RsaPrivateInput base,
 * and the private exponent, both primes, both prime exponents and the coefficient are stored here
 * unchanged, nulls included. RsaKeyAlgorithm turns this type into its CRT key, whose encoding
 * writes the values in this constructor's parameter order.
 */
namespace App.Messaging
{
internal sealed class RsaFullPrivateInput : RsaPrivateInput {
private BigNumber privateExponent = null;
private BigNumber primeP = null;
private BigNumber primeQ = null;
private BigNumber primeExponentP = null;
private BigNumber primeExponentQ = null;
private BigNumber crtCoefficient = null;
public RsaFullPrivateInput(BigNumber modulus, BigNumber privateExponent, BigNumber exponent, BigNumber primeP, BigNumber primeQ, BigNumber primeExponentP, BigNumber primeExponentQ, BigNumber crtCoefficient) : base( modulus, exponent ) {
this.privateExponent = privateExponent;
this.primeP = primeP;
this.primeQ = primeQ;
this.primeExponentP = primeExponentP;
this.primeExponentQ = primeExponentQ;
this.crtCoefficient = crtCoefficient;
}
public BigNumber GetPrivateExponent() {
return privateExponent;
}
public BigNumber GetPrimeP() {
return primeP;
}
public BigNumber GetPrimeQ() {
return primeQ;
}
public BigNumber GetPrimeExponentP() {
return primeExponentP;
}
public BigNumber GetPrimeExponentQ() {
    return primeExponentQ;
}
public BigNumber GetCrtCoefficient() {
return crtCoefficient;
}
}
}
