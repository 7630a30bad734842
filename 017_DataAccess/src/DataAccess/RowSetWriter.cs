/*
 * Passes a stream of events through to the base writer, encrypting the sections that match a
 * configured list of rows. WriteReport stores the sinks, key material and row list, resets the
 * per-run state and connects the source. Each event then reaches RaiseEvent, which finds the
 * matching row, opens a section through BeginEncryption, sends events either to the cipher or to
 * the base writer, and closes the section through EndEncryption once ColumnsClosed has seen every
 * expected name. The fields dataLength, isEncrypted and infoIndex carry the open section from one
 * event to the next. completedRows records finished rows so that FlushSession can fail on a row
 * that never closed.
 */
using System;

namespace DataAccess {

	internal sealed class RowSetWriter : EncryptDataInfoSink {
		#region Report

		private EncryptDataInfoSink source;
		private ItemList rows;
		private ByteWriter keyWriter;
		/// <summary>
		/// When non-null, the section key is wrapped through an RsaSession. When null, a key must
		/// already be in keyWriter.
		/// </summary>
		private ConnectionDescriptor descriptor;
		/// <summary>
		/// One flag per row, set to 1 when that row's section closes.
		/// </summary>
		private ObjectFormatter completedRows;
		private ByteBuffer6 footerText;
		/// <summary>
		/// Statistics holds the ForwardOptionOne text; SendQueue and ReceiveQueue receive rendered
		/// key text and data names.
		/// </summary>
		private MelmeTro.core.SmpWriter.SmpBuffers buffers;

		/// <summary>
		/// The last two arguments become the send and receive queues that BeginEncryption fills.
		/// inputBuffer, Statistics and footerText are not cleared here, so values set through
		/// Reset, ForwardOptionOne and AddFooterText carry over between runs.
		/// </summary>
		public void WriteReport(EncryptDataInfoSink a, ItemList b, ByteWriter c, ConnectionDescriptor d, ObjectFormatter e, ObjectFormatter f) {
			((OptionParser)this).ForwardOptionTwo(MelmeTro.core.ConnectionOption.DecodeString(15, 1116070606, 0));
			((OptionParser)this).ForwardOptionTwo(ReadStringOption(MelmeTro.Formatters.toitalic.DecodeString(991510219, 'Ñ', 2), ((FileSession)this).GetPathText()));
			source = a;
			rows = b;
			keyWriter = c;
			descriptor = d;
			buffers.ReceiveQueue = f;
			buffers.SendQueue = e;
			// -1 means no row is selected; after this point only RaiseEvent changes these three
			// values.
			dataLength = -1;
			isEncrypted = false;
			infoIndex = -1;
			int size = rows.CountItems();
			completedRows.Reset();
			f.Reset();
			e.Reset();
			// Every flag starts at zero, so any row that is not closed during this run makes
			// FlushSession throw.
			completedRows.ResetTo(size);
			infoBuffer.Clear();
			outputBuffer.Clear();

			for (int i = 0; i < completedRows.ReadSize(); i++) {
				completedRows.WriteOffset(i, 0);
			}

			ByteBuffer6 names = new ByteBuffer6();

			// Joins the row texts with a separator; an empty row list gets a fixed text instead.
			for (int i = 0; i < rows.CountItems(); i++) {
				CacheStatement2 current = (CacheStatement2)rows.GetValueAt(i);

				if (names.GetLength() > 0) {
					names.AppendText(nsoftware.IPWorks.ECertMgr.DecodeText(5, 8, 675265666));
				}

				names.AppendText(current.GetText());
			}

			if (rows.CountItems() == 0) {
				names.AppendText(ResponseParser.DecodeStringAlternate(6, 333515558, 'ä'));
			}

			ReadValue2(names.GetText());
			((QueryExecutor4)this).SetPosition(2);
			this.ForwardIntPair(0, 0);
			((FileSession)this).ConnectSource();
			this.ForwardIntPair(100, 0);
			((OptionParser)this).ForwardOptionTwo(ResponseParser.DecodeStringFromTable(4, 851903541, '§'));
			// Emits what OnFailure collected and clears it, so the next run starts with an empty
			// outputBuffer.
			FlushOutput();
		}
		#endregion
		#region Encryption

