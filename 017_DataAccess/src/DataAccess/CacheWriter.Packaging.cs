/*
 * Builds a layered output message from the settings in state: Operation 3 or 4 means signing, and
 * 2 or 4 means encryption. Detached and armored signing are handed to ProcessStream and
 * RunPipeline. Otherwise a PagedStreamBuffer filled from state.Source is wrapped in turn by an
 * optional cipher stream, an optional compressor and a literal writer. When signing, one hash
 * object is used for entries written before the data, for every chunk read from Certificate, and
 * for entries written after. WriteSegment writes key entries to the outer sink and then keys the
 * cipher stream.
 */
namespace DataAccess
{
	using System.IO;
	using System.Security.Cryptography;

	internal sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource
	{
		private void Process()
		{
			bool sign = (state.Operation == 3 || state.Operation == 4);
			if (sign && base.IsDetached) {
				this.WriteStageOne(MelmeTro.core.ConnectionOption.DecodeString(14, 1116076121, 1));
				this.ProcessStream();
				return;
			}
			if (sign && IsArmored) {
				this.RunPipeline();
				return;
			}
			PagedStreamBuffer pagedBuffer = new PagedStreamBuffer();
			this.WriteFields(pagedBuffer);
			pagedBuffer.SetBypass(IsOpen7);
			pagedBuffer.SetPosition(GetIsPaused() ? 0 : 99);
			pagedBuffer.FillFrom(state.Source);
			// Compression is on when the code parsed from ReadBufferedText is nonzero, and that
			// same code is the first byte written into the compressor.
			bool compress = (0 != CryptoHelpers2.ParseSymbolCode(ReadBufferedText()));
			bool encrypt = (state.Operation == 2 || state.Operation == 4);
			// A type code of 0 quietly turns encryption off, so WriteSegment's error for 0 is
			// never reached from here.
			if (encrypt && CryptoHelpers2.ParseTypeCode(ReadLinkedText()) == 0) {
				encrypt = false;
			}
			// output always names the outermost layer, so each new layer wraps the previous one
			// and writes flow compressor, then cipher, then paged buffer.
			IOutputSink output = pagedBuffer;
			ByteBuffer6 message = new ByteBuffer6();
			if (encrypt) {
				message.SetText(ResponseParser.DecodeStringAlternate(2, 333564474, 'H'));
				message.AppendText(ReadLinkedText());
				this.WriteStageOne(message.GetText());
				if (!isClosed) {
					CfbStream cfbStream = new CfbStream();
					cfbStream.SetSink(output);
					// This runs before output is reassigned, so the key entries reach the outer
					// sink unencrypted, ahead of the cipher stream's data.
					WriteSegment(output, cfbStream);
					output = cfbStream;
				} else {
					EncryptedStream encryptedStream = new EncryptedStream();
					encryptedStream.SetSink(output);
					WriteSegment(output, encryptedStream);
					output = encryptedStream;
				}
			}
			if (compress) {
				message.SetText(MelmeTro.core.ConnectionOption.DecodeString(2, 1116076162, 1));
				message.AppendText(ReadBufferedText());
				this.WriteStageOne(message.GetText());
				ResponseStream compressor = new ResponseStream();
				compressor.SetSink(output);
				compressor.SetMode(KeySize);
				compressor.WriteByte(CryptoHelpers2.ParseSymbolCode(ReadBufferedText()));
				this.WriteValue(compressor);
				output = compressor;
			}
			ItemList keys = (ItemList)state.Keys;
			HashAlgorithm hash = null;
			if (sign) {
				message.SetText(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.RowCache.Entry), 3, 1094149753));
				message.AppendText(ReadCompositeText());
				this.WriteStageOne(message.GetText());
				byte hashAlgorithm = CryptoHelpers2.ParseStatusCode(ReadCompositeText());
				// The hash code must be among the first 7 bytes of ShortTable; otherwise this
				// throws error 126 with the text that was read.
				if (!CryptoHelpers2.ContainsByte(LookupTables2.ShortTable, 7, hashAlgorithm)) {
					ByteBuffer6 error = new ByteBuffer6();
					error.SetText(ReturnValueCommand.DecodeTableEntry(1079314347, 11, 7, 3L));
					error.AppendText(ReadCompositeText());
					error.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryPseudoTable), 8, 1094158630));
					throw new AppException(126, error.GetText());
				}
				ByteBuffer6 packet = new ByteBuffer6();
				ItemList entries = new ItemList();
				hash = CryptoHelpers2.CreateHashAlgorithm(hashAlgorithm);
				// The first pass (true, false) yields the entries placed before the data; the hash
				// object is kept and fed each chunk below.
				this.HashChunks(hash, keys, entries, true, false);
				this.WriteEntries(entries);
				PayloadCodec.CopyAll(entries, packet);
				output.WriteBlock(packet.GetBytes(), packet.GetLength());
			}
			this.WriteStageOne(MelmeTro.core.MIMEPart.DecodeText(null, 0, '\u008D', 279026831));
			ServerSession2 literal = new ServerSession2();
			if (Issuer.GetLength() > 0) {
				literal.WriteText(Issuer.GetText());
			} else if (state.Header.GetLength() > 0) {
				CryptoHelpers2.WriteFormattedString(state.Header.GetText(), Issuer);
				literal.WriteText(Issuer.GetText());
			}
			literal.SetSink(output);
			this.WriteValue(literal);
			int count = 0;
			byte[] data = new byte[131072];
			bool hasData = false;
			// Reading continues until Read returns a negative count; a count of zero still calls
			// ProcessBytes and keeps the loop going.
			do {
				try {
					count = Certificate.Read(data, 0, 131072);
				} catch (IOException ex) {
					throw new AppException(115, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeText(null, 1, 'õ', 279023687), AppException.GetMessage(ex), 778, 796));
				}
				if (count > 0) {
					hasData = true;
					literal.WriteBlock(data, count);
					if (sign) {
						try {
							// The hash receives exactly the bytes written to literal, in the same
							// chunks.
							CryptoHelpers2.ComputeHashChunk(hash, data, count);
						} catch (CryptographicException ex) {
							throw new AppException(ex);
						}
					}
				}
				this.ProcessBytes(count);
			} while (count >= 0);
			// Input that yields no bytes fails with 141 unless autoFlush is set.
			if (!autoFlush && !hasData) {
				throw new AppException(141, CryptoHelpers2.LookupTypeName(141));
			}
			// literal is flushed without the final flag, so the trailing entries can still be
			// written to output outside the literal.
			literal.FlushBuffer(false);
			this.WriteStageOne(ResponseParser.DecodeStringAlternate(4, 333564620, 'W'));
			if (sign) {
				message.SetText(ResponseParser.DecodeStringAlternate(5, 333564565, ')'));
				message.AppendText(ReadCompositeText());
				this.WriteStageOne(message.GetText());
				ByteBuffer6 packet = new ByteBuffer6();
				ItemList entries = new ItemList();
				// The second pass (false, true) uses the same hash, which now covers all of the
				// data, to build the entries written after it.
				this.HashChunks(hash, keys, entries, false, true);
				this.WriteEntries(entries);
				PayloadCodec.CopyAll(entries, packet);
				output.WriteBlock(packet.GetBytes(), packet.GetLength());
				this.WriteStageOne(TDS.Core.TDS_Token.DecodeCachedString(typeof(BulkTransferWriter2.ColumnMap), 4, 1094149641));
			}
			// Only the outermost layer receives FlushBuffer(true), once all layers have been
			// written.
			output.FlushBuffer(true);
			if (compress) {
				this.WriteStageOne(ResponseParser.DecodeStringFromTable(7, 851915757, 'L'));
			}
			if (encrypt) {
				this.WriteStageOne(MelmeTro.Formatters.toitalic.DecodeText(991508423, 'Ô', 0));
			}
		}

		/// <summary>
		/// Checks the cipher code, builds the session key and its entries, writes the entries to
		/// sink, and then keys cipher with that session key.
		/// </summary>
		private void WriteSegment(IOutputSink sink, BufferedCipherStream cipher)
		{
			byte algorithm = CryptoHelpers2.ParseTypeCode(ReadLinkedText());
			// The code must be nonzero and among the first 8 bytes of WideTable; otherwise this
			// throws error 125.
			if (algorithm == 0 || !CryptoHelpers2.ContainsByte(LookupTables2.WideTable, 8, algorithm)) {
				ByteBuffer6 error = new ByteBuffer6();
				error.SetText(ResponseParser.DecodeStringFromTable(1, 851906409, '7'));
				error.AppendText(ReadLinkedText());
				error.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.dayofyear), 5, 1094158635));
				throw new AppException(125, error.GetText());
			}
			ByteBuffer6 sessionKey = new ByteBuffer6();
			ItemList entries = new ItemList();
			BuildSessionKey(entries, sessionKey);
			this.WriteEntries(entries);
			ByteBuffer6 packet = new ByteBuffer6();
			PayloadCodec.CopyAll(entries, packet);
			sink.WriteBlock(packet.GetBytes(), packet.GetLength());
			// isClosed picks the same branch here as in Process, so each cast matches the stream
			// type created there.
			if (!isClosed) {
				((CfbStream)cipher).EncryptPacket(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm);
			} else {
				((EncryptedStream)cipher).InitializeEncryption(sessionKey.GetBytes(), sessionKey.GetLength(), algorithm);
			}
		}
	}
}
