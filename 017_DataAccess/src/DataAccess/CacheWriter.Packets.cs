/*
 * Turns the Certificate data and the session list into one serialized record and writes it to
 * state.Ⴅ. WriteUpdate copies the certificate through WriteLinesWithCr into a ServerSession2, and
 * AppendSessionDigests hashes it for each session that has a dispatch. Only the mode-2 envelopes
 * are kept, and they are serialized together with the fields, text and name. AppendCipherStream
 * uses AppendKeyRecords to wrap a list of entries in an encrypted stream that is preceded by key
 * records. FindSession looks up a session by entry name, and every failure is raised as an
 * AppException with a numeric code.
 */
using System.Collections;
using System.Security.Cryptography;
namespace DataAccess
{
  using System.IO;

  sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource
	{
		private void WriteUpdate()
		{
			// source keeps the raw certificate bytes, and they are reused later for the text
			// field, so this buffer is never cleared.
			ByteBuffer6 source = new ByteBuffer6();
			ByteBuffer6 encoded = new ByteBuffer6();
			ByteBuffer6 scratch = new ByteBuffer6();

			ServerSession2 session = new ServerSession2();
			CopyStream(Certificate, source);
			CryptoHelpers2.WriteLinesWithCr(source.GetBytes(), source.GetLength(), scratch);

			CryptoHelpers2.CopyBuffer(scratch, encoded);
			// The empty branch means the exception is thrown only when autoFlush is false and the
			// encoded buffer is empty; with autoFlush set, an empty payload goes through.
			if (autoFlush || encoded.GetLength() > 0)
			{ }
			else
			{
				throw new AppException(141, CryptoHelpers2.LookupTypeName(141));
			}

			session.WriteBytes(encoded.GetBytes(), encoded.GetLength());
			// The mode is set before AppendSessionDigests because that method passes
			// message.GetMode() to the hash step.
			session.SetMode(116);

			ItemList selected = new ItemList();
			ItemList envelopes = new ItemList();
			// envelopes receives the session itself first, and then header and digest entries for
			// each dispatching session.
			this.AppendSessionDigests(session, envelopes);

			for (int i = 0; i < envelopes.CountItems(); i++)
			{
				Envelope2 envelope = (Envelope2)envelopes.GetValueAt(i);
				// Only envelopes that report mode 2 go into selected, which becomes the blob
				// field.
				if (envelope.GetMode() == 2)
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(selected, envelope, 469, 484);
				}
			}

			PagedStreamBuffer writer = new PagedStreamBuffer();
			ByteBuffer6 fSegList = new ByteBuffer6();
			ByteBuffer6 allSeg = new ByteBuffer6();
			// The order is fixed: the fields are written, the position is set to 6, then text,
			// name and blob follow, and SerializeRecord collects all of it into allSeg.
			this.WriteFields(writer);

			writer.SetPosition(6);

			CryptoHelpers2.WriteSlice(fSegList, source.GetBytes(), 0, source.GetLength());

			writer.WriteText(fSegList.GetText());
			writer.WriteName(this.ReadCompositeText());

			// scratch is cleared so the blob holds only the selected envelopes and not the encoded
			// certificate left from before.
			scratch.Clear();
			PayloadCodec.CopyAll(selected, scratch);
			writer.WriteBlob(scratch.GetBytes(), scratch.GetLength());

			writer.SerializeRecord(allSeg);
			try
			{
				state.Ⴅ.ႤႣ(allSeg.GetBytes(), 0, allSeg.GetLength());
			}
			catch (IOException ex)
			{
				// An IOException is rethrown as AppException code 116, and the original exception
				// message is appended to the text.
				ByteBuffer6 message = new ByteBuffer6();
				message.AppendText(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '¿', 279023683));
				message.AppendText(AppException.GetMessage(ex));
				throw new AppException(ex, 116, message.GetText());
			}
		}

		private void AppendSessionDigests(ServerSession2 message, ItemList envelopes)
		{
			// The type byte is checked against ShortTable with count 7, and any other value fails
			// with code 126, with the read text in the message.
			byte fSegType = CryptoHelpers2.ParseStatusCode(this.ReadCompositeText());

			if (!CryptoHelpers2.ContainsByte(LookupTables2.ShortTable, 7, fSegType))
			{
				ByteBuffer6 error = new ByteBuffer6();
				error.AppendText(ReturnValueCommand.DecodeTableEntry(1079314346, 0, 6, 1L));
				error.AppendText(this.ReadCompositeText());
				error.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha1KeyedHash), 3, 1094158637));
				throw new AppException(126, error.GetText());
			}

			ItemList sessions = (ItemList)state.Ⴀ;
			int digestCount = 0;
			// message is added before any insertion, so it starts as envelope 0.
			MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(envelopes, message, 166, 151);

			for (int pos = 0; pos < sessions.CountItems(); pos++)
			{
				Session dec = (Session)sessions.GetValueAt(pos);
				// Sessions without a dispatch are skipped and do not count toward digestCount.
				if (!dec.HasDispatch())
				{
					continue;
				}

				ChannelState header = new ChannelState();
				dec.WriteByte(fSegType, header, HashAlgorithm);

				System.Security.Cryptography.HashAlgorithm alg = CryptoHelpers2.CreateHashAlgorithm(fSegType) as System.Security.Cryptography.HashAlgorithm;
				try
				{
					CryptoHelpers2.ComputeHashChunk(alg, message.GetHeaderSeparator(), message.GetMode());
				}
				catch (CryptographicException ex)
				{
					throw new AppException(ex);
				}

				HandshakeSession2 digest = new HandshakeSession2();
				dec.SetListener(this);
				dec.ComputeHash(alg, fSegType, digest, HashAlgorithm);
				digestCount++;

				// Mode-4 entries are cast to ChannelState and marked ready. At the first mode-11
				// entry X, digest goes in at m+1 and header at m, which gives header, X, digest.
				// If no mode-11 entry exists, neither is added.
				for (int m = 0; m < envelopes.CountItems(); m++)
				{
					Envelope2 entry = (Envelope2)envelopes.GetValueAt(m);
					if (entry.GetMode() == 4)
					{
						((ChannelState)entry).SetReady(true);
					}
					else if (entry.GetMode() == 11)
					{
						envelopes.InsertItem(digest, m + 1);
						envelopes.InsertItem(header, m);
						break;
					}
				}
			}

			// The method fails with code 120 when no session had a dispatch.
			if (digestCount == 0)
			{
				throw new AppException(120, DaemonDataSourceFactory.ResolveName('\u001B', 2, 1485157192, typeof(MelmeTro.core.JsonStreamCore)));
			}
		}

		private void AppendCipherStream(ItemList entries)
		{
			byte tmpFEncType = CryptoHelpers2.ParseTypeCode(this.ReadLinkedText());

			// A type code of 0 leaves entries unchanged.
			if (tmpFEncType == 0)
			{
				return;
			}

			if (!CryptoHelpers2.ContainsByte(LookupTables2.WideTable, 8, tmpFEncType))
			{
				ByteBuffer6 error = new ByteBuffer6();
				error.AppendText(ResponseParser.DecodeStringFromTable(7, 851906415, 'Ý'));
				error.AppendText(this.ReadLinkedText());
				error.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.SelectStatement.SourceMap.SourceNode), 8, 1094158630));
				throw new AppException(125, error.GetText());
			}

			// The current entries are copied into segBody and the list is cleared, so the list
			// then holds only key records plus one stream object.
			ByteBuffer6 segBody = new ByteBuffer6();
			PayloadCodec.CopyAll(entries, segBody);
			NextMonthRange2.ClearList<ArrayList>(entries, 'ǘ', 425);

			ByteBuffer6 buf = new ByteBuffer6();
			this.AppendKeyRecords(entries, buf);

			// isClosed chooses EncryptedStream, otherwise CfbStream; both take the key buffer and
			// the copied body.
			if (this.isClosed)
			{
				EncryptedStream dc = new EncryptedStream();
				dc.WriteHeaderAndData(buf.GetBytes(), buf.GetLength(), tmpFEncType, segBody.GetBytes(), segBody.GetLength());

				MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(entries, dc, 913, 928);
			}
			else
			{
				CfbStream f = new CfbStream();
				f.EncryptFinal(buf.GetBytes(), buf.GetLength(), tmpFEncType, segBody.GetBytes(), segBody.GetLength());

				entries.Add(f);
			}
		}

		/// <summary>
		/// When ReadCloneText gives a value, one EncryptedPayload record is used. Otherwise the key
		/// length in bytes (the count divided by 8) leads keyBuffer, and each session with an
		/// active context or a dispatch gets a record. If no session gets one, it fails with 123.
		/// </summary>
		private void AppendKeyRecords(ItemList entries, ByteBuffer6 keyBuffer)
		{
			byte keyType = CryptoHelpers2.ParseTypeCode(this.ReadLinkedText());

			if (!CryptoHelpers2.IsNonEmptyString(this.ReadCloneText()))
			{
				EncryptedPayload payload = new EncryptedPayload();
				payload.SetFlags(keyType);
				payload.EncryptInto(this.ReadCloneText(), keyBuffer);
				MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(entries, payload, 612, 597);
				return;
			}

			// For example, if GetUtf8ByteCount returns 256, keyLength is 32.
			int keyLength = CryptoHelpers2.GetUtf8ByteCount(keyType) / 8;
			// The cleared buffer starts with the key length, and the same bytes are written into
			// every channel record.
			keyBuffer.Clear();
			CryptoHelpers2.WriteInt32Value(keyBuffer, keyLength);

			ItemList sessions = items;
			int recordCount = 0;
			for (int col = 0; col < sessions.CountItems(); col++)
			{
				Session f = (Session)sessions.GetValueAt(col);
				if (f.HasActiveContext() || f.HasDispatch())
				{
					recordCount++;
					SecureChannel2 channel = new SecureChannel2();
					channel.SetSelector(keyType);
					channel.WriteTertiaryBytes(keyBuffer.GetBytes(), keyBuffer.GetLength());
					f.WriteRecordField(channel, HashAlgorithm);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(entries, channel, 952, 905);
				}
			}

			if (recordCount == 0)
			{
				throw new AppException(123, ResponseParser.DecodeStringFromTable(0, 851915376, '.'));
			}
		}

		private Session FindSession(string EKName)
		{
			// The first pass returns the first session that has an EKName entry and a non-null
			// context.
			ItemList keys = (ItemList)CurrentKey;

			for (int t = 0; t < keys.CountItems(); t++)
			{
				Session temp = (Session)keys.GetValueAt(t);
				if (temp.HasEntry(EKName) && temp.GetContext() != null)
				{
					return temp;
				}
			}

			// buf is never cleared, so each GetOsMajorVersion text is appended to the earlier ones
			// and the wildcard test sees the whole concatenation.
			ByteBuffer6 buf = new ByteBuffer6();
			for (int x = 0; x < keys.CountItems(); x++)
			{
				Session temp = (Session)keys.GetValueAt(x);
				buf.AppendText(temp.GetOsMajorVersion());
				if (!buf.MatchesWildcard(ResponseParser.DecodeStringFromTable(4, 851956684, 'ª')))
				{
					continue;
				}

				Session match = temp.FindContext(EKName) as Session;
				if (match != null && match.GetContext() != null)
				{
					return match;
				}
			}

			// null is returned when neither pass finds a session with a context.
			return null;
		}
	}
}
