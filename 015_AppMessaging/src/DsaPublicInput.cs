/*
 * Holds four DSA numbers: the prime, subprime and generator plus a private value. They are kept
 * exactly as passed to the constructor, and the getters return them unchanged; nothing is checked,
 * so nulls pass through.
 */
namespace App.Messaging
{
internal sealed class DsaPublicInput : IKeySpec {
private BigNumber prime = null;
private BigNumber subprime = null;
private BigNumber generator = null;
private BigNumber privateValue = null;
public DsaPublicInput(BigNumber prime, BigNumber subprime, BigNumber generator, BigNumber privateValue) {
this.prime = prime;
this.subprime = subprime;
this.generator = generator;
this.privateValue = privateValue;
}
public BigNumber GetPrime() {
return prime;
}
public BigNumber GetSubprime() {
return subprime;
}
public BigNumber GetGenerator() {
return generator;
}
public BigNumber GetPrivateValue() {
return privateValue;
}
}
}
