/*
 * Holds four DSA numbers: a public value plus the prime, subprime and generator. They are kept
 * exactly as passed to the constructor, and the getters return them unchanged; nothing is checked,
 * so nulls pass through.
 */
namespace App.Messaging
{
internal sealed class DsaPrivateInput : IKeySpec {
private BigNumber publicValue = null;
private BigNumber prime = null;
private BigNumber subprime = null;
private BigNumber generator = null;
public DsaPrivateInput(BigNumber publicValue, BigNumber prime, BigNumber subprime, BigNumber generator) {
this.publicValue = publicValue;
this.prime = prime;
this.subprime = subprime;
this.generator = generator;
}
public BigNumber GetPublicValue() {
return publicValue;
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
}
}
