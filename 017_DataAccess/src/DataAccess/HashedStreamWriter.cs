/*
 * Derives key bytes from a passphrase using a salted, optionally iterated hash, and reads and
 * writes the short header that describes how. ReadHeader parses the type byte, the hash algorithm
 * id, an 8-byte salt in state.Input for type 1 and above, and a count byte for type 3.
 * WritePayload writes the same fields in the same order. ComputeDigest uses those fields to fill a
 * target buffer. The constructor's defaults are type 3, algorithm 2 and count byte 96.
 */
using System.Security.Cryptography;

namespace DataAccess {
	internal sealed class HashedStreamWriter : RecordBase {
		private int specifierType;

		private int hashAlgorithm;

		private ProtocolHandler.ReadState state;

		static HashedStreamWriter() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		public HashedStreamWriter() {
			this.state.Input = new ByteBuffer6();
			this.state.Output = new ByteBuffer6();
			this.specifierType = 3;
			this.hashAlgorithm = 2;
			this.state.Offset = 96;
			this.state.Input.Clear();
			CryptoHelpers2.WriteInt32Value(this.state.Input, 8);
		}

		/// <summary>
		/// Returns the number of bytes consumed: 2 for type 0, 10 for types 1 and 2, and 11 for
		/// type 3. Throws code 105 when data is null or offset is at or past its end.
		/// </summary>
		public int ReadHeader(byte[] data, int offset) {
			int result = 0;
			if (data != null && data.Length > offset) {
				result = 1;
				this.specifierType = data[offset++] & 255;
				// The masked byte lies in 0 to 255, so this branch is always taken.
				if (this.specifierType >= 0) {
					result++;
					this.hashAlgorithm = data[offset++] & 255;
				}
				if (this.specifierType >= 1) {
					result += 8;
					this.state.Input.SetBytes(StringDecoder.SliceBytes(data, offset, 8), 8);
					offset += 8;
				}
				if (this.specifierType == 3) {
					result++;
					this.state.Offset = data[offset] & 255;
				}
			} else {
				throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
			}
			return result;
		}

		public void WritePayload(ByteBuffer6 buffer) {
			buffer.AppendByte((byte)(this.specifierType & 255));
			if (this.specifierType >= 0) {
				buffer.AppendByte((byte)(this.hashAlgorithm & 255));
			}
			if (this.specifierType >= 1) {
				buffer.Append(this.state.Input.GetBytes(), this.state.Input.GetLength());
			}
			if (this.specifierType == 3) {
				buffer.AppendByte((byte)(this.state.Offset & 255));
			}
		}

		public void ComputeDigest(ByteBuffer6 target, string passphrase, int bits) {
			ByteBuffer6 input = new ByteBuffer6();
			if (this.specifierType >= 1) {
				input.AppendBuffer(this.state.Input);
			}
			CryptoHelpers2.WriteStringBytes(input, passphrase);
			ByteBuffer6 output = new ByteBuffer6();
			int iteration = 0;
			while (output.GetLength() * 8 < bits) {
				// Round n first feeds n zero bytes, so each round's digest differs, and the
				// digests are concatenated into output.
				byte[] preload = new byte[iteration];
				HashAlgorithm hash = CryptoHelpers2.CreateHashAlgorithm(this.hashAlgorithm);
				CryptoHelpers2.ComputeHashChunk(hash, preload, iteration);
				CryptoHelpers2.ComputeHashChunk(hash, input.GetBytes(), input.GetLength());
				if (this.specifierType == 3) {
					// This is the total number of bytes to hash, decoded from the count byte. For
					// 96 it is (16 + 0) << (6 + 6) = 65536. The pass already made above is
					// subtracted, then the input is fed again, cut short on the last pass.
					int remaining = (16 + (this.state.Offset & 15)) << ((this.state.Offset >> 4) + 6);
					remaining -= input.GetLength();
					while (remaining > 0) {
						CryptoHelpers2.ComputeHashRange(hash, input.GetBytes(), 0, input.GetLength() > remaining ? remaining : input.GetLength());
						remaining -= input.GetLength();
					}
				}
				CryptoHelpers2.HashBytesInto(hash, TextFormatSettings.EmptyBytes, 0);
				CryptoHelpers2.WriteHashResult(hash, output);
				iteration++;
			}
			// Keeps the whole bytes that cover bits. For example, 256 bits with a 20-byte digest
			// runs two rounds (40 bytes) and appends 32 of them.
			target.Append(output.GetBytes(), (bits + 7) / 8);
		}

		public override string ToString() {
			// Output is reused across calls, so it is cleared first to keep text from
			// accumulating.
			this.state.Output.Clear();
			this.state.Output.AppendText(ResponseParser.DecodeStringFromTable(0, 851922622, 'b'));
			if (this.specifierType == 0) {
				this.state.Output.AppendText(ResponseParser.DecodeStringFromTable(4, 851905827, 'P'));
			} else if (this.specifierType == 1) {
				this.state.Output.AppendText(DaemonDataSourceFactory.ResolveName('L', 5, 1485156473, typeof(CriteriaVisitor)));
			} else if (this.specifierType == 3) {
				this.state.Output.AppendText(StringResolver.DecodeString(8L, null, 994114411, 8));
			}
			if (this.specifierType >= 0) {
				this.state.Output.AppendText(ResponseParser.DecodeStringAlternate(4, 333564830, '\n'));
				this.state.Output.AppendText(CryptoHelpers2.GetCodeName(this.hashAlgorithm));
			}
			if (this.specifierType >= 1) {
				this.state.Output.AppendText(ReturnValueCommand.DecodeTableEntry(1079314161, 0, 1, 14L));
				CryptoHelpers2.WriteEncodedBlock(this.state.Input.GetBytes(), this.state.Input.GetLength(), this.state.Output);
			}
			if (this.specifierType == 3) {
				this.state.Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(13, 1116076687, 3));
				this.state.Output.AppendNumber(this.state.Offset);
				this.state.Output.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlFrameClause), 4, 1094149160));
				this.state.Output.AppendNumber(16 + (this.state.Offset & 15) << (this.state.Offset >> 4) + 6);
			}
			return this.state.Output.GetText() as string;
		}
	}
}
