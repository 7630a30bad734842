/*
 * Picks a cached crypto context for a connection and builds the keyed-hash and symmetric
 * algorithms and HMAC-based key derivation those contexts use. Create filters contexts looked up
 * by id against the connection's key type and the offered codes. It returns the first survivor in
 * id order whose revision fits the limit. CreateHashAlgorithm maps a numeric hash type to an
 * algorithm and backs ComputeHmac, DeriveKeyBytes and Duplicate's copies. ComputeDerivedKey packs
 * its inputs with BuildHashInput, then expands them through DeriveKeyBytes.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class CryptoContext2
	{
		public static CryptoContext2 Create(int[] ids, ConnectionDescriptor connection, ItemList codes, string filter, bool checkMode, bool skipFinalized, bool matchRevision, int maxRevision)
		{
			// When the filter contains this decoded marker, matchAll is true and the per-context
			// prefix check below is skipped.
			bool matchAll = IndexEncoder.IndexOfSequence<string, string>(filter, ResponseParser.DecodeStringFromTable(7, 851956687, '\u0090'), 278, 265) >= 0;
			ItemList candidates = new ItemList();
			// keyCode stays -1 unless the connection's key type is 3, since only then is there
			// certificate data to read it from.
			int keyCode = -1;
			if (connection != null && connection.GetKeyType() == 3)
			{
				keyCode = BlobSessionStore.GetFieldSize(((CipherTransform2)KeyExporter.BuildCertificateData(connection)).Position);
			}
			bool hasSpecialCode = false;
			bool hasKeyCode = false;
			// One pass records whether any offered code is special and whether any equals keyCode;
			// only the key type 3 branch reads these flags.
			if (codes != null)
			{
				for (int n = 0; n < codes.CountItems(); n++)
				{
					int code = (int)codes.GetValueAt(n);
					if (HandshakeSession.IsSpecialCode(code))
					{
						hasSpecialCode = true;
					}
					else if (code == keyCode)
					{
						hasKeyCode = true;
					}
				}
			}
			// Each branch ends with continue, so a context is added at most once, by the first
			// branch it meets; candidates keep the order of ids.
			for (int p = 0; p < ids.Length; p++)
			{
				CryptoContext2 context = (CryptoContext2)NetworkUtilities.GetDictionaryValue(cachedValues, ids[p]);
				if (context == null)
				{
					continue;
				}
				if (skipFinalized && context.IsFinalized())
				{
					continue;
				}
				if (!matchAll && !context.MatchesPrefix(filter))
				{
					continue;
				}
				// A context whose mode is allowed is accepted without a connection unless
				// checkMode is set; every later branch needs a connection.
				if (context.IsModeAllowed() && !checkMode)
				{
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(candidates, context, 588, 637);
					continue;
				}
				if (connection == null)
				{
					continue;
				}
				if (matchRevision && context.revision == 772)
				{
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(candidates, context, 814, 799);
					continue;
				}
				if (connection.GetKeyType() == 1 && context.IsKeyTypeAllowed())
				{
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(candidates, context, 928, 913);
					continue;
				}
				if (connection.GetKeyType() == 2 && context.IsInitialized())
				{
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(candidates, context, 499, 450);
					continue;
				}
				if (connection.GetKeyType() == 3 && context.IsComplete() && hasSpecialCode)
				{
					// On key type 3, a sealed context is only accepted when the client offered the
					// key code.
					if (!context.IsSealed() || hasKeyCode)
					{
						MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(candidates, context, 147, 162);
					}
				}
			}
			// The revision limit is applied only after all filtering, so a candidate that exceeds
			// it never blocks a later one that fits.
			if (candidates.CountItems() <= 0)
			{
				return null;
			}
			for (int p = 0; p < candidates.CountItems(); p++)
			{
				CryptoContext2 candidate = (CryptoContext2)candidates.GetValueAt(p);
				if (candidate.revision <= maxRevision)
				{
					return candidate;
				}
			}
			return null;
		}

		public override string ToString()
		{
			return EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(settings.Label, MelmeTro.core.MIMEPart.DecodeString(null, 5, 'g', 278943617), StringDecoder.Int64ToHexFlag(settings.First, 2, false), MelmeTro.core.ConnectionOption.DecodeString(3, 1116023037, 7), '\u0014', '\u0008') as string;
		}

		public CryptoContext2 Duplicate(bool initialize)
		{
			// The hash size is passed in bits, so a 32-byte hash is passed as 256.
			CryptoContext2 copy = new CryptoContext2(settings.Label, settings.First, blockIndex, settings.Second, algorithmName, hashSizeBytes * 8, settings.Third, this.KeyedLookup, false);
			copy.Initialize(initialize);
			return copy;
		}

		public KeyedHashAlgorithm GetHashAlgorithm()
		{
			return CreateHashAlgorithm(settings.Second);
		}

		private static KeyedHashAlgorithm CreateHashAlgorithm(int hashType)
		{
			// Hash types 1 to 4 replace this default name; any other type keeps it, and an empty
			// name yields null.
			object hashName = ResponseParser.DecodeStringAlternate(0, 333513042, ':');
			switch (hashType)
			{
			case 1:
				hashName = StringResolver.DecodeString(6L, null, 994084047, 4);
				break;
			case 2:
				hashName = ResponseParser.DecodeStringAlternate(4, 333546601, 'u');
				break;
			case 3:
				hashName = MelmeTro.core.MIMEPart.DecodeString(null, 3, 'è', 278950121);
				break;
			case 4:
				hashName = TDS.Core.TDS_Token.DecodeCachedString(typeof(FileWriter), 4, 1094143403);
				break;
			}
			if (StringDecoder.IsNullOrEmpty(hashName as string))
			{
				return null;
			}
			HashAlgorithm algorithm;
			// If the first factory call throws, the plain factory is tried; an exception from that
			// second call propagates.
			try
			{
				algorithm = CryptoHelpers.CreateKeyedHashFor(hashName as string, true);
			}
			catch (Exception)
			{
				algorithm = CryptoHelpers.CreateKeyedHash(hashName as string);
			}
			return (KeyedHashAlgorithm)algorithm;
		}

		private static SymmetricAlgorithm CreateSymmetricAlgorithm(string name, bool preferFull)
		{
			SymmetricAlgorithm symmetricAlgorithm = null;
			// Failures of the preferred factory are swallowed, so the plain factory is the
			// fallback whenever it throws or returns null.
			if (preferFull)
			{
				try
				{
					symmetricAlgorithm = CryptoHelpers.CreateSymmetricFor(name, true);
				}
				catch (Exception)
				{
				}
			}
			if (symmetricAlgorithm == null)
			{
				symmetricAlgorithm = CryptoHelpers.CreateSymmetric(name);
			}
			return symmetricAlgorithm;
		}

		private static CryptoContext2 LookupByName(string name)
		{
			// Linear scan; on duplicate labels the earliest entry in contextList wins.
			for (int i = 0; i < contextList.CountItems(); i++)
			{
				CryptoContext2 context = (CryptoContext2)contextList.GetValueAt(i);
				if (SmpSessionTable.KeysEqual<string, string>(name, context.settings.Label, 'ώ', 'Π'))
				{
					return context;
				}
			}
			return null;
		}

		public static byte[] ComputeHmac(int hashType, byte[] key, byte[] data)
		{
			KeyedHashAlgorithm hmac = CreateHashAlgorithm(hashType);
			CryptoHelpers.ApplyHmacKey(hmac, key);
			return MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hmac, data, 606, 526) as byte[];
		}

		public static byte[] DeriveKeyBytes(int hashType, byte[] key, byte[] seed, int length)
		{
			try
			{
				KeyedHashAlgorithm hmac = CreateHashAlgorithm(hashType);
				// limit is the larger of length and the hash size in bytes, and it caps the block
				// count; a length of zero or less becomes that hash size.
				int limit = length;
				if (CryptoHelpers.GetHashSize(hmac) / 8 > limit)
				{
					limit = CryptoHelpers.GetHashSize(hmac) / 8;
				}
				if (length <= 0)
				{
					length = limit;
				}
				ByteBuffer7 output = new ByteBuffer7();
				byte[] previous = new byte[0];
				// Block i hashes the previous digest, the seed and i as one byte, under a fresh
				// keyed instance. With a 32-byte hash and length 40, block 1 gives 32 bytes and
				// block 2 gives 64, so the loop stops and the first 40 bytes are returned.
				for (int i = 1; i <= limit; i++)
				{
					hmac = CreateHashAlgorithm(hashType);
					CryptoHelpers.ApplyHmacKey(hmac, key);
					ByteBuffer7 block = new ByteBuffer7(previous);
					block.WriteBuffer(seed);
					block.WriteByte((byte)(i & 0xFF));
					byte[] digest = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hmac, block.ToArray(), 298, 378) as byte[];
					output.WriteBuffer(digest);
					if (output.GetPosition() >= length)
					{
						break;
					}
					previous = digest;
				}
				return output.Slice(0, length) as byte[];
			}
			catch (Exception innerException)
			{
				throw new AppException(innerException);
			}
		}

		public static byte[] BuildHashInput(byte[] data, int length, byte[] label, byte[] context)
		{
			// Layout: length as Int16, one Int8 holding the combined length of context and data,
			// context then data, label length as Int8, then label.
			ByteBuffer3 buffer = new ByteBuffer3();
			buffer.WriteInt16(length);
			buffer.WriteInt8(context.Length + data.Length);
			buffer.WriteBytes(context);
			buffer.WriteBytes(data);
			buffer.WriteInt8(label.Length);
			buffer.WriteBytes(label);
			return (byte[])buffer.ToArray();
		}

		public static byte[] ComputeDerivedKey(int hashType, byte[] key, byte[] data, byte[] label, int length, byte[] context)
		{
			// The same length sets both the packed length field and the output size, so the packed
			// value matches the bytes returned.
			return DeriveKeyBytes(hashType, key, BuildHashInput(data, length, label, context), length);
		}
	}
}
