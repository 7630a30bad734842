/*
 * Splits a packet buffer into entries, creates one hash for each mode-2 entry, then streams
 * Certificate in 128 KiB chunks through all of those hashes before HashPart hands each hash back
 * to its entry. ApplyDateFilter chooses the input, which is the pending buffer when state.Ⴜ is 6
 * or 7 and otherwise the whole Certificate stream. Input whose first byte is seven-bit is
 * unwrapped through PagedStreamBuffer, and its position then selects WriteRecord, HashSegments or
 * neither. Empty input raises error 141 unless autoFlush is set.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess {

internal sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource
{
	private void HashSegments(byte[] a, int b)
	{
		ItemList items = new ItemList();
		ByteBuffer6 header = new ByteBuffer6();
		// Fills items from the first b bytes of a, and the header reports how many entries were
		// found.
		PayloadCodec.WriteBuffer(items, a, b);
		header.AppendText(MelmeTro.Formatters.toitalic.Ⴃ(991506544, '¤', 5));
		header.AppendInt(items.CountItems());
		this.WriteStageTwo(header.GetText());
		this.WriteEntries(items);
		// Hashes are added in entry order, one per mode-2 entry, which the final loop relies on to
		// pair them by index.
		ItemList hashes = new ItemList();
		for (int i = 0; i < items.CountItems(); i++)
		{
			Envelope2 entry = (Envelope2)items.GetValueAt(i);
			if (entry.GetMode() == 2)
			{
				HandshakeSession2 session = (HandshakeSession2)entry;
				HashAlgorithm hashAlgorithm = (HashAlgorithm)CryptoHelpers2.CreateHashAlgorithm(session.Process());
				MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(hashes, hashAlgorithm, 786, 803);
			}
		}
		try
		{
			// Each 131072-byte (128 KiB) chunk goes to every hash, then to state.Ⴅ.ႤႣ, then
			// ProcessBytes counts its length.
			byte[] array = new byte[131072];
			bool flag = false;
			int num;
			while ((num = Certificate.Read(array)) > 0)
			{
				flag = true;
				for (int i = 0; i < hashes.CountItems(); i++)
				{
					HashAlgorithm hashAlgorithm = (HashAlgorithm)hashes.GetValueAt(i);
					CryptoHelpers2.ComputeHashRange(hashAlgorithm, array, 0, num);
				}
				state.Ⴅ.ႤႣ(array, 0, num);
				this.ProcessBytes((long)num);
			}
			// flag shows whether any byte was read, so an empty stream throws 141 unless autoFlush
			// is set.
			if (!autoFlush && !flag)
			{
				throw new AppException(141, CryptoHelpers2.LookupTypeName(141));
			}
		}
		catch (IOException ex)
		{
			// An IOException becomes code 115 with the original message appended, and a
			// CryptographicException is wrapped as is.
			throw new AppException(115, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'o', 279023687), AppException.GetMessage(ex), 494, 504));
		}
		catch (CryptographicException ex)
		{
			throw new AppException((Exception)ex);
		}
		// hashIndex advances only on mode-2 entries, so entries of modes 1, 2, 1, 2 take hashes 0
		// and 1.
		int hashIndex = 0;
		for (int i = 0; i < items.CountItems(); i++)
		{
			Envelope2 entry = (Envelope2)items.GetValueAt(i);
			if (entry.GetMode() == 2)
			{
				HandshakeSession2 session = (HandshakeSession2)entry;
				HashAlgorithm hashAlgorithm = (HashAlgorithm)hashes.GetValueAt(hashIndex++);
				HashPart(session, hashAlgorithm);
			}
		}
	}

	private void ApplyDateFilter()
	{
		ByteBuffer6 data = new ByteBuffer6();
		bool flag = false;
		// flag marks that the pending buffer, not Certificate, is the input.
		if (this.buffer != null && this.buffer.GetLength() > 0 && (state.Ⴜ == 6 || state.Ⴜ == 7))
		{
			flag = true;
			this.WriteStageOne(DaemonDataSourceFactory.ResolveName('b', 7, 1485156740, typeof(XxteaCipher)));
			// A valid buffer is written out between two strings, then replaced by what
			// CopyStreamToBuffer produced.
			if (CryptoHelpers2.IsStrictlyValid(this.buffer.GetText()))
			{
				ByteBuffer6 header = new ByteBuffer6();
				header.AppendText(MelmeTro.Formatters.toitalic.Ⴃ(991507177, '\u0012', 7));
				header.AppendText(this.buffer.GetText(), this.buffer.GetLength());
				header.AppendText(StringResolver.DecodeString(14L, null, 994163251, 5));
				this.WriteStageOne(header.GetText());
				header.Clear();
				CryptoHelpers2.CopyStreamToBuffer(this.buffer.GetText(), header);
				this.buffer.Assign(header);
			}
			data.Assign(this.buffer);
			// Clearing the buffer means it is consumed only once.
			this.buffer.Clear();
		}
		else
		{
			CopyStream(Certificate, data);
			if (!autoFlush && data.GetLength() <= 0)
			{
				throw new AppException(141, CryptoHelpers2.LookupTypeName(141));
			}
		}
		if (data.GetLength() > 0)
		{
			// deletedRecords is cleared so it holds only the key/value pairs of this input.
			NextMonthRange2.ClearList<ArrayList>(deletedRecords, '\u0352', 803);
			if (CryptoHelpers2.IsSevenBitByte(data.GetBytes()[0]))
			{
				PagedStreamBuffer armor = new PagedStreamBuffer();
				this.WriteStageOne(DaemonDataSourceFactory.ResolveName('\u0007', 8, 1485156401, typeof(BufferedStreamWrapper)));
				armor.WriteRecord(data, false);
				// data now holds the unwrapped blob in place of the seven-bit text.
				data.SetBytes(armor.ReadBlob(), armor.ReadLength());
				for (int i = 0; i < armor.GetLength(); i++)
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(deletedRecords, new KeyValueEntry(armor.ReadKey(i), armor.ReadValue(i)), 845, 892);
				}
				// Position 6 leads to WriteRecord, position 5 stops here, and any other position
				// hashes the blob.
				if (armor.GetPosition() == 6)
				{
					// IsDirty is recomputed only when Iterations is zero, and it turns true at the
					// first value containing the marker.
					if (Iterations == 0)
					{
						this.IsDirty = false;
						int count = armor.GetLength();
						for (int i = 0; i < count; i++)
						{
							ByteBuffer6 value = new ByteBuffer6();
							value.AppendText(armor.ReadValue(i));
							if (value.IndexOf(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 5, 675240517)) >= 0)
							{
								this.IsDirty = true;
								this.WriteStageTwo(ReturnValueCommand.DecodeTableEntry(1079314062, 3, 3, 0L));
								break;
							}
						}
					}
					WriteRecord(armor.ReadText(), armor.ReadBlob(), armor.ReadLength());
				}
				else if (armor.GetPosition() != 5)
				{
					HashSegments(armor.ReadBlob(), armor.ReadLength());
				}
			}
			else if (!flag)
			{
				// Binary input read from Certificate is hashed against its entries.
				HashSegments(data.GetBytes(), data.GetLength());
			}
			else
			{
				ItemList entries = new ItemList();
				PayloadCodec.WriteBuffer(entries, data.GetBytes(), data.GetLength());
				this.WriteStageOne(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 1, 675239128));
				this.WriteEntries(entries);
				// The flags come from state.Ⴜ, so state 7 gives false, true, true.
				this.ProcessEntries(entries, state.Ⴜ == 8, state.Ⴜ == 5 || state.Ⴜ == 7, state.Ⴜ == 6 || state.Ⴜ == 7);
				this.WriteStageOne(MelmeTro.core.ConnectionOption.DecodeString(11, 1116076739, 7));
			}
		}
		// The closing message is written only when the input came from Certificate.
		if (!flag)
		{
			this.WriteStageOne(ReturnValueCommand.DecodeTableEntry(1079313431, 13, 2, 1L));
		}
	}
}

}
