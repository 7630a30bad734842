namespace DataAccess
{
	using System;
	using System.Collections;

	internal sealed partial class BlockCipherWriter : SocketTransfer
	{
		public String GetStatementText()
		{
			return (String)resultSet.ႭႳ;
		}

		public void ExecuteStatement(String statement)
		{
			PrefixBlock = new ByteBuffer4();
			resultSet.ႭႳ = (String)StringDecoder.CopyString(statement);
			if (execmodel.ExistsExecutor.ParseOrLength<String>(resultSet.ႭႳ, '\u0192', '\u01A6') != 0)
			{
				StringResultCursor cursor = new StringResultCursor(StringDecoder.CopyString(resultSet.ႭႳ));
				ByteBuffer4 entries = new ByteBuffer4();
				// Each token becomes one entry; the do/while always takes the first token before
				// Advance is consulted, so a statement that passes the check always yields at
				// least one entry.
				do
				{
					String option = null;
					String token = (String)cursor.ReadToken();
					bool prefixed = StringMatcher3.Matches<String, String>(token, MelmeTro.core.ConnectionOption.DecodeString(3, 1116017350, 5), '\u02EF', '\u028F');
					// A matched leading marker is stripped, and the fact that it was present is
					// kept as the flag written with tag 129.
					if (prefixed)
					{
						token = StringDecoder.SubstringFrom(token, 1);
					}
					int separator = IndexEncoder.IndexOfSequence<String, String>(token, ResponseParser.DecodeStringAlternate(8, 333515560, '\u00AC'), 268, 275);
					// Only the first separator splits: the text after it becomes the option value
					// and the text before it the name, so a value may itself contain the
					// separator.
					if (separator != -1)
					{
						option = StringDecoder.SubstringFrom(token, separator + 1);
						token = StringDecoder.Substring(token, 0, separator);
					}
					ByteBuffer4 entry = new ByteBuffer4();
					entry.WriteOctetString(StringUtil.ႠႠ(token));
					// The tag 128 field is written only when a separator was found; a token
					// without one carries just its name and flag.
					if (option != null)
					{
						entry.WriteTagged(StringUtil.ႠႠ(option), 128);
					}
					entry.WriteBoolean(prefixed, 129);
					entry.WrapSequence();
					entries.Append(entry);
				}
				while (cursor.Advance());
				entries.WrapSequence();
				// Block layout: cached bytes, a false flag, then the encoded entry list.
				// SuffixBlock in FlushOutput follows the same layout with keyBytes.
				PrefixBlock.WriteOctetString(CachedBytes);
				PrefixBlock.WriteBoolean(false);
				PrefixBlock.WriteOctetString(entries.ToArray());
				PrefixBlock.WrapSequence();
			}
		}

		internal void FlushOutput()
		{
			SuffixBlock = new ByteBuffer4();
			// A zero value leaves SuffixBlock empty, and WriteRecords uses that emptiness to
			// decide whether the keyBytes record is still passed on.
			if (resultSet.ႭႥ != 0)
			{
				ByteBuffer4 entry = new ByteBuffer4();
				entry.WriteInteger(resultSet.ႭႥ);
				entry.WriteOctetString(resultSet.ႭႤ);
				entry.WrapSequence();
				SuffixBlock.WriteOctetString(keyBytes);
				SuffixBlock.WriteBoolean(false);
				SuffixBlock.WriteOctetString(entry.ToArray());
				SuffixBlock.WrapSequence();
			}
		}

		public int GetRowCount2()
		{
			int count = resultSet.ႭႥ;
			return count;
		}

		public void SetSessionValue(int value)
		{
			resultSet.ႭႥ = value;
			// The bytes are reset before flushing so the suffix block never carries bytes left
			// from an earlier value.
			resultSet.ႭႤ = DataChannelBase.EmptyBytes;
			this.FlushOutput();
		}

		internal static String GetErrorMessage(int code)
		{
			switch (code)
			{
			case 0: return (string)DaemonDataSourceFactory.ResolveName('(', 5, 1485155164, typeof(MetadataProvider));
			case 1: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(12, 8, 675236970);
			case 2: return (string)ReturnValueCommand.DecodeTableEntry(1079328596, 14, 4, 9L);
			case 3: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504564, '\u00AF', 6);
			case 4: return (string)ResponseParser.DecodeStringAlternate(1, 333559548, '\u0006');
			case 5: return (string)DaemonDataSourceFactory.ResolveName('\u00B7', 3, 1485155155, typeof(nsoftware.IPWorks.EWebUpload));
			case 6: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(code, 0, 675237023);
			case 7: return (string)ReturnValueCommand.DecodeTableEntry(1079328582, 19, 5, 12L);
			case 8: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504605, 'f', 7);
			case 16: return (string)ResponseParser.DecodeStringAlternate(0, 333559445, '\u0002');
			case 17: return (string)DaemonDataSourceFactory.ResolveName('\u0013', 5, 1485155151, typeof(EvdeFen.Functions.STRTODATE));
			case 18: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(code, 3, 675236999);
			case 19: return (string)ReturnValueCommand.DecodeTableEntry(1079328608, 3, 1, 6L);
			case 20: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504613, '\u00E1', 0);
			case 21: return (string)ResponseParser.DecodeStringAlternate(0, 333559439, '"');
			case 32: return (string)DaemonDataSourceFactory.ResolveName('\u00A1', 2, 1485155245, typeof(ConversionException));
			case 33: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(5, 7, 675237052);
			case 34: return (string)ReturnValueCommand.DecodeTableEntry(1079328668, 11, 6, 11L);
			case 35: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504387, '/', 0);
			case 36: return (string)ResponseParser.DecodeStringAlternate(5, 333560134, 'E');
			case 48: return (string)DaemonDataSourceFactory.ResolveName('\u0089', 2, 1485155224, typeof(TdsPacketWriter));
			case 49: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675237035);
			case 50: return (string)ReturnValueCommand.DecodeTableEntry(1079328694, 5, 6, 14L);
			case 51: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504414, '\u00B4', 1);
			case 52: return (string)ResponseParser.DecodeStringAlternate(2, 333560161, '\u001C');
			case 53: return (string)DaemonDataSourceFactory.ResolveName('y', 4, 1485155327, typeof(MelmeTro.core.IDaemonDSFactory));
			case 54: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675237063);
			case 64: return (string)ReturnValueCommand.DecodeTableEntry(1079328682, 27, 5, 12L);
			case 65: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504402, '4', 4);
			case 66: return (string)ResponseParser.DecodeStringAlternate(7, 333560084, '\u00F1');
			case 67: return (string)DaemonDataSourceFactory.ResolveName('\u00AC', 4, 1485155288, typeof(StatementRouter));
			case 68: return (string)nsoftware.IPWorks.ECertMgr.Ⴍ(14, 2, 675237098);
			case 69: return (string)ReturnValueCommand.DecodeTableEntry(1079328705, 2, 5, 12L);
			case 80: return (string)MelmeTro.Formatters.toitalic.Ⴃ(991504437, 'm', 6);
			default: return (string)ResponseParser.DecodeStringAlternate(1, 333513043, '-');
			}
		}

		internal void WriteRecords(ByteBuffer4 records)
		{
			object value = null;
			// The loop has no bound; it ends only when reading record recordIndex throws
			// AppException, meaning the list is exhausted.
			for (int recordIndex = 0; ; recordIndex++)
			{
				byte[] name;
				byte[] data;
				try
				{
					ByteBuffer4 record = (ByteBuffer4)records.GetChild(recordIndex);
					name = record.GetChildContent(0);
					int fieldIndex = 1;
					// Field 1 is optional. value is not reset between records, so a record lacking
					// field 1 sees the previous record's value.
					try
					{
						value = record.GetChild(fieldIndex);
					}
					catch (AppException)
					{
					}
					// A field holding exactly one element is taken as a marker, and the data is
					// read from the next field.
					if (value != null && ((ByteBuffer4)value).GetLength() == 1)
					{
						try
						{
							value = record.GetChild(fieldIndex = fieldIndex + 1);
						}
						catch (AppException)
						{
						}
					}
					data = (value is ByteBuffer4) ? record.GetChildContent(fieldIndex) : DataChannelBase.EmptyBytes;
				}
				catch (AppException)
				{
					return;
				}
				try
				{
					if (ByteBuffer7.ContentEquals(name, keyBytes))
					{
						((ByteBuffer4)value).ReadHeader();
						resultSet.ႭႤ = (value as ByteBuffer4).GetChildContent(1);
						// The key record only updates the result bytes while a suffix block is
						// pending; otherwise it is also listed like any other record.
						if (SuffixBlock.GetLength() != 0)
						{
							continue;
						}
					}
					// Names and data are appended as a pair so the two lists stay index-aligned.
					Cursors.AppendItem(name);
					Counters.AppendItem(data);
				}
				catch (AppException)
				{
				}
			}
		}

		private void AppendRows(int messageType, ByteBuffer4 values, int messageId)
		{
			try
			{
				NextMonthRange2.ClearList<ArrayList>(resultSet.Ⴄ, '\u0331', 832);
				// The loop ends when reading past the last value throws; the catch also stops the
				// rows gathered so far from being lost.
				for (int index = 0; ; index++)
				{
					String text = this.DecodeText(values.GetChildContent(index));
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(resultSet.Ⴄ, new Identifier(text), 511, 462);
					// Only message type 115 is relayed, and the second relay also needs the
					// resultSet flag set.
					if (messageType == 115)
					{
						RelaySearchResultReference(messageId, text);
						if (resultSet.Ⴐ)
						{
							RelaySearchResult(messageId, text);
						}
					}
				}
			}
			catch (AppException)
			{
			}
		}

		public byte[] ReadBlock(DataSession session, bool useQuote)
		{
			Object data;
			// When a header separator is present, the target is opened and the session rebound to
			// this writer before its data is read.
			if (session.GetHeaderSeparator() != null)
			{
				data = this.OpenTarget(session.GetHeaderSeparator());
				session.SetData(data as byte[]);
				session.SetProvider(this);
			}
			Array result;
			if (useQuote)
			{
				result = session.GetQuoteString();
			}
			else
			{
				result = session.GetParsedData();
			}
			return (byte[])result;
		}

		public String DecodeText(byte[] bytes)
		{
			// Versions below 3 use the default decoding; 3 and above use UTF-8.
			if (resultSet.Ⴀ < 3)
			{
				return (String)StringDecoder.DecodeDefault(bytes);
			}
			return (String)StringDecoder.BytesToUtf8(bytes);
		}
	}
}
