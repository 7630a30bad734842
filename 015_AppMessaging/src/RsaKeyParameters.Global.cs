using App.Messaging;

/// <summary>
/// The values of an RSA private key with its CRT values, in the order of PKCS#1's RSAPrivateKey:
/// n, e, d, p, q, d mod (p-1), d mod (q-1), q^-1 mod p.
/// </summary>
internal sealed class RsaKeyParameters : RsaPrivateKeySpec
{
	public readonly BigNumber2 PublicExponent;
	public readonly BigNumber2 Prime1;
	public readonly BigNumber2 Prime2;
	public readonly BigNumber2 Exponent1;
	public readonly BigNumber2 Exponent2;
	public readonly BigNumber2 Coefficient;

	public RsaKeyParameters(BigNumber2 modulus, BigNumber2 publicExponent, BigNumber2 privateExponent, BigNumber2 prime1, BigNumber2 prime2, BigNumber2 exponent1, BigNumber2 exponent2, BigNumber2 coefficient) : base(modulus, privateExponent)
	{
		PublicExponent = publicExponent;
		Prime1 = prime1;
		Prime2 = prime2;
		Exponent1 = exponent1;
		Exponent2 = exponent2;
		Coefficient = coefficient;
	}
}
