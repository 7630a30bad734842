/*
 * Parses, serializes, signs and verifies a signature record in format 3 or 4, kept as header
 * fields, two item lists, a two-byte digest prefix and one or two signature values. OnStart reads
 * the fields from the base buffer, and OnBufferReady writes them back in the same order. For
 * format 4, Offset8 marks where the hashed part ends, which is the header plus the first list. The
 * signing methods take their format from the key, build a digest with HashTrailer or
 * HashSignedData, and pass it to Sign; the Verify methods build the same digest and pass it to
 * VerifySignature. The typed accessors find items by type number with FindItem and create missing
 * ones with CreateItem.
 */
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The class hides many base members with new, so this.X and base.X often do different things.
	/// For example, this.BeginRead() returns the second item list, while base.BeginRead() is what
	/// every setter calls after a change.
	/// </summary>
	internal sealed class HandshakeSession2 : Envelope2
	{
		/// <summary>
		/// Single-byte type code that EnsureSignatureType checks against the allowed set for each
		/// kind of signed data. In format 3 it is also hashed in the trailer.
		/// </summary>
		private int signatureType;
		/// <summary>
		/// Single-byte code. Process() returns it, and it is passed to CreateHashAlgorithm and
		/// GetCodeName to choose the digest.
		/// </summary>
		private int hashAlgorithm;
		/// <summary>
		/// Items written after Offset8, so they fall outside the range that HashTrailer and
		/// HashSignedData hash. WriteChunk puts the key id item here.
		/// </summary>
		private ItemList unhashedItems;
		/// <summary>
		/// First two bytes of the signed digest. Sign stores them, and VerifySignature requires
		/// exactly two and compares them before running the full check.
		/// </summary>
		private ByteBuffer6 hashPrefix;
		/// <summary>
		/// Shared parse state. start holds the format (3 or 4), end a code that Sign compares with
		/// 17, offset the format 3 timestamp, scratch the hashed item list, tailToken the
		/// eight-byte key id, and nameToken and valueToken the one or two signature values.
		/// </summary>
		private MelmeTro.core.JarProfileManager.ProfileRecord.ParseState state;

		static HandshakeSession2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// The defaults are format 4, type 0, end code 1 and hash code 2, with the timestamp taken
		/// at construction. Offset8 stays 0 until a buffer is written or read.
		/// </summary>
		public HandshakeSession2()
		{
			state = new MelmeTro.core.JarProfileManager.ProfileRecord.ParseState();
			state.scratch = new ItemList();
			unhashedItems = new ItemList();
			hashPrefix = new ByteBuffer6();
			state.nameToken = new ByteBuffer6();
			state.valueToken = new ByteBuffer6();
			state.tailToken = new ByteBuffer6();
			base.SetMode(2);
			state.start = 4;
			signatureType = 0;
			state.end = 1;
			hashAlgorithm = 2;
			Offset8 = 0;
			state.offset = CryptoHelpers2.GetCurrentTimestamp();
		}

		public new int GetCrLf()
		{
			// Each getter here follows the same pattern: it calls base.Process() first and then
			// returns the stored field.
			base.Process();
			return state.start;
		}

		public new void SetMode(int a)
		{
			// A setter that receives the current value does nothing, so base.BeginRead() runs only
			// on a real change. An unsupported format throws before any state changes.
			if (state.start != a)
			{
				this.ValidateVersion(a);
				state.start = a;
				// ValidateVersion has already limited a to 3 or 4, so only format 3 clears the
				// config flag.
				if (state.start <= 3)
				{
					base.SetConfigFlag(false);
				}
				base.BeginRead();
			}
		}

		public new int GetOsMajorVersion()
		{
			base.Process();
			return signatureType;
		}

		public void SetStage(int a)
		{
			if (signatureType != a)
			{
				signatureType = a;
				base.BeginRead();
			}
		}

		public new int GetHeaderSeparator()
		{
			base.Process();
			return state.end;
		}

		public void SetLevel(int a)
		{
			if (state.end != a)
			{
				state.end = a;
				base.BeginRead();
			}
		}

		/// <summary>
		/// This new Process() returns the hash code and is not the same as base.Process().
		/// HashSignedData, VerifySignature, Sign and ToString all call this version to pick the
		/// digest.
		/// </summary>
		public new int Process()
		{
			base.Process();
			return hashAlgorithm;
		}

		public void SetMode3(int a)
		{
			if (hashAlgorithm != a)
			{
				hashAlgorithm = a;
				base.BeginRead();
			}
		}

		/// <summary>
		/// The hashed item list. FindItem searches it first, and the Write* helpers add newly
		/// created items to it.
		/// </summary>
		public new ItemList GetMode()
		{
			base.Process();
			return state.scratch as ItemList;
		}

		public new ItemList BeginRead()
		{
			base.Process();
			return unhashedItems;
		}

		public new byte[] GetQuoteString()
		{
			base.Process();
			return hashPrefix.GetBytes() as byte[];
		}

		public new int IsMarked()
		{
			base.Process();
			return hashPrefix.GetLength();
		}

		/// <summary>
		/// This stores the prefix but does not check b. Sign always passes 2, which is the only
		/// length VerifySignature accepts.
		/// </summary>
		public void WriteBuffer(byte[] a, int b)
		{
			hashPrefix.SetBytes(a, b);
			base.BeginRead();
		}

		public new byte[] Reset()
		{
			base.Process();
			return state.nameToken.GetBytes() as byte[];
		}

		public new int BeginWrite()
		{
			base.Process();
			return state.nameToken.GetLength();
		}

		public byte[] GetSecondaryBytes()
		{
			base.Process();
			return (byte[])state.valueToken.GetBytes();
		}

		public int GetSecondaryLength()
		{
			base.Process();
			return state.valueToken.GetLength();
		}

		public int GetCounter()
		{
			base.Process();
			// The value returned here is discarded. Offset8 changes only in the constructor,
			// OnBufferReady and OnStart.
			base.GetHeaderSeparator();
			return Offset8;
		}

		/// <summary>
		/// Always adds a timestamp item of type 2 to the hashed list. Only when a is between 16 and
		/// 19 (the same values the mode 13 branch of HashSignedData accepts) does it also add items
		/// 11, 21, 22, 30 and 23. So a = 18 adds six items, and a = 24 adds only the timestamp.
		/// </summary>
		public void BuildMessages(int a)
		{
			EmptyTextFormatterA created = (EmptyTextFormatterA)CreateItem(2, false);
			created.WriteInt64(CryptoHelpers2.GetCurrentTimestamp());
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(state.scratch, created, 499, 450);
			if (a > 19 || a < 16)
			{
				return;
			}

			StatefulTextFormatter symmetric = (StatefulTextFormatter)CreateItem(11, false);
			symmetric.WriteBlock(CryptoHelpers2.ReadByteBuffer(), CryptoHelpers2.ReadBufferLength());
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(state.scratch, symmetric, 135, 182);

			ComparableTextFormatter hashes = (ComparableTextFormatter)CreateItem(21, false);
			hashes.WriteBlock(CryptoHelpers2.ReadHashBuffer(), CryptoHelpers2.ReadHashBufferLength());
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(state.scratch, hashes, 826, 779);

			ArrayTextFormatter digests = (ArrayTextFormatter)CreateItem(22, false);
			digests.WriteBlock(CryptoHelpers2.ReadDigestBuffer(), CryptoHelpers2.ReadDigestBufferLength());
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(state.scratch, digests, 565, 516);

			EmptyTextFormatterH features = (EmptyTextFormatterH)CreateItem(30, false);
			// The one-byte array is reused: it holds 1 for item 30, then is overwritten with 128
			// for item 23 after item 30 has taken its copy through WriteBlock.
			byte[] bytes = new byte[1];
			bytes[0] = 1;
			features.WriteBlock(bytes, 1);
			MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(state.scratch, features, 556, 541);

			StringIndexHelper preferences = (StringIndexHelper)CreateItem(23, false);
			bytes[0] = 128;
			preferences.WriteBlock(bytes, 1);
			// Unlike the other items, this one is added with a plain Add on the hashed list.
			state.scratch.Add(preferences);
		}

		public bool VerifyHash(KeyParameterCodec a, HashAlgorithm b)
		{
			ByteBuffer6 digest = new ByteBuffer6();
			// The caller has already fed the message into b. HashTrailer appends the trailer and
			// finishes the digest.
			this.HashTrailer(b, digest);
			return VerifySignature(a,
				(byte[])digest.GetBytes(),
				digest.GetLength());
		}

		public bool VerifyMessage(KeyParameterCodec a, Envelope2 b)
		{
			ByteBuffer6 digest = new ByteBuffer6();
			this.HashSignedData(a, b, digest);
			return VerifySignature(a,
				(byte[])digest.GetBytes(),
				digest.GetLength());
		}

		public bool VerifyMessagePair(KeyParameterCodec a, KeyParameterCodec b, Envelope2 c)
		{
			ByteBuffer6 digest = new ByteBuffer6();
			// The digest covers key b and object c, but the signature is checked against key a.
			this.HashSignedData(b, c, digest);
			return VerifySignature(a,
				(byte[])digest.GetBytes(),
				digest.GetLength());
		}

		public void ProcessWithHash(SecureChannel3 a, string b, HashAlgorithm d)
		{
			ByteBuffer6 digest = new ByteBuffer6();
			// The format is taken from the key's BeginRead value, so a key that reports anything
			// other than 3 or 4 makes SetMode throw before any hashing.
			this.SetMode(((KeyParameterCodec)a).BeginRead());
			this.HashTrailer(d, digest);
			this.Sign(a, b,
				(byte[])digest.GetBytes(),
				digest.GetLength());
		}

		public void ProcessMessage(SecureChannel3 a, string b, Envelope2 c)
		{
			ByteBuffer6 digest = new ByteBuffer6();
			this.SetMode(((KeyParameterCodec)a).BeginRead());
			this.HashSignedData((KeyParameterCodec)a, c, digest);
			this.Sign(a, b,
				(byte[])digest.GetBytes(),
				digest.GetLength());
		}

		public void ProcessPair(SecureChannel3 a, KeyParameterCodec b, string c, Envelope2 d)
		{
			ByteBuffer6 digest = new ByteBuffer6();
			this.SetMode(((KeyParameterCodec)a).BeginRead());
			this.HashSignedData(b, d, digest);
			this.Sign(a, c,
				(byte[])digest.GetBytes(),
				digest.GetLength());
		}

		public byte[] GetKeyBytes()
		{
			// Format 3 keeps the key id in tailToken. Format 4 reads it from item 16 in either
			// list, and returns empty bytes when there is none.
			if (this.GetCrLf() == 3)
			{
				return state.tailToken.GetBytes() as byte[];
			}
			DateParameterHelper item = (DateParameterHelper)this.FindItem(16);
			if (item == null)
			{
				return TextFormatSettings.EmptyBytes;
			}
			return item.IsMarked();
		}

		public void WriteChunk(byte[] a, int b)
		{
			// Item 16 is searched for in both lists, but a new one goes into the second list.
			// tailToken is updated as well, so both formats return the same id afterwards.
			DateParameterHelper item = (DateParameterHelper)this.FindItem(16);
			if (item != null)
			{
				item.WriteBytes(a, b);
			}
			else
			{
				item = (DateParameterHelper)CreateItem(16, false);
				item.WriteBytes(a, b);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(this.BeginRead(), item, 831, 782);
			}
			state.tailToken.SetBytes(a, b);
			base.BeginRead();
		}

		public long GetElapsedTicks()
		{
			// Format 3 uses the stored header timestamp. Format 4 uses item 2, and returns 0 when
			// it is missing.
			if (this.GetCrLf() == 3)
			{
				return state.offset;
			}
			EmptyTextFormatterA item = (EmptyTextFormatterA)this.FindItem(2);
			if (item == null)
			{
				return 0L;
			}
			return item.BeginRead();
		}

		public int GetIntValue()
		{
			if (this.GetCrLf() == 3)
			{
				return 0;
			}
			EmptyTextFormatterC item = (EmptyTextFormatterC)this.FindItem(9);
			if (item == null)
			{
				return 0;
			}
			return item.GetOsMajorVersion();
		}

		public void WriteIntegerRecord(int a)
		{
			// A positive a updates item 9 or creates it in the hashed list. A zero or negative a
			// removes an existing item, and does nothing if there is none. For example,
			// WriteIntegerRecord(0) on a record without item 9 leaves both lists unchanged.
			EmptyTextFormatterC item = (EmptyTextFormatterC)this.FindItem(9);
			if (item == null)
			{
				if (a > 0)
				{
					EmptyTextFormatterC created = (EmptyTextFormatterC)CreateItem(9, false);
					created.WriteInt32(a);
					MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), created, 459, 506);
				}
			}
			else if (a > 0)
			{
				item.WriteInt32(a);
			}
			else
			{
				ValueExtractor.RemoveItemAndCount<ArrayList, object>(GetMode(), item, '\u02DC', 744);
			}
			base.BeginRead();
		}

		public bool IsReady()
		{
			if (this.GetCrLf() != 3)
			{
				return this.FindItem(27) != null;
			}
			return false;
		}

		public int GetByteValue()
		{
			// The value 15 is returned both for format 3 and when item 27 is missing. Otherwise
			// the first byte of item 27 is read as an unsigned value.
			if (this.GetCrLf() == 3)
			{
				return 15;
			}
			EmptyTextFormatterG item = (EmptyTextFormatterG)this.FindItem(27);
			if (item == null)
			{
				return 15;
			}
			return item.Reset()[0] & 0xff;
		}

		public int GetSmallValue()
		{
			// Unlike its neighbours, this getter does not check the format. It returns 0 when item
			// 30 is missing.
			EmptyTextFormatterH item = (EmptyTextFormatterH)this.FindItem(30);
			if (item == null)
			{
				return 0;
			}
			return item.Reset()[0] & 0xff;
		}

		public new void EnsureAvailable(int a)
		{
			byte[] bytes = new byte[1];
			// Only the low byte is kept, so EnsureAvailable(0x1234) stores 0x34. This new method
			// hides base.EnsureAvailable, which ReadItems calls through base.
			bytes[0] = (byte)(a & 0xff);

			EmptyTextFormatterG item = (EmptyTextFormatterG)this.FindItem(27);
			if (item == null)
			{
				item = (EmptyTextFormatterG)CreateItem(27, false);
				item.WriteBlock(bytes, 1);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), item, 939, 922);
			}
			else
			{
				item.WriteBlock(bytes, 1);
			}
			base.BeginRead();
		}

		public byte[] GetBlobBytes()
		{
			if (this.GetCrLf() == 3)
			{
				return TextFormatSettings.EmptyBytes;
			}
			BufferedChannel3 item = (BufferedChannel3)this.FindItem(12);
			if (item == null)
			{
				return TextFormatSettings.EmptyBytes;
			}
			return item.GetHeaderSeparator();
		}

		public void WriteBlob(byte[] a, int b)
		{
			BufferedChannel3 item = (BufferedChannel3)this.FindItem(12);
			if (item != null)
			{
				item.WriteBytes(a, b);
			}
			else
			{
				item = (BufferedChannel3)CreateItem(12, false);
				item.WriteBytes(a, b);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), item, 186, 139);
			}
			base.BeginRead();
		}

		public void WriteBoolean(bool a)
		{
			// WriteBlob and WriteBoolean share item 12, so whichever runs first creates it and the
			// other updates the same object.
			BufferedChannel3 item = (BufferedChannel3)this.FindItem(12);
			if (item != null)
			{
				item.UpdateFlag(a);
			}
			else
			{
				item = (BufferedChannel3)CreateItem(12, false);
				item.UpdateFlag(a);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), item, 928, 913);
			}
			base.BeginRead();
		}

		public void WriteBooleanValue(bool a)
		{
			// With no item 7 present, only false creates one. Passing true leaves the lists
			// unchanged, but base.BeginRead() still runs.
			BatchTransferHelper item = (BatchTransferHelper)this.FindItem(7);
			if (item != null)
			{
				item.WriteBoolean(a);
			}
			else if (!a)
			{
				item = (BatchTransferHelper)CreateItem(7, false);
				item.WriteBoolean(a);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), item, 821, 772);
			}
			base.BeginRead();
		}

		public int GetCountValue()
		{
			if (this.GetCrLf() == 3)
			{
				return 0;
			}
			LabelledCounter item = (LabelledCounter)this.FindItem(29);
			if (item == null)
			{
				return 0;
			}
			return item.GetMode();
		}

		public void WriteCount(int a)
		{
			// The count and the string are two parts of the same item 29, so WriteCount and
			// WriteString never create two items.
			LabelledCounter item = (LabelledCounter)this.FindItem(29);
			if (item != null)
			{
				item.EnsureAvailable(a);
			}
			else
			{
				item = (LabelledCounter)CreateItem(29, false);
				item.EnsureAvailable(a);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), item, 385, 432);
			}
			base.BeginRead();
		}

		public string GetStringValue()
		{
			if (this.GetCrLf() == 3)
			{
				return ResponseParser.DecodeStringAlternate(2, 333513040, '\u0015');
			}
			LabelledCounter item = (LabelledCounter)this.FindItem(29);
			if (item != null)
			{
				return item.BeginRead();
			}
			return ResponseParser.DecodeStringAlternate(1, 333513043, 'K');
		}

		public void WriteString(string a)
		{
			LabelledCounter item = (LabelledCounter)this.FindItem(29);
			if (item != null)
			{
				item.SetName(a);
			}
			else
			{
				item = (LabelledCounter)CreateItem(29, false);
				item.SetName(a);
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(GetMode(), item, 868, 853);
			}
			base.BeginRead();
		}

		public void WriteSectionOne(ByteBuffer6 a)
		{
			// Format 3, or a missing item, falls back to a fixed table with a fixed length of 8.
			// The same applies to the next two methods with lengths 7 and 4.
			if (this.GetCrLf() != 3)
			{
				StatefulTextFormatter item = (StatefulTextFormatter)this.FindItem(11);
				if (item != null)
				{
					a.Append(item.Reset(), item.GetQuoteString());
					return;
				}
			}
			a.Append(LookupTables2.WideTable, 8);
		}

		public void WriteSectionTwo(ByteBuffer6 a)
		{
			if (this.GetCrLf() != 3)
			{
				ComparableTextFormatter item = (ComparableTextFormatter)this.FindItem(21);
				if (item != null)
				{
					a.Append(item.Reset(), item.GetQuoteString());
					return;
				}
			}
			a.Append(LookupTables2.ShortTable, 7);
		}

		public void WriteSectionThree(ByteBuffer6 a)
		{
			if (this.GetCrLf() != 3)
			{
				ArrayTextFormatter item = (ArrayTextFormatter)this.FindItem(22);
				if (item != null)
				{
					a.Append(item.Reset(), item.GetQuoteString());
					return;
				}
			}
			a.Append(LookupTables2.QuadTable, 4);
		}

		private void ValidateVersion(int a)
		{
			// Only formats 3 and 4 are accepted. Any other value throws AppException 108 with a
			// message that includes the number.
			if (a == 3 || a == 4)
			{
				return;
			}
			ByteBuffer6 message = new ByteBuffer6();
			message.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(15, 6, 675238964));
			message.AppendNumber(a);
			message.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IXmppEvents), 4, 1094149297));
			throw new AppException(108, message.GetText());
		}

		/// <summary>
		/// The hashed list is searched first, so an item present in both lists is found there.
		/// Returns null when neither list has a match.
		/// </summary>
		private Envelope2 FindItem(int a)
		{
			// The search is linear in each list and returns the first item whose GetMode equals a,
			// so if a list holds duplicates, later ones are never returned.
			ItemList items = GetMode();
			for (int i = 0; i < items.CountItems(); i++)
			{
				Envelope2 item = (Envelope2)items.GetValueAt(i);
				if (item.GetMode() == a)
				{
					return item;
				}
			}
			items = this.BeginRead();
			for (int i = 0; i < items.CountItems(); i++)
			{
				Envelope2 item = (Envelope2)items.GetValueAt(i);
				if (item.GetMode() == a)
				{
					return item;
				}
			}
			return null;
		}

		private bool VerifySignature(KeyParameterCodec a, byte[] b, int c)
		{
			this.ValidateVersion(this.GetCrLf());
			// The check fails fast, with no key operation, when the digest is shorter than two
			// bytes, when the stored prefix is not exactly two bytes, or when the first two digest
			// bytes differ from the prefix.
			if (c < 2 || IsMarked() != 2)
			{
				return false;
			}
			if (b[0] != this.GetQuoteString()[0] || b[1] != this.GetQuoteString()[1])
			{
				return false;
			}
			object key = a.ReadKeyParameters();
			// Both signature values are passed: the first from nameToken and the second from
			// valueToken, which is empty unless Sign split the signature.
			return CryptoHelpers2.VerifyDsaSignature(key, Reset(), this.BeginWrite(), GetSecondaryBytes(), GetSecondaryLength(), b, c, CryptoHelpers2.GetCodeName(Process()));
		}

		private void Sign(SecureChannel3 a, string b, byte[] c, int d)
		{
			this.ValidateVersion(this.GetCrLf());
			// The prefix is stored before signing, so if signing fails the record keeps the new
			// prefix but its old signature values.
			this.WriteBuffer(c, 2);
			try
			{
				object signingKey = a.BuildRecord(b);
				ByteBuffer6 signature = new ByteBuffer6();
				CryptoHelpers2.WriteDsaSignature(signingKey, c, d, CryptoHelpers2.GetCodeName(Process()), signature);
				// With end code 17, the signature is split at its midpoint. A length of 40 gives
				// 20 and 20, and a length of 41 gives 20 and 21 because integer division rounds
				// down. Any other code stores the whole signature in nameToken and clears
				// valueToken.
				if (this.GetHeaderSeparator() == 17)
				{
					int half = signature.GetLength() / 2;
					state.nameToken.SetBytes((byte[])signature.GetBytes(), half);
					state.valueToken.SetBytes(signature.GetBytesFrom(half), signature.GetLength() - half);
				}
				else
				{
					state.nameToken.SetBytes((byte[])signature.GetBytes(), signature.GetLength());
					state.valueToken.Clear();
				}
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex, 120, CryptoHelpers2.LookupTypeName(120));
			}
			// The key id is written only after signing succeeds, and it goes through WriteChunk
			// into the second list, outside the hashed range.
			ByteBuffer6 keyId = new ByteBuffer6();
			a.WriteStateTo(keyId);
			WriteChunk((byte[])keyId.GetBytes(), keyId.GetLength());
		}

		private void HashTrailer(HashAlgorithm a, ByteBuffer6 b)
		{
			if (a == null)
			{
				throw new AppException(508, DaemonDataSourceFactory.ResolveName('\u00EA', 1, 1485156613, typeof(execmodel.BaseValue.LongArithmeticOperation)));
			}
			this.ValidateVersion(this.GetCrLf());
			byte[] bytes = new byte[2];
			try
			{
				ByteBuffer6 trailer = new ByteBuffer6();
				// Format 4 hashes the first Offset8 bytes of the serialized buffer, then the bytes
				// 4 and 0xFF, then the 4-byte encoding of Offset8. With Offset8 = 30, that is 30
				// bytes, then 04 FF, then the encoding of 30. Format 3 hashes only the type byte
				// and the timestamp.
				if (this.GetCrLf() == 4)
				{
					bytes[0] = 4;
					bytes[1] = 0xff;
					// The hashed range is read from the base buffer and ends at GetCounter(), so
					// the record must have been written or parsed first. Otherwise Offset8 is
					// still 0 and nothing of the record is hashed.
					CryptoHelpers2.ComputeHashRange(a, base.GetHeaderSeparator(), 0, GetCounter());
					CryptoHelpers2.ComputeHashChunk(a, bytes, 2);
					Envelope2.WriteInt(trailer, GetCounter(), 4);
				}
				else if (this.GetCrLf() == 3)
				{
					Envelope2.WriteInt(trailer, this.GetOsMajorVersion(), 1);
					Envelope2.WriteMilliseconds(trailer, GetElapsedTicks());
				}
				CryptoHelpers2.HashBytesInto(a, (byte[])trailer.GetBytes(), trailer.GetLength());
				CryptoHelpers2.WriteHashResult(a, b);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		private void HashSignedData(KeyParameterCodec a, Envelope2 b, ByteBuffer6 c)
		{
			this.ValidateVersion(this.GetCrLf());
			ByteBuffer6 lengthBuffer = new ByteBuffer6();
			try
			{
				// At most five signature types are allowed for each kind of data.
				// EnsureSignatureType receives how many entries of this array are in use.
				int[] allowedTypes = new int[5];
				byte[] bytes = new byte[2];
				HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(Process());
				// Kind 11 accepts signature types 0 and 1, and hashes the document's bytes
				// directly, without the key header.
				if (b.GetMode() == 11)
				{
					allowedTypes[0] = 0;
					allowedTypes[1] = 1;
					ServerSession2 document = (ServerSession2)b;
					EnsureSignatureType(allowedTypes, 2);
					CryptoHelpers2.ComputeHashChunk(hash, document.GetHeaderSeparator(), document.GetMode());
				}
				else
				{
					// Every other kind starts with byte 153, then the 2-byte header length of key
					// a, then that many bytes of the key.
					bytes[0] = 153;
					CryptoHelpers2.ComputeHashChunk(hash, bytes, 1);
					lengthBuffer.Clear();
					Envelope2.WriteInt(lengthBuffer, a.GetHeaderLength(), 2);
					CryptoHelpers2.ComputeHashChunk(hash, (byte[])lengthBuffer.GetBytes(), lengthBuffer.GetLength());
					CryptoHelpers2.ComputeHashChunk(hash, ((Envelope2)a).GetHeaderSeparator(), a.GetHeaderLength());

					int mode = b.GetMode();
					if (mode == 13)
					{
						allowedTypes[0] = 16;
						allowedTypes[1] = 17;
						allowedTypes[2] = 18;
						allowedTypes[3] = 19;
						bytes[0] = 180;
						EnsureSignatureType(allowedTypes, 4);
						// Kind 13 accepts types 16 to 19. In format 4 only, the data is preceded
						// by byte 180 and its 4-byte length; format 3 hashes the data alone.
						if (this.GetCrLf() == 4)
						{
							CryptoHelpers2.ComputeHashChunk(hash, bytes, 1);
							lengthBuffer.Clear();
							Envelope2.WriteInt(lengthBuffer, b.GetQuoteString(), 4);
							CryptoHelpers2.ComputeHashChunk(hash, (byte[])lengthBuffer.GetBytes(), lengthBuffer.GetLength());
						}
						CryptoHelpers2.ComputeHashChunk(hash, b.GetHeaderSeparator(), b.GetQuoteString());
					}
					else if (mode == 5 || mode == 6 || mode == 7 || mode == 14)
					{
						allowedTypes[0] = 24;
						allowedTypes[1] = 25;
						allowedTypes[2] = 40;
						allowedTypes[3] = 32;
						allowedTypes[4] = 31;
						EnsureSignatureType(allowedTypes, 5);
						int type = this.GetOsMajorVersion();
						// Types 24, 25 and 40 also hash object b as a key, with the same 153 and
						// length prefix. Types 32 and 31 pass the check but add nothing after the
						// first key.
						if (type == 24 || type == 25 || type == 40)
						{
							bytes[0] = 153;
							KeyParameterCodec subkey = (KeyParameterCodec)b;
							CryptoHelpers2.ComputeHashChunk(hash, bytes, 1);
							lengthBuffer.Clear();
							Envelope2.WriteInt(lengthBuffer, subkey.GetHeaderLength(), 2);
							CryptoHelpers2.ComputeHashChunk(hash, (byte[])lengthBuffer.GetBytes(), lengthBuffer.GetLength());
							CryptoHelpers2.ComputeHashChunk(hash, ((Envelope2)subkey).GetHeaderSeparator(), subkey.GetHeaderLength());
						}
					}
					else
					{
						throw new AppException(112, MelmeTro.core.MIMEPart.DecodeText(null, 4, 'Ô', 279025999));
					}
				}

				// This trailer is the same one HashTrailer appends, so any change to either method
				// must be made to both, or signatures made on one path will not verify on the
				// other.
				if (this.GetCrLf() == 4)
				{
					bytes[0] = 4;
					bytes[1] = 0xff;
					CryptoHelpers2.ComputeHashChunk(hash, base.GetHeaderSeparator(), GetCounter());
					CryptoHelpers2.ComputeHashChunk(hash, bytes, 2);
					lengthBuffer.Clear();
					Envelope2.WriteInt(lengthBuffer, GetCounter(), 4);
				}
				else if (this.GetCrLf() == 3)
				{
					lengthBuffer.Clear();
					Envelope2.WriteInt(lengthBuffer, this.GetOsMajorVersion(), 1);
					Envelope2.WriteMilliseconds(lengthBuffer, GetElapsedTicks());
				}
				CryptoHelpers2.HashBytesInto(hash, (byte[])lengthBuffer.GetBytes(), lengthBuffer.GetLength());
				CryptoHelpers2.WriteHashResult(hash, c);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}

		private void EnsureSignatureType(int[] a, int b)
		{
			// A null array, or a type not among the first b entries, throws AppException 111.
			if (a != null)
			{
				for (int i = 0; i < b; i++)
				{
					if (this.GetOsMajorVersion() == a[i])
					{
						return;
					}
				}
			}
			throw new AppException(111, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EHttpRequest.BodyBuffer), 3, 1094149211));
		}

		/// <summary>
		/// The order written here must match the order OnStart reads. Format 3 writes format, 5,
		/// type, timestamp and key id, then the end and hash codes. Format 4 writes format, type,
		/// end and hash codes, then both item lists.
		/// </summary>
		protected internal override void OnBufferReady(ByteBuffer6 a)
		{
			this.ValidateVersion(state.start);
			Envelope2.WriteInt(a, state.start, 1);
			if (state.start == 3)
			{
				Envelope2.WriteInt(a, 5, 1);
			}
			Envelope2.WriteInt(a, signatureType, 1);
			if (state.start == 3)
			{
				Envelope2.WriteMilliseconds(a, state.offset);
				Envelope2.WriteBytesChecked(a, (byte[])state.tailToken.GetBytes(), state.tailToken.GetLength());
			}
			Envelope2.WriteInt(a, state.end, 1);
			Envelope2.WriteInt(a, hashAlgorithm, 1);
			if (state.start == 4)
			{
				WriteItems(a, state.scratch);
				// Offset8 becomes the length of buffer a just after the hashed list. This is the
				// byte count the hash trailers cover.
				Offset8 = a.GetLength();
				WriteItems(a, unhashedItems);
			}
			a.Append((byte[])hashPrefix.GetBytes(), hashPrefix.GetLength());
			// A signature value is written only when it is not empty, so an unsigned record ends
			// after the prefix.
			if (state.nameToken.GetLength() > 0)
			{
				Envelope2.WritePaddedBits(a, (byte[])state.nameToken.GetBytes(), state.nameToken.GetLength());
			}
			if (state.valueToken.GetLength() > 0)
			{
				Envelope2.WritePaddedBits(a, (byte[])state.valueToken.GetBytes(), state.valueToken.GetLength());
			}
		}

		protected internal override void OnStart()
		{
			state.start = base.ReadValue(1);
			this.ValidateVersion(state.start);
			if (state.start == 3)
			{
				// Format 3 requires the byte 5 straight after the format byte. Any other value
				// throws AppException 105.
				if (base.ReadValue(1) != 5)
				{
					throw new AppException(105, MelmeTro.core.MIMEPart.DecodeText(null, 6, 'ª', 279026003));
				}
			}
			signatureType = base.ReadValue(1);
			if (state.start == 3)
			{
				state.offset = this.ReadMilliseconds();
				state.tailToken.Clear();
				this.CopyEightBytes(state.tailToken);
			}
			state.end = base.ReadValue(1);
			hashAlgorithm = base.ReadValue(1);
			if (state.start == 4)
			{
				// Both lists are cleared before reading, so parsing into a reused object replaces
				// its items instead of adding to them.
				NextMonthRange2.ClearList<ArrayList>(state.scratch, '\u0124', 341);
				this.ReadItems(state.scratch);
				// Offset8 is recorded between the two lists, at the same point where OnBufferReady
				// sets it.
				Offset8 = this.GetPosition();
				NextMonthRange2.ClearList<ArrayList>(unhashedItems, '\u00DE', 175);
				this.ReadItems(unhashedItems);
			}
			hashPrefix.Clear();
			CopyTo(hashPrefix, 2);
			state.nameToken.Clear();
			// The signature values are optional: each is read only if data remains, so a record
			// without them parses with both tokens empty.
			if (this.HasMoreData())
			{
				WriteTo(state.nameToken);
			}
			state.valueToken.Clear();
			if (this.HasMoreData())
			{
				WriteTo(state.valueToken);
			}
		}

		private void ReadItems(ItemList a)
		{
			base.EnsureAvailable(2);
			// A total of zero or less means the list is empty. Otherwise the whole total must be
			// present in the buffer before any item is read.
			int total = base.ReadValue(2);
			if (total <= 0)
			{
				return;
			}
			base.EnsureAvailable(total);
			int end = Position + total;
			while (Position < end)
			{
				int length = base.GetHeaderSeparator()[Position++] & 0xff;
				// A first byte below 192 is the length itself. A first byte from 192 to 223 is
				// combined with the next byte, so C5 10 gives (5 << 8) + 16 + 192 = 1488. A first
				// byte of 255 is followed by a 4-byte length.
				if (length >= 192)
				{
					if (length <= 223)
					{
						EnsureItemBytes(end, 1);
						length = ((length - 192) << 8) + (base.GetHeaderSeparator()[Position++] & 0xff) + 192;
					}
					else if (length == 255)
					{
						EnsureItemBytes(end, 4);
						length = CryptoHelpers2.ReadBufferChunk(base.GetHeaderSeparator(), Position, 4);
						Position += 4;
					}
				}
				// The length includes the type byte, so it must be at least 1 and must fit before
				// end. This stops an item from reading past the list.
				EnsureItemBytes(end, length);
				byte type = base.GetHeaderSeparator()[Position++];
				// The low 7 bits give the item type, and bit 7 is passed to CreateItem as the
				// flag.
				Envelope2 item = CreateItem(type & 127, CryptoHelpers2.TestBit(type, 7));
				length--;
				item.AppendBytes2(StringDecoder.SliceBytes(base.GetHeaderSeparator(), Position, length), length);
				Position += length;
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(a, item, 754, 707);
			}
		}

		private void EnsureItemBytes(int end, int count)
		{
			// A zero count, or one that would pass end, throws AppException 105.
			if (count < 1 || count > end - Position)
			{
				throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
			}
		}

		private static void WriteItems(ByteBuffer6 a, ItemList b)
		{
			// Items are encoded into a separate buffer first, because the 2-byte total has to be
			// written before them. A null or empty list writes a total of 0.
			ByteBuffer6 output = new ByteBuffer6();
			ByteBuffer6 data = new ByteBuffer6();
			for (int i = 0; b != null && i < b.CountItems(); i++)
			{
				Envelope2 item = (Envelope2)b.GetValueAt(i);
				if (!item.GetOsMajorVersion())
				{
					throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
				}
				data.SetBytes(item.GetHeaderSeparator(), item.GetQuoteString());
				// The encoded length counts the type byte as well as the data.
				int length = data.GetLength() + 1;
				if (length < 192)
				{
					output.AppendByte((byte)(length & 0xff));
				}
				else if (length <= 8383)
				{
					int rest = length - 192;
					output.AppendByte((byte)((rest >> 8) + 192));
					output.AppendByte((byte)(rest & 0xff));
				}
				else
				{
					output.AppendByte((byte)0xff);
					CryptoHelpers2.WriteRandomBytes(output, (long)length, 4);
				}
				byte type = (byte)(item.GetMode() & 0xff);
				// Items for which IsMarked is true get bit 7 set in their type byte, which
				// ReadItems turns back into the flag.
				if (item.IsMarked())
				{
					type = (byte)(type | 0x80);
				}
				output.AppendByte(type);
				output.Append((byte[])data.GetBytes(), data.GetLength());
			}
			Envelope2.WriteInt(a, output.GetLength(), 2);
			a.Append((byte[])output.GetBytes(), output.GetLength());
		}

		private static Envelope2 CreateItem(int a, bool b)
		{
			Envelope2 item = null;
			// Known type numbers map to their own classes. Any other number becomes a plain
			// Envelope2 that receives the number and the flag through Activate.
			switch (a)
			{
				case 2:
					item = new EmptyTextFormatterA();
					break;

				case 3:
					item = new NumericTextParser();
					break;

				case 4:
					item = new TrigonometryCalculator();
					break;

				case 5:
					item = new CounterState();
					break;

				case 6:
					item = new EmptyTextFormatterB();
					break;

				case 7:
					item = new BatchTransferHelper();
					break;

				case 9:
					item = new EmptyTextFormatterC();
					break;

				case 10:
					item = new EmptyTextFormatterD();
					break;

				case 11:
					item = new StatefulTextFormatter();
					break;

				case 12:
					item = new BufferedChannel3();
					break;

				case 16:
					item = new DateParameterHelper();
					break;

				case 20:
					item = new TextSession();
					break;

				case 21:
					item = new ComparableTextFormatter();
					break;

				case 22:
					item = new ArrayTextFormatter();
					break;

				case 23:
					item = new StringIndexHelper();
					break;

				case 24:
					item = new FileChecker();
					break;

				case 25:
					item = new DelegateComparer();
					break;

				case 26:
					item = new EmptyTextFormatterF();
					break;

				case 27:
					item = new EmptyTextFormatterG();
					break;

				case 28:
					item = new TimeZoneHelper();
					break;

				case 29:
					item = new LabelledCounter();
					break;

				case 30:
					item = new EmptyTextFormatterH();
					break;

				case 31:
					item = new FileTransferState();
					break;

				case 32:
					item = new EmptyTextFormatterE();
					break;

				default:
					item = new Envelope2();
					item.Activate(a, b);
					break;
			}
			return item;
		}

		public override string ToString()
		{
			// The string that base.ToString() returns is discarded. This method appends to the
			// shared Output buffer and returns that buffer's text.
			base.ToString();
			Output.AppendText(ResponseParser.DecodeStringFromTable(6, 851906397, 'U'));
			Output.AppendNumber(this.GetCrLf());
			Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(SessionSelector), 3, 1094149028));
			Output.AppendNumber(this.GetOsMajorVersion());
			Output.AppendText(ResponseParser.DecodeStringAlternate(1, 333517663, '\u0011'));
			Output.AppendText(CryptoHelpers2.LookupTokenName(this.GetOsMajorVersion()));
			Output.AppendText(MelmeTro.core.MIMEPart.DecodeText(null, 3, 'ê', 279025821));
			Output.AppendText(CryptoHelpers2.LookupCharName(this.GetHeaderSeparator()));
			Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313504, 4, 2, 3L));
			Output.AppendText(CryptoHelpers2.GetCodeName(Process()));
			// Format 4 prints both item lists, and format 3 prints its timestamp and the
			// eight-byte key id instead.
			if (this.GetCrLf() == 4)
			{
				Envelope2.WriteNamedList(ReturnValueCommand.DecodeTableEntry(1079313774, 16, 7, 10L), GetMode(), Output);
				Envelope2.WriteNamedList(MelmeTro.core.MIMEPart.DecodeText(null, 8, 'G', 279026096), this.BeginRead(), Output);
			}
			else if (this.GetCrLf() == 3)
			{
				Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313821, 21, 1, 5L));
				CryptoHelpers2.WriteTimestampValue(GetElapsedTicks(), nsoftware.IPWorks.ECertMgr.DecodeString(5, 2, 675232935), Output);
				Output.AppendText(MelmeTro.core.MIMEPart.DecodeText(null, 7, 'Î', 279026058));
				CryptoHelpers2.WriteEncodedBlock(GetKeyBytes(), 8, Output);
			}
			Output.AppendText(MelmeTro.core.MIMEPart.DecodeText(null, 7, 'D', 279026070));
			CryptoHelpers2.WriteEncodedBlock(this.GetQuoteString(), IsMarked(), Output);
			if (this.BeginWrite() > 0)
			{
				Output.AppendText(MelmeTro.core.MIMEPart.DecodeText(null, 3, 'y', 279026173));
				CryptoHelpers2.WriteEncodedBlock(Reset(), this.BeginWrite(), Output);
			}
			if (GetSecondaryLength() > 0)
			{
				Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079313845, 18, 4, 12L));
				CryptoHelpers2.WriteEncodedBlock(GetSecondaryBytes(), GetSecondaryLength(), Output);
			}
			return Output.GetText();
		}
	}
}
