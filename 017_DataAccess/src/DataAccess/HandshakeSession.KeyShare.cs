/*
 * Handshake steps of a stream codec session: one derives traffic keys and IVs from the buffered
 * handshake bytes, one reacts to a status condition by answering or sending an alert, and one
 * parses an incoming exchange message to choose a named group. Derived secrets are stored on the
 * context's first segment; the received flag and chosen group go on the last segment before
 * WriteResponse runs.
 */
namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		private void WriteHandshake(bool flag)
		{
			byte[] value = this.GetBufferedBytes();
			this.WriteHexDump(MelmeTro.Formatters.toitalic.Ⴃ(991521248, '\u001F', 3), value);
			// The hash of these bytes feeds every key derived below.
			byte[] sharedValue = this.context.FirstSegment.ComputeFinishedHash(value);
			// The flag picks which cipher context supplies the key bits, block size and key size;
			// the result is cast to CryptoContext2 at each use.
			object obj = this.context.FirstSegment.SelectCipherKey(flag);
			// Both blocks use the same key material and hash and differ only in the third table
			// argument; the exporter secret uses yet another table.
			byte[] firstKeyBlock = CryptoContext2.DeriveKey(((CryptoContext2)obj).GetKeyBits(), this.context.FirstSegment.WriteKeyMaterial, CipherTables.ChainTableB, sharedValue, CipherTables.ChainTableE);
			byte[] secondKeyBlock = CryptoContext2.DeriveKey(((CryptoContext2)obj).GetKeyBits(), this.context.FirstSegment.WriteKeyMaterial, CipherTables.ChainTableC, sharedValue, CipherTables.ChainTableE);
			this.context.FirstSegment.ExporterMasterSecret = CryptoContext2.DeriveKey(((CryptoContext2)obj).GetKeyBits(), this.context.FirstSegment.WriteKeyMaterial, CipherTables.BlockTableE, sharedValue, CipherTables.ChainTableE);
			// IVs are sized by the block size and keys by the key size, each expanded from its
			// block with its own label and an empty context.
			this.context.FirstSegment.FirstTrafficIv = CryptoContext2.ComputeDerivedKey(((CryptoContext2)obj).GetKeyBits(), firstKeyBlock, StringDecoder.EncodeDefault(DaemonDataSourceFactory.ResolveName('\u0007', 0, 1485134844, typeof(PseudoColumnModifier))), DataChannelBase.EmptyBytes, ((CryptoContext2)obj).GetBlockSize(), CipherTables.ChainTableE);
			this.context.FirstSegment.FirstTrafficKey = CryptoContext2.ComputeDerivedKey(((CryptoContext2)obj).GetKeyBits(), firstKeyBlock, StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(6, 333551373, 'j')), DataChannelBase.EmptyBytes, ((CryptoContext2)obj).GetKeySize(), CipherTables.ChainTableE);
			this.context.FirstSegment.SecondTrafficKey = CryptoContext2.ComputeDerivedKey(((CryptoContext2)obj).GetKeyBits(), secondKeyBlock, StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(1, 333551370, '\u0088')), DataChannelBase.EmptyBytes, ((CryptoContext2)obj).GetKeySize(), CipherTables.ChainTableE);
			this.context.FirstSegment.SecondTrafficIv = CryptoContext2.ComputeDerivedKey(((CryptoContext2)obj).GetKeyBits(), secondKeyBlock, StringDecoder.EncodeDefault(DaemonDataSourceFactory.ResolveName('ê', 3, 1485134847, typeof(KeyAlgorithmBase))), DataChannelBase.EmptyBytes, ((CryptoContext2)obj).GetBlockSize(), CipherTables.ChainTableE);
		}

		private void WriteAlert(ByteBuffer3 buffer, int length)
		{
			this.FireStatus(DaemonDataSourceFactory.ResolveName('ß', 7, 1485175779, typeof(ReaderLoader)));
			// When Width is not 10, only the status event fires.
			if (this.context.Width == 10)
			{
				if (!this.IsSecureMode())
				{
					this.FireStatus(MelmeTro.core.ConnectionOption.DecodeString(length, 1116061136, 0));
					this.WriteAlert(1, 100);
				}
				else
				{
					this.WriteResponse();
				}
			}
		}

		private void ProcessExchange(ByteBuffer3 buffer, int length)
		{
			// A repeated exchange message raises code 10.
			if (this.context.LastSegment.KeyExchangeReceived)
			{
				this.ThrowProtocolError(10, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Ù', 278935866));
			}
			this.context.LastSegment.KeyExchangeReceived = true;
			// The leading 16-bit field is discarded, but its two bytes count toward the length
			// check.
			buffer.ReadInt16();
			int num = 2;
			ItemList types = new ItemList();
			ItemList values = new ItemList();
			// ReadBlock fills parallel type and value lists and returns the bytes consumed; any
			// mismatch with length raises code 50.
			num += this.ReadBlock(buffer, 2, 2, 2, types, values);
			if (num != length)
			{
				this.ThrowProtocolError(50, ReturnValueCommand.DecodeTableEntry(1079433481, 6, 5, 15L));
			}
			int group = 0;
			int index = 0;
			// If no entry has type 51, index ends at CountItems and group stays 0.
			while (index < types.CountItems() && (int)types.GetValueAt(index) != 51)
			{
				index++;
			}
			if (index < types.CountItems())
			{
				byte[] array = (byte[])values.GetValueAt(index);
				// The first two value bytes form a big-endian code, so 0x00 0x1D gives 29.
				group = array[0] & 255;
				group <<= 8;
				group |= array[1] & 255;
			}
			// Zero means absent, so an explicit zero code fails too.
			if (group == 0)
			{
				this.ThrowProtocolError(50, MelmeTro.core.ConnectionOption.DecodeString(13, 1116073907, 0));
			}
			bool found = false;
			// The group is accepted only if a listed name maps to the same code through
			// TokenToCode.
			string[] names = (string[])StringDecoder.SplitString(nsoftware.IPWorks.ECertMgr.Ⴍ(length, 2, 675249016), nsoftware.IPWorks.ECertMgr.Ⴍ(length, 2, 675265672), true, false);
			for (index = 0; index < names.Length; index++)
			{
				if (CipherTables.TokenToCode(names[index]) == group)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				this.ThrowProtocolError(50, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringAlternate(4, 333561707, '\r'), (object)group, 'ʏ', 733));
			}
			this.context.LastSegment.NamedGroup = group;
			this.WriteResponse();
		}
	}
}
