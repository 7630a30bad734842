/*
 * Uses Sha512Hasher with a 256-bit output. Initialize runs the base reset and then replaces all
 * eight HashState words with fixed constants, and Duplicate copies state into a fresh instance.
 */
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	internal sealed class Sha512Trunc256Algorithm : Sha512Hasher
	{
		static Sha512Trunc256Algorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Sha512Trunc256Algorithm()
		{
			HashSizeValue = 256;

			try
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(this, 958, '\u03BA');
			}
			catch { }
		}

		public override object Duplicate()
		{
			Sha512Trunc256Algorithm copy = new Sha512Trunc256Algorithm();
			CopyStateTo(copy);
			return copy;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Because base.Initialize runs first, these words are the starting state after every
			// Initialize call.
			HashState[0] = 2463787394917988140UL;
			HashState[1] = 11481187982095705282UL;
			HashState[2] = 2563595384472711505UL;
			HashState[3] = 10824532655140301501UL;
			HashState[4] = 10819967247969091555UL;
			HashState[5] = 13717434660681038226UL;
			HashState[6] = 3098927326965381290UL;
			HashState[7] = 1060366662362279074UL;
		}

		internal sealed class TableHolder
		{
			internal ProtocolSession2 Session;
		}
	}
}
