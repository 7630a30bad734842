/*
 * Builds RSA key objects from key specs and encodes them as DER. CreatePublicKey accepts only
 * RsaPublicInput and wraps its modulus and exponent. CreatePrivateKey accepts RsaPrivateInput and
 * returns RsaCrtPrivateKeyImpl when the spec is the fuller RsaFullPrivateInput, or
 * RsaBasicPublicKey otherwise. Each key copies its numbers from the spec once, in its constructor,
 * and never changes them. The public and CRT keys build SubjectPublicKeyInfo and PKCS#8
 * PrivateKeyInfo layouts with Asn1Buffer, and both share an rsaEncryption AlgorithmIdentifier with
 * a NULL parameter.
 */
using System;
namespace App.Messaging
{
internal sealed class RsaKeyAlgorithm : CryptoProvider3 {
internal RsaKeyAlgorithm() : base( null ) {
}
internal RsaKeyAlgorithm(string name) : base( name ) {
}
public override PublicKey CreatePublicKey(IKeySpec spec) {
    // Any other spec type is rejected, and so is null, because the is test is false for null.
    if ( (Object)spec is RsaPublicInput == false ) {
        throw new Exception("KeySpec must be an RSA public key spec.");
    }
	return new RsaPublicKeyImpl((RsaPublicInput)spec);
}
public override PrivateKey CreatePrivateKey(IKeySpec spec) {
	if ( (Object)spec is RsaPrivateInput == false ) {
		throw new Exception("KeySpec must be an RSA public key spec.");
	}
    // A spec that gets past the RsaPrivateInput check and is also RsaFullPrivateInput keeps all
    // CRT values; any other private spec keeps only modulus and exponent.
    if ( (Object)spec is RsaFullPrivateInput ) {
		return new RsaCrtPrivateKeyImpl((RsaFullPrivateInput)spec);
	}
        return new RsaBasicPublicKey((RsaPrivateInput)spec);

}
/// <summary>
/// Holds a public key where ResolveExpression returns the modulus and GetExponent returns the
/// public exponent.
/// </summary>
private sealed class RsaPublicKeyImpl : RsaPublicKey2, PublicKey, IByteSource, IExpressionSource {
private BigNumber modulus = null;
private BigNumber exponent = null;
internal RsaPublicKeyImpl(RsaPublicInput spec) {
modulus = spec.GetModulus();
exponent = spec.GetExponent();
}
public BigNumber GetExponent() {
	return exponent;
}
public BigNumber ResolveExpression() {
return modulus;
}
public byte[] GetBytes() {
    // The AlgorithmIdentifier body is the rsaEncryption OID followed by an ASN.1 NULL parameter.
    Asn1Buffer algorithm = new Asn1Buffer();
    algorithm.WriteObjectIdentifier( KeyAlgorithmOids.RsaEncryptionOid );
    algorithm.WriteNullValue();
    byte[] algorithmBytes = algorithm.GetEncodedBytes();
    Asn1Buffer key = new Asn1Buffer();
    // Tag 0x2 writes each number as a DER INTEGER, modulus first and exponent second, as
    // RSAPublicKey requires.
    key.WriteBytes( modulus.ToByteArray(), 0x2 );
    key.WriteBytes( exponent.ToByteArray(), 0x2 );
    key.SetSequenceTag();
    byte[] keyBytes = key.GetEncodedBytes();
    // BIT STRING content starts with one byte that counts the unused trailing bits. The byte is
    // zero because the encoded key is whole bytes, so the array is one byte longer than keyBytes.
    byte[] bitString = new byte[keyBytes.Length + 0x1];
    Array.Copy(keyBytes,0,bitString,0x1,keyBytes.Length);
    bitString[0x0] =  (byte)0x0;
    Asn1Buffer result = new Asn1Buffer();
    // Tag 0x30 wraps the algorithm bytes as a SEQUENCE and tag 0x3 wraps the key as a BIT STRING;
    // SetSequenceTag then makes the outer SEQUENCE.
    result.WriteBytes( algorithmBytes, 0x30 );
    result.WriteBytes( bitString, 0x3 );
    result.SetSequenceTag();
    return result.GetEncodedBytes();
}
/// <summary>
/// XOR of the two values' hashes, so any two keys that Equals treats as equal get the same hash.
/// </summary>
public override int GetHashCode() {
    return modulus.GetHashCode() ^ exponent.GetHashCode();
}
public override bool Equals(Object other) {
    // Any RsaPublicKey2 can compare equal, not only this class, when its modulus and exponent
    // values match.
    if ( (Object)other is RsaPublicKey2 == false ) {
        return false;
    }
    RsaPublicKey2 key = (RsaPublicKey2)other;
    return key.ResolveExpression().Equals(modulus) && key.GetExponent().Equals(exponent);
}
}
/// <summary>
/// Private key built from a basic spec: ResolveExpression returns the modulus and ResolveCompound
/// returns the exponent.
/// </summary>
private sealed class RsaBasicPublicKey : ICompositeSource, PrivateKey, IByteSource, IExpressionSource {
private BigNumber modulus = null;
private BigNumber exponent = null;
internal RsaBasicPublicKey(RsaPrivateInput spec) {
modulus = spec.GetModulus();
exponent = spec.GetExponent();
}
public BigNumber ResolveCompound() {
	return exponent;
}
public BigNumber ResolveExpression() {
    return modulus;
}
public byte[] GetBytes() {
return null;
}
public override int GetHashCode() {
    return modulus.GetHashCode() ^ exponent.GetHashCode();
}
public override bool Equals(Object other) {
    // Compares against any ICompositeSource by modulus and ResolveCompound value, so a CRT key
    // with the same two values also matches.
    if ( (Object)other is ICompositeSource == false ) {
        return false;
    }
    ICompositeSource key = (ICompositeSource)other;
    return key.ResolveExpression().Equals(modulus) && key.ResolveCompound().Equals(exponent);
}
}
/// <summary>
/// Private key holding all eight CRT values, encoded as PKCS#8 by GetBytes.
/// </summary>
private sealed class RsaCrtPrivateKeyImpl :  IRsaCrtKeyParams, ICompositeSource, PrivateKey, IByteSource, IExpressionSource {
private BigNumber modulus = null;
private BigNumber exponent = null;
private BigNumber privateExponent = null;
private BigNumber primeP = null;
private BigNumber primeQ = null;
private BigNumber primeExponentP = null;
private BigNumber primeExponentQ = null;
private BigNumber crtCoefficient = null;
internal RsaCrtPrivateKeyImpl(RsaFullPrivateInput spec) {
modulus = spec.GetModulus();
exponent = spec.GetExponent();
privateExponent = spec.GetPrivateExponent();
primeP = spec.GetPrimeP();
primeQ = spec.GetPrimeQ();
primeExponentP = spec.GetPrimeExponentP();
primeExponentQ = spec.GetPrimeExponentQ();
crtCoefficient = spec.GetCrtCoefficient();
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
public BigNumber ResolveCompound() {
	return exponent;
}
public BigNumber ResolveExpression() {
    return modulus;
}
public byte[] GetBytes() {
    Asn1Buffer algorithm = new Asn1Buffer();
    algorithm.WriteObjectIdentifier( KeyAlgorithmOids.RsaEncryptionOid );
    algorithm.WriteNullValue();
    byte[] algorithmBytes = algorithm.GetEncodedBytes();
    Asn1Buffer key = new Asn1Buffer();
    // Field order follows RSAPrivateKey: version, n, e, d, p, q, dP, dQ, qInv. Callers hand
    // RsaFullPrivateInput the public exponent second, so privateExponent holds e and exponent d.
    key.WriteInteger( 0x0 );
    key.WriteBytes( modulus.ToByteArray(), 0x2 );
    key.WriteBytes( privateExponent.ToByteArray(), 0x2 );
    key.WriteBytes( exponent.ToByteArray(), 0x2 );
    key.WriteBytes( primeP.ToByteArray(), 0x2 );
    key.WriteBytes( primeQ.ToByteArray(), 0x2 );
    key.WriteBytes( primeExponentP.ToByteArray(), 0x2 );
    key.WriteBytes( primeExponentQ.ToByteArray(), 0x2 );
    key.WriteBytes( crtCoefficient.ToByteArray(), 0x2 );
    key.SetSequenceTag();
    byte[] keyBytes = key.GetEncodedBytes();
    Asn1Buffer result = new Asn1Buffer();
    // PrivateKeyInfo version 0 comes before the algorithm.
    result.WriteInteger( 0x0 );
    result.WriteBytes( algorithmBytes, 0x30 );
    // Tag 0x4 wraps the whole encoded RSAPrivateKey SEQUENCE as an OCTET STRING.
    result.WriteBytes( keyBytes, 0x4 );
    result.SetSequenceTag();
    return result.GetEncodedBytes();
}
/// <summary>
/// Uses only modulus and exponent. Keys equal under Equals also match on these two, so their hashes
/// agree.
/// </summary>
public override int GetHashCode() {
    return modulus.GetHashCode() ^ exponent.GetHashCode();
}
public override bool Equals(Object other) {
    // Keys are equal only when all eight values match.
    if ( (Object)other is IRsaCrtKeyParams == false ) {
        return false;
    }
    IRsaCrtKeyParams key = (IRsaCrtKeyParams)other;
    return key.ResolveExpression().Equals(modulus) && key.GetPrivateExponent().Equals(privateExponent) && key.ResolveCompound().Equals(exponent) && key.GetPrimeP().Equals(primeP) && key.GetPrimeQ().Equals(primeQ) && key.GetPrimeExponentP().Equals(primeExponentP) && key.GetPrimeExponentQ().Equals(primeExponentQ) && key.GetCrtCoefficient().Equals(crtCoefficient);
}
}
}
}
