/*
 * Wraps an asymmetric algorithm in a holder and exposes DSA key, parameter and signing operations.
 * Each of those methods checks whether the held algorithm is a DSACryptoServiceProvider and, if
 * so, routes through static helpers. Otherwise it casts the algorithm to DsaKeyOperations and
 * calls it directly. The keySize field is set by the constructor and SetKeySize, and only
 * GenerateKey reads it.
 */
using System.Security.Cryptography;

namespace DataAccess;

internal sealed class DsaKeyAdapter
{
	/// <summary>
	/// GetKeySize does not return this field; it asks the held algorithm instead.
	/// </summary>
	private int keySize;

	private nsoftware.IPWorks.DefaultEWebFormEvents.AlgorithmHolder holder;

	static DsaKeyAdapter()
	{
		// Runs once, before the type is first used.
		QueryNormalizer2.RegisterResourceResolver();
	}

	internal DsaKeyAdapter(AsymmetricAlgorithm algorithm, int keySize)
	{
		holder = new nsoftware.IPWorks.DefaultEWebFormEvents.AlgorithmHolder();
		holder.Algorithm = algorithm;
		this.keySize = keySize;
	}

	public int GetKeySize()
	{
		try
		{
			// A CryptographicException is rethrown as AppException; other exceptions pass through
			// unchanged.
			return CryptoHelpers.GetAsymmetricSize(holder.Algorithm);
		}
		catch (CryptographicException ex)
		{
			throw new AppException(ex);
		}
	}

	public void SetKeySize(int size)
	{
		try
		{
			CryptoHelpers.ApplyAsymmetricSize(holder.Algorithm, size);
			// Stored only after the size is applied without error, so GenerateKey never uses a
			// rejected size.
			keySize = size;
		}
		catch (CryptographicException ex)
		{
			throw new AppException(ex);
		}
	}

	public void GenerateKey()
	{
		if (holder.Algorithm is DSACryptoServiceProvider)
		{
			// Replaces the provider with a new instance of the stored size instead of resetting it
			// in place.
			holder.Algorithm = new DSACryptoServiceProvider(keySize);
		}
		else
		{
			((DsaKeyOperations)holder.Algorithm).ResetKey();
		}
	}

	public void ImportParameters(DSAParameters parameters)
	{
		if (holder.Algorithm is DSACryptoServiceProvider)
		{
			TextAccessor.ImportParameters<DSA>((DSACryptoServiceProvider)holder.Algorithm, parameters, 965, '\u038d');
		}
		else
		{
			((DsaKeyOperations)holder.Algorithm).ImportParameters(parameters);
		}
	}

	public DSAParameters ExportParameters(bool includePrivateParameters)
	{
		// Always passes true as the second argument.
		DSAParameters result = ExportParametersInternal(includePrivateParameters, true);
		return result;
	}

	public DSAParameters ExportParametersInternal(bool includePrivateParameters, bool flag)
	{
		if (holder.Algorithm is DSACryptoServiceProvider)
		{
			return AlgorithmRegistry.ExportDsaParameters<DSA>((DSACryptoServiceProvider)holder.Algorithm, includePrivateParameters, 736, 674);
		}
		return ((DsaKeyOperations)holder.Algorithm).GetParameters(includePrivateParameters, flag);
	}

	public byte[] CreateSignature(byte[] data, string hashAlgorithm, int option)
	{
		if (holder.Algorithm is DSACryptoServiceProvider)
		{
			return (byte[])(object)BlockEncoder3.SignHash<string, DSACryptoServiceProvider>((DSACryptoServiceProvider)holder.Algorithm, data, hashAlgorithm, 489, 466);
		}
		((DsaKeyOperations)holder.Algorithm).SetSignatureFormat(option);
		return (byte[])(object)((DsaKeyOperations)holder.Algorithm).SignHash(data, hashAlgorithm);
	}

	public bool VerifySignature(byte[] data, string hashAlgorithm, byte[] signature)
	{
		if (holder.Algorithm is DSACryptoServiceProvider)
		{
			return SmimeWrapper.VerifyHash<string, DSACryptoServiceProvider>((DSACryptoServiceProvider)holder.Algorithm, data, hashAlgorithm, signature, 802, 789);
		}
		return ((DsaKeyOperations)holder.Algorithm).VerifyHash(data, hashAlgorithm, signature);
	}
}
