/*
 * Base for key factories that turn an IKeySpec into a key object. CreateForAlgorithmProvider maps
 * the exact, case-sensitive names "RSA", "DSA" and "EC" to a subclass and hands it the provider
 * string as algorithmName. Any other name throws.
 */
using System;
namespace App.Messaging
{
internal abstract class CryptoProvider3 {
protected string algorithmName;

public abstract PublicKey CreatePublicKey(IKeySpec spec);
public abstract PrivateKey CreatePrivateKey(IKeySpec spec);


protected CryptoProvider3( string name ) {
algorithmName = name;
}
public static CryptoProvider3 CreateForAlgorithm(string algorithm) {
    return CreateForAlgorithmProvider( algorithm, null );
}
public static CryptoProvider3 CreateForAlgorithmProvider(string algorithm, string provider) {
    // A null algorithm fails here with a NullReferenceException before any name is compared.
    if ( algorithm.Equals( "RSA" ) ) {
        return new RsaKeyAlgorithm( provider );
    } else if ( algorithm.Equals( "DSA" ) ) {
        return new DsaKeyAlgorithm( provider );
    } else if ( algorithm.Equals( "EC" ) ) {
        return new EcKeyAlgorithm( provider );
    }
    throw new Exception("Unknown private key algorithm: " + algorithm);
}
}
}
