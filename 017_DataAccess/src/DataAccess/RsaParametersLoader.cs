/*
 * Copies an RSAParameters value into the BigNumber fields of ConnectionSession2 and calls Connect
 * with the key name. A null or empty array leaves its field unset.
 */
namespace DataAccess
{
	using System;
	using System.Security.Cryptography;

	internal sealed class RsaParametersLoader : ConnectionSession2
	{

		static RsaParametersLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public RsaParametersLoader(RSAParameters parameters, string keyName)
		{
			try
			{
				if ((parameters.Exponent != null) && (parameters.Exponent.Length > 0))
				{
					// The names differ between the two sides: Exponent goes to Salt, Modulus to
					// Key, D to Nonce, P to Tag, Q to Token and InverseQ to Checksum.
					this.Salt = new BigNumber(1, parameters.Exponent);
				}
				if ((parameters.Modulus != null) && (parameters.Modulus.Length > 0))
				{
					this.Key = new BigNumber(1, parameters.Modulus);
				}
				if ((parameters.D != null) && (parameters.D.Length > 0))
				{
					this.Nonce = new BigNumber(1, parameters.D);
				}
				if ((parameters.P != null) && (parameters.P.Length > 0))
				{
					this.Tag = new BigNumber(1, parameters.P);
				}
				if ((parameters.Q != null) && (parameters.Q.Length > 0))
				{
					this.Token = new BigNumber(1, parameters.Q);
				}
				if ((parameters.InverseQ != null) && (parameters.InverseQ.Length > 0))
				{
					this.Checksum = new BigNumber(1, parameters.InverseQ);
				}
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517213, '\u0006', 8));
			}
			this.Connect(keyName);
		}
	}
}
