/*
 * Copies a DSAParameters value into the BigNumber fields of KeyComponentsBase and then runs
 * LoadComponents with the key name. A field is set only when its array is non-null and non-empty.
 * An absent array leaves that field null, and LoadComponents then rejects it or fills it in.
 */
namespace DataAccess
{

	using System;
	using System.Security.Cryptography;

	internal sealed class DsaParametersLoader : KeyComponentsBase
	{

		static DsaParametersLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public DsaParametersLoader(DSAParameters parameters, string keyName)
		{
			try
			{
				if ((parameters.P != null) && (parameters.P.Length > 0))
				{
					this.P = new BigNumber(1, parameters.P);
				}
				if ((parameters.Q != null) && (parameters.Q.Length > 0))
				{
					// The fields do not line up by name: Q goes to InverseQ, G to D, Y to Exponent
					// and X to Q.
					this.InverseQ = new BigNumber(1, parameters.Q);
				}
				if ((parameters.G != null) && (parameters.G.Length > 0))
				{
					this.D = new BigNumber(1, parameters.G);
				}
				if ((parameters.Y != null) && (parameters.Y.Length > 0))
				{
					this.Exponent = new BigNumber(1, parameters.Y);
				}
				if ((parameters.X != null) && (parameters.X.Length > 0))
				{
					this.Q = new BigNumber(1, parameters.X);
				}
			}
			catch (Exception)
			{
				// Any failure while the numbers are built is reported as AppException 280.
				object message = MelmeTro.Formatters.toitalic.Ⴃ(991517206, '\u008C', 3);
				throw new AppException(280, (string)message);
			}
			this.LoadComponents(keyName);
		}

		internal sealed class ConnectionSlot
		{
			internal int Count;

			internal byte Flags;

			internal HashedStreamWriter Header;

			internal ByteBuffer6 Payload;
		}
	}
}