		private void FlushOutput() {
			((OptionParser)this).ParseEntries(nsoftware.IPWorks.ECertMgr.DecodeText(14, 8, 675241766));
			((OptionParser)this).ParseEntries(outputBuffer.GetText());
			outputBuffer.Clear();
		}

		/// <summary>
		/// Splits each row's text into names and returns the first row that has a name ordinally
		/// equal to a, or -1. When two rows share a name, the earlier row wins.
		/// </summary>
		private int FindRowIndex(string a) {
			for (int i = 0; i < rows.CountItems(); i++) {
				CacheStatement2 row = (CacheStatement2)rows.GetValueAt(i);
				ObjectFormatter names = new ObjectFormatter();

				ApplyMappedValue(row.GetText(), nsoftware.IPWorks.ECertMgr.DecodeText(1, 2, 675265672), names);

				for (int j = 0; j < names.ReadSize(); j++) {
					if (CompareOrdinal(names.FormatValue(j), a) == 0)
						return i;
				}
			}

			return -1;
		}

		protected internal override void RaiseEvent(int a, string b, string c, string d, string e) {
			this.ForwardLongValue(StringDecoder.EncodeToBytesRaw(b).Length, 0);

			object current = GetNameText();
			int inner = -1;
			int qty = 0;
			string name = null;
			// A row lookup happens only when a current name exists and reports itself finished.
			bool found = current != null && ((QueryExecutor3)current).IsFinished();

			if (found) {
				name = GetBaseText();
				inner = FindRowIndex(name);

				if (inner != -1) {
					// The row's position becomes infoIndex. With 0, the matched start and end
					// events are themselves encrypted. With 1, they stay in clear and only the
					// events between them are encrypted.
					qty = ((CacheStatement2)rows.GetValueAt(inner)).GetPosition();
				}
			}

			bool raised = false;

			if (a == 1 && found) {
				if (isEncrypted) {
					// A repeated start for the open row is accepted without restarting. A start
					// for any other row, including an unmatched -1, throws 610.
					if (dataLength != inner)
						throw new AppException(610, nsoftware.IPWorks.ECertMgr.DecodeText(8, 5, 675241803));
				} else {
					isEncrypted = true;
					dataLength = inner;
					infoIndex = qty;

					// With position 1, the start event reaches the base writer before
					// BeginEncryption writes its header. raised stops it from being passed a
					// second time at the end.
					if (infoIndex == 1) {
						base.RaiseEvent(a, b, c, d, e);
						raised = true;
					}

					((OptionParser)this).ForwardOptionTwo(ReadStringOption(MelmeTro.core.ConnectionOption.DecodeString(a, 1116070677, 5), name));
					BeginEncryption();
				}
			}

			bool encrypt = false;

			// Example: with infoIndex 1, a found type 1 or type 2 event gives encrypt false, while
			// an unrelated event gives true. Any infoIndex other than 0 or 1 encrypts nothing.
			if (isEncrypted) {
				if (infoIndex == 0) {
					encrypt = true;
				} else if (infoIndex == 1) {
					encrypt = !found || (a != 1 && a != 2);
				}
			}

			if (encrypt) {
				SendToCipher(b);
			}

			// Collects the names of closing events until ColumnsClosed accepts them as a full set.
			if (a == 2 && found) {
				if (infoBuffer.GetLength() > 0)
					infoBuffer.AppendText(nsoftware.IPWorks.ECertMgr.DecodeText(a, 5, 675265679));

				infoBuffer.AppendText(name);

				// infoIndex is not reset here. It is only read while isEncrypted is true and is
				// reassigned at the next start.
				if (ColumnsClosed()) {
					infoBuffer.Clear();

					if (dataLength != -1)
						completedRows.WriteOffset(dataLength, 1);

					EndEncryption();
					((OptionParser)this).ForwardOptionTwo(ReadStringOption(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.SingleDifference), 8, 1094151902), name));
					dataLength = -1;
					isEncrypted = false;
				}
			}

