/*
 * Sets up the shared sponge for a 256-bit digest with a 136-byte rate, and clones by building a
 * new instance and copying state into it.
 */
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha256Algorithm : SpongeHashAlgorithm
	{
		static Sha256Algorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha256Algorithm()
		{
			HashSizeValue = 256;
			RateBytes = 136;

			// Construction continues even if InitializeHash throws.
			try
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 206, '\u00CA');
			}
			catch { }
		}

		public override object CloneState()
		{
			Sha256Algorithm copy = new Sha256Algorithm();
			CopyStateTo(copy);
			return copy;
		}

		internal sealed class JoinHolder
		{
			internal EvdeFen.Sql.SqlJoin Join;
		}
	}
}
