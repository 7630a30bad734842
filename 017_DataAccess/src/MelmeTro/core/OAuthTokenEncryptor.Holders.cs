using DataAccess;

namespace MelmeTro.core
{
	/// <summary>
	/// The outer type of a holder; the token encryptor itself is left out (README).
	/// </summary>
	internal partial class OAuthTokenEncryptor
	{
		/// <summary>
		/// The cipher state ChannelSession4 keeps.
		/// </summary>
		internal sealed class CipherContext
		{
			internal bool IsOpen;

			internal byte[] Buffer;

			internal CryptoKeyStore Transform;

			internal bool HasPadding;

			internal Certificate Options;

			internal CacheEntry2 Mode;

			internal bool IsReady;

			internal bool IsClosed;

			internal EntryCache2 Header;

			internal byte[] Salt;

			internal byte[] Iv;

			internal BinaryBuffer State;

			internal int Offset;

			internal string Label;

			internal bool HasValue;

			internal int Length;

			internal MelmeTro.core.j2cs.JavaVector FirstList;

			internal MelmeTro.core.j2cs.JavaVector SecondList;

			internal MelmeTro.core.j2cs.JavaVector ThirdList;

			internal MelmeTro.core.j2cs.JavaVector FourthList;

			internal long Position;

			internal IMessageSender Kind;
		}
	}
}
