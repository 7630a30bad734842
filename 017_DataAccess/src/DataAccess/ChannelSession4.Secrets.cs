/*
 * Signs a verification message, computes finished data and derives a 48-byte session key, choosing
 * each path from version checks on a key store. CreateKeyStore fills a store with keys copied from
 * session or context.Mode, plus a random value that starts with a timestamp. ComputeSessionKey
 * stores its result in context.Transform.SessionKey, which the version-768 branch of
 * SendVerifyMessage then reads. ComputeSsl3Hash pairs two hash algorithms, each run inner then
 * outer through HashInner and HashOuter.
 */
using System.Security.Cryptography;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class ChannelSession4 : ChannelBase2
	{
		private void SendVerifyMessage()
		{
			// Without options, no verify message is built or sent.
			if (context.Options == null)
				return;

			BinaryBuffer buffer = CreateTokenBuffer(15);
			byte[] payload = GetPayloadBytes();
			LogHexDump(StringResolver.DecodeString(6L, null, 994091939, 4), payload);

			byte[] hash;
			// Version 768 uses the two-hash construct keyed by the session key with no sender
			// label. Other known versions use ComputeMac. Key type 1 uses ComputeHash, and any
			// remaining case uses a digest from an algorithm created by name.
			if (context.Transform.IsVersion768())
				hash = ComputeSsl3Hash(null, context.Transform.SessionKey, payload);
			else if (context.Transform.IsKnownVersion())
				hash = context.Transform.ComputeMac(payload, true);
			else if (context.Transform.PeerKey.GetKeyType() == 1)
				hash = context.Transform.ComputeHash(payload);
			else
				hash = md5hash.ComputeDigest<HashAlgorithm>(CryptoHelper.CreateHashAlgorithmByName(ReturnValueCommand.DecodeTableEntry(1079448480, 26, 3, 10L)), payload, 497, 417);

			LogHexDump(StringResolver.DecodeString(9L, null, 994092026, 4), hash);
			// The signature is taken over the hash, not over the raw payload.
			byte[] signature = context.Transform.SignData(hash);
			LogHexDump(ResponseParser.DecodeStringAlternate(0, 333551232, '\u0089'), signature);

			// Version 771 writes an identifier before the signature, built from hashCode and a
			// suffix that depends on key type. Other known versions write ReceiveSequence as 16
			// bits instead. All remaining versions write neither.
			if (context.Transform.IsVersion771())
			{
				bool isPrimaryKeyType = context.Transform.PeerKey.GetKeyType() == 1;
				string hashCode = TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.TriggerPrg), 8, 1094184778);
				// KeyKind 1 or 2 replaces the default hashCode only when the key type is 1. Any
				// other kind keeps the default.
				if (isPrimaryKeyType)
				{
					if (context.Transform.KeyKind == 1)
						hashCode = ConnectionOption.DecodeString(4, 1116046144, 5);
					else if (context.Transform.KeyKind == 2)
						hashCode = TDS_Token.DecodeCachedString(typeof(DaemonManager.ServiceRunner), 5, 1094128603);
				}
				buffer.WriteAll(ParseTokenBytes(QueryPreparationStatement.ConcatenateValues<string, string>(hashCode, isPrimaryKeyType ? StringResolver.DecodeString(2L, null, 994091947, 3) : StringResolver.DecodeString(13L, null, 994091958, 7), 394, 412)));
			}
			else if (context.Transform.IsKnownVersion())
			{
				buffer.WriteInt16(context.Transform.ReceiveSequence);
			}

			// The 16-bit length prefix lets a reader tell where the signature ends.
			buffer.WriteInt16(signature.Length);
			buffer.WriteAll(signature);
			FlushBuffer(buffer);
		}

		/// <summary>
		/// The label tells the sides apart, and local selects which cipher state keys the result.
		/// </summary>
		private byte[] ComputeFinishedData(CryptoKeyStore keyStore, byte[] label, bool local)
		{
			byte[] sessionKey = keyStore.SessionKey;
			byte[] payload = GetPayloadBytes();
			LogHexDump(ResponseParser.DecodeStringFromTable(3, 851931165, '\u0013'), sessionKey);
			LogHexDump(DaemonDataSourceFactory.ResolveName('â', 3, 1485176023, typeof(ExecuteProcedureCommand)), payload);

			// Version 768 passes label as the sender argument of the two-hash construct.
			if (keyStore.IsVersion768())
				return ComputeSsl3Hash(label, sessionKey, payload);

			if (keyStore.IsKnownVersion())
			{
				byte[] hash = keyStore.ComputeHash(payload);
				LogHexDump(ResponseParser.DecodeStringAlternate(7, 333551277, '$'), hash);
				// The payload hash is keyed with the cipher state chosen by local.
				CacheEntry entry = (CacheEntry)keyStore.SelectCipherState(local);
				LogHexDump(toitalic.DecodeString(991522304, 'S', 7), entry.GetHashKey());
				return entry.ComputeHash(hash);
			}

			byte[] handshakeHash = keyStore.ComputeHash(payload);
			// The read cipher entry is preferred. The write cipher entry is used only when the
			// read entry is null, and its size sets the output length.
			CacheEntry cipherEntry = (CacheEntry)keyStore.ReadCipher.Entry;
			if (cipherEntry == null)
				cipherEntry = (CacheEntry)keyStore.WriteCipher.Entry;
			return keyStore.DecryptRsaPayload(sessionKey, label, handshakeHash, cipherEntry.GetSize());
		}

		/// <summary>
		/// sender may be null, as in SendVerifyMessage. The buffer holds messages, then sender,
		/// then secret. The result length is the sum of both digest lengths.
		/// </summary>
		private byte[] ComputeSsl3Hash(byte[] sender, byte[] secret, byte[] messages)
		{
			HashAlgorithm firstHash = ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079458861, 28, 0, 3L), 315, 'ŧ') as HashAlgorithm;
			HashAlgorithm secondHash = ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079448481, 10, 2, 7L), 307, 'ů') as HashAlgorithm;

			BinaryBuffer buffer = new BinaryBuffer();
			buffer.WriteAll(messages);
			if (sender != null)
				buffer.WriteAll(sender);
			buffer.WriteAll(secret);

			// Each half is the outer hash of secret, pad and the inner digest. buffer.ToArray runs
			// once per half, so each half gets its own array.
			byte[] first = HashOuter(firstHash, secret, CacheEntry.Opad48, HashInner(firstHash, buffer.ToArray(), CacheEntry.DefaultKey));
			byte[] second = HashOuter(secondHash, secret, CacheEntry.CipherBytes, HashInner(secondHash, buffer.ToArray(), CacheEntry.DefaultIv));
			return ResourceTables.ConcatBytes(first, second);
		}

		private void ComputeSessionKey(byte[] secret)
		{
			LogHexDump(MIMEPart.DecodeString(null, 8, 'A', 278936746), secret);
			// Versions 769 and later seed with a label; earlier ones do not. Both return 48 bytes.
			context.Transform.SessionKey = context.Transform.IsAtLeastVersion769() ? ComputeSessionKeyWithLabel(secret) : ComputeSessionKeyLegacy(secret);
			LogHexDump(toitalic.DecodeString(991522347, 'F', 7), context.Transform.SessionKey);
			WriteLine(MIMEPart.DecodeString(null, 0, 'É', 278936758));
		}

		private byte[] ComputeSessionKeyWithLabel(byte[] secret)
		{
			byte[] label = ResourceTables.PrimaryTable;
			byte[] nonce = context.Transform.Nonce;
			LogHexDump(ResponseParser.DecodeStringFromTable(2, 851931181, 'h'), nonce);
			byte[] macKey = context.Transform.MacKey;
			LogHexDump(ECertMgr.DecodeString(12, 0, 675224311), macKey);
			// The seed order is label, nonce, macKey, so swapping nonce and macKey would change
			// the key.
			byte[] seed = ResourceTables.ConcatBytes(label, nonce, macKey);
			return context.Transform.DecryptKeyBlock(secret, seed, 48);
		}

		private byte[] ComputeSessionKeyLegacy(byte[] secret)
		{
			byte[] nonce = context.Transform.Nonce;
			LogHexDump(ResponseParser.DecodeStringFromTable(0, 851931183, 'Î'), nonce);
			byte[] macKey = context.Transform.MacKey;
			LogHexDump(ECertMgr.DecodeString(15, 8, 675224319), macKey);
			// Matches ComputeSessionKeyWithLabel except that the seed has no label in front.
			byte[] seed = ResourceTables.ConcatBytes(nonce, macKey);
			return context.Transform.DecryptKeyBlock(secret, seed, 48);
		}

		private byte[] HashInner(HashAlgorithm hash, byte[] data, byte[] pad)
		{
			// The same instance serves the inner and outer passes, so it is reset before use.
			toupper.InitializeHash<HashAlgorithm>(hash, 197, 'Á');
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, data, 0, data.Length, data, 0, 'Η', 937);
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, pad, 0, pad.Length, 998, 1017);
			return CryptoHelper.ComputeHash(hash);
		}

		private byte[] HashOuter(HashAlgorithm hash, byte[] secret, byte[] pad, byte[] inner)
		{
			toupper.InitializeHash<HashAlgorithm>(hash, 760, '˼');
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, secret, 0, secret.Length, secret, 0, 'č', 307);
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, pad, 0, pad.Length, pad, 0, '\u009C', 162);
			// The inner digest is the final block that closes the outer input.
			hash.TransformFinalBlock(inner, 0, inner.Length);
			return CryptoHelper.ComputeHash(hash);
		}

		private CryptoKeyStore CreateKeyStore()
		{
			CryptoKeyStore keyStore = new CryptoKeyStore();
			keyStore.IsEnabled = context.IsOpen;
			// The version starts at 769 whatever the session holds.
			keyStore.Version = 769;
			keyStore.PeerKey = context.Options;

			if (session != null)
			{
				keyStore.KeyData = session.KeyData;
				keyStore.LocalKey = session.LocalKey;
				keyStore.SessionKey = session.SessionKey;
			}

			// Key data and session key from the mode replace any values copied from session, but only
			// when every one of these conditions holds.
			if (context.Mode != null && context.Mode.IsAvailable() && context.IsReady && context.Mode.Matches(Host))
			{
				keyStore.KeyData = context.Mode.GetKeyData();
				keyStore.SessionKey = context.Mode.GetSessionKey();
			}

			BinaryBuffer random = new BinaryBuffer();
			// Whole seconds from milliseconds: 1,500 ms becomes 1.
			random.WriteInt32Long(TimeHelper.GetUnixTimeMilliseconds() / 1000L);
			random.SkipBytes(28);
			// The same random value fills Nonce when the context is open and MacKey otherwise,
			// leaving the other field unchanged.
			if (context.IsOpen)
				keyStore.Nonce = random.ToArray();
			else
				keyStore.MacKey = random.ToArray();
			return keyStore;
		}
	}
}