			// With position 1, the closing event passes through here after EndEncryption, so it
			// follows the encrypted data.
			if (!encrypt && !raised) {
				base.RaiseEvent(a, b, c, d, e);
			}
		}

		/// <summary>
		/// Matches a against four names to pick a bit size, with 256 as the default. It divides by
		/// 8 (256 gives 32, 64 gives 8) and writes that count into b through
		/// RecordWriter6.WriteIntValue after flushing b.
		/// </summary>
		private void WriteKeyBytes(string a, ByteWriter b) {
			int size = 0;

			if (OptionParser.MatchOption(a, DaemonDataSourceFactory.ResolveName('Ò', 5, 1485173710, typeof(DialectDbFactory2)))) {
				size = 128;
			} else if (OptionParser.MatchOption(a, DaemonDataSourceFactory.ResolveName('X', 8, 1485158967, typeof(EvdeFen.Functions.SIGN)))) {
				size = 64;
			} else if (OptionParser.MatchOption(a, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'K', 278943621))) {
				size = 192;
			} else if (OptionParser.MatchOption(a, MelmeTro.core.ConnectionOption.DecodeString(0, 1116070565, 0))) {
				size = 192;
			} else {
				size = 256;
			}

			size /= 8;

			ByteBuffer6 data = new ByteBuffer6();
			b.Flush();
			RecordWriter6.WriteIntValue(data, size);
			b.WriteSegment(data.GetBytes(), data.GetLength());
		}

		private void BeginEncryption() {
			CacheStatement2 row = null;

			source.SetOutputName(ResponseParser.DecodeStringAlternate(7, 333513045, 'T'));

			if (dataLength != -1) {
				row = (CacheStatement2)rows.GetValueAt(dataLength);
			}

			string keyName = source.GetKeyName();
			ByteBuffer6 keyXml = new ByteBuffer6();
			encryptionState.LoadRecord();

			// A section opened without a matched row gets a fixed name and no Sql text.
			if (dataLength == -1) {
				encryptionState.Names.SetText(ResponseParser.DecodeStringAlternate(2, 333513040, '*'));
			} else {
				encryptionState.Names.SetText(row.GetName());
				encryptionState.Sql.SetText(row.GetSuffix());
			}

			ByteWriter key = null;
			ByteWriter generatedKey = new ByteWriter();

			// A key already held in keyWriter takes priority. The generated bytes are used only
			// when keyWriter is empty and a descriptor exists.
			if (keyWriter.ReadCount() > 0) {
				key = keyWriter;
			} else if (descriptor != null) {
				((OptionParser)this).ForwardOptionTwo(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'Y', 279025017));
				WriteKeyBytes(keyName, generatedKey);
				key = generatedKey;
			}

			// The key bytes are passed to an RsaSession together with the compression flag,
			// issuer, key length and optional tag. The encrypted result is rendered into keyXml
			// along with the reference, the row name and the option texts.
			if (descriptor != null) {
				((OptionParser)this).ForwardOptionTwo(TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherTransform4), 5, 1094151796));
				((OptionParser)this).ForwardOptionTwo(ReadStringOption(nsoftware.IPWorks.ECertMgr.DecodeText(5, 4, 675241472), source.IsCompressed() ? nsoftware.IPWorks.ECertMgr.DecodeText(9, 0, 675263342) : MelmeTro.core.MIMEPart.DecodeString(null, 2, 'Ñ', 278968236)));

				ByteBuffer6 cipherValue = new ByteBuffer6();
				RsaSession rsa = new RsaSession(null, new object());
				rsa.SetLocalKey(descriptor);
				rsa.SetStatusBit(source.IsCompressed());
				rsa.SetMessage(key.ReadBytes());

				// Without ForwardOptionOne or Reset text, fixed defaults are used for the issuer
				// and the key length.
				if (buffers.Statistics.GetLength() > 0) {
					rsa.SetIssuer(buffers.Statistics.GetText());
				} else {
					rsa.SetIssuer(ReturnValueCommand.DecodeTableEntry(1079448485, 22, 6, 6L));
				}

				if (inputBuffer.GetLength() > 0) {
					rsa.SetKeyLength(base.SetValue(inputBuffer.GetText()));
				} else {
					rsa.SetKeyLength(base.SetValue(ReturnValueCommand.DecodeTableEntry(1079448483, 24, 0, 3L)));
				}

				if (footerText.GetLength() > 0) {
					rsa.SetTag(footerText.GetText());
				}

				rsa.ProcessKeyExchange();
				ByteWriter encryptedKey = new ByteWriter();
				encryptedKey.WriteFrame(rsa.GetEncryptedKey());
				// The encrypted key is framed, transformed and then decoded to the text stored in
				// both cipherValue and keyState.Query.
				cipherValue.SetText(StringDecoder.DecodeAll(StringDecoder.TransformBytes(encryptedKey.ReadBytes(), false)));

				((OptionParser)this).ForwardOptionTwo(ResponseParser.DecodeStringFromTable(0, 851905361, '\u00AD'));
				((OptionParser)this).ParseEntries(ReadStringOption(DaemonDataSourceFactory.ResolveName('·', 1, 1485159018, typeof(NativeApi.FetchRowDelegate)), cipherValue.GetText()));

				QueryState keyState = new QueryState();
				keyState.Enabled = true;

				if (((DataChannelBase)this).GetValueLength(source.GetEncryptedData()) > 0) {
					keyState.Inner.Reference.SetText(source.GetEncryptedData());
				}

				if (dataLength != -1 && ((DataChannelBase)this).GetValueLength(row.GetName()) > 0) {
					keyState.Items.Add(row.GetName());
				}

				keyState.Keys2.SetText(source.IsCompressed() ? ResponseParser.DecodeStringFromTable(3, 851903842, 'f') : MelmeTro.Formatters.toitalic.DecodeString(991510048, 'Â', 8));

				if (inputBuffer.GetLength() > 0) {
					ByteBuffer6 options = new ByteBuffer6();
					ParseProxyOptions(inputBuffer.GetText(), options);
					keyState.Values2.SetText(options.GetText());
				}

				if (buffers.Statistics.GetLength() > 0) {
					ByteBuffer6 options = new ByteBuffer6();
					OptionParser.ParseDriverOption(buffers.Statistics.GetText(), options);
					keyState.Tail.SetText(options.GetText());
				}

				if (footerText.GetLength() > 0) {
					ByteBuffer6 encoded = new ByteBuffer6();
					RecordWriter6.WriteEncodedString(footerText.GetText(), encoded);
					keyState.Extra.Clear();
					keyState.Extra.Write(encoded.GetBytes(), encoded.GetLength());
				}

				keyState.Query.SetText(cipherValue.GetText());
				keyState.Render(keyXml);

				((OptionParser)this).ForwardOptionTwo(TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyAlgorithmBase), 6, 1094151743));
				((OptionParser)this).ParseEntries(ReadStringOption(nsoftware.IPWorks.ECertMgr.DecodeText(14, 3, 675241508), keyXml.GetText()));

				// When the source has a data name, the key text and that name are queued to the
				// sinks. Otherwise the key text is embedded in the section header.
				if (((DataChannelBase)this).GetValueLength(source.GetDataName()) != 0) {
					buffers.SendQueue.WriteName(keyXml.GetText());
					buffers.ReceiveQueue.WriteName(source.GetDataName());
				} else {
					encryptionState.Inner.KeyText.SetText(keyXml.GetText());
				}
			} else {
				// Without a descriptor nothing is generated, so an empty keyWriter throws 612.
				if (keyWriter.ReadCount() == 0)
					throw new AppException(612, DaemonDataSourceFactory.ResolveName('q', 8, 1485159004, typeof(ErrorTable)));

				key = keyWriter;

				if (((DataChannelBase)this).GetValueLength(source.GetEncryptedData()) > 0) {
					encryptionState.Inner.Reference.SetText(source.GetEncryptedData());
				}
			}

			ParseHostOptions(keyName, encryptionState.Keys2);
			ParseEncryptionOption(infoIndex, encryptionState.Columns);
			encryptionState.Enabled = false;

			// The header goes out through OnFailure before keyInfo.Start, so it precedes any
			// cipher output.
			ByteBuffer6 header = new ByteBuffer6();
			encryptionState.AppendTo(header);
			OnFailure(0, header.GetText());
			keyInfo.Start(this, key, keyName);
		}

		private void SendToCipher(string a) {
			keyInfo.Write(a);
		}

		private void EndEncryption() {
			ByteBuffer6 data = new ByteBuffer6();
			// The cipher is finished before the column trailer is appended, so the trailer follows
			// the last encrypted data.
			keyInfo.Finish();
			encryptionState.AppendColumns(data);
			OnFailure(0, data.GetText());
		}

		/// <summary>
		/// Returns true when the marker text has been collected or no row is selected. Otherwise
		/// the collected names must cover each of the row's names exactly once in count. Example:
		/// if the row has names x and y, closing x then y returns true, while closing x twice gives
		/// two entries but leaves y unseen and returns false.
		/// </summary>
		private bool ColumnsClosed() {
			if (infoBuffer.Contains(ResponseParser.DecodeStringAlternate(3, 333515555, 'í')) || dataLength == -1)
				return true;

			ObjectFormatter closed = new ObjectFormatter();
			ObjectFormatter expected = new ObjectFormatter();
			ObjectFormatter seen = new ObjectFormatter();

			CacheStatement2 row = (CacheStatement2)rows.GetValueAt(dataLength);

			ApplyMappedValue(infoBuffer.GetText(), nsoftware.IPWorks.ECertMgr.DecodeText(5, 2, 675265672), closed);

			ApplyMappedValue(row.GetText(), nsoftware.IPWorks.ECertMgr.DecodeText(1, 7, 675265677), expected);

			if (expected.ReadSize() != closed.ReadSize())
				return false;

			seen.ResetTo(expected.ReadSize());

			for (int i = 0; i < seen.ReadSize(); i++)
				seen.WriteOffset(i, 0);

			for (int i = 0; i < closed.ReadSize(); i++) {
				// WriteLabel yields the matching index or -1. An unknown name counts toward the
				// size check but marks nothing, so it makes the result false.
				int inner = expected.WriteLabel(closed.FormatValue(i));
				if (inner != -1) {
					seen.WriteOffset(inner, 1);
				}
			}

			for (int i = 0; i < seen.ReadSize(); i++) {
				if (seen.FormatSafe(i) == 0)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Only the first unclosed row is reported, with error 610 and that row's text. The base
		/// flush runs only when every row closed.
		/// </summary>
		protected internal override void FlushSession() {
			for (int i = 0; i < completedRows.ReadSize(); i++) {
				if (completedRows.FormatSafe(i) != 0)
					continue;

				CacheStatement2 row = (CacheStatement2)rows.GetValueAt(i);
				throw new AppException(610, ReadStringOption(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CountMinSketch), 7, 1094152152), row.GetText()));
			}
			base.FlushSession();
		}

		protected internal override void OnFailure(int a, string b) {
			// Output is copied into outputBuffer only when a target exists in mode 3, and it is
			// still passed to the base in every case.
			if (((OptionParser)this).GetTarget() != null && ((OptionParser)this).GetTarget().GetMode() == 3) {
				outputBuffer.AppendText(b);
			}
			base.OnFailure(a, b);
		}

		/// <summary>
		/// These three setters are read when BeginEncryption runs. A value set while a section is
		/// open therefore applies only to sections opened later.
		/// </summary>
		public void Reset(string a) {
			inputBuffer.SetText(a);
		}
		public void ForwardOptionOne(string a) {
			buffers.Statistics.SetText(a);
		}
		public void AddFooterText(string a) {
			footerText.SetText(a);
		}

		#endregion

		internal static System.Exception GetInnerException<T0>(T0 exception, int key1, int key2) where T0 : System.Exception
		{
			// The result is null when the exception wraps nothing.
			return exception.InnerException;
		}
	}
}
