/*
 * FileTransfer's state members pour text into a shared buffer, keep status flags on the context
 * object and read items from the FirstChild list. ReadContent and AppendText both append to
 * buffer, compacting it first only while context.IsComplete is false, and then move
 * context.Position forward by the amount added. The path and label setters call CopyBuffer and
 * then OR a bit into the context.Buffer entry for each character of the new value. Initialize
 * fixes the order of loading, flag setting, appending, flushing and validation.
 */
using System;
using System.IO;
using System.Text;

namespace DataAccess
{
	internal partial class FileTransfer : DataChannelBase
	{
		/// <summary>
		/// Opens the file at path as a FileBuffer, parses its header and reads it as text in chunks
		/// of up to 10000 characters; an IOException is rethrown wrapped in an AppException with
		/// code 303.
		/// </summary>
		public void ReadContent(string path)
		{
			ByteStream stream = null;
			TextReader reader = null;
			context.Label = ResponseParser.DecodeStringAlternate(7, 333513045, 'ñ');
			try
			{
				stream = new FileBuffer(path);
				this.ParseHeaderPacket(stream);
				SetServerName(fieldValue);
				// The reader is opened with the server name that was set on the line above.
				reader = NetworkUtilities.OpenTextReader((ByteStream)(Stream)new BufferedStreamWrapper(stream), this.GetServerName());
				char[] chars = new char[10000];
				int count;
				// The loop ends once a read returns zero or less.
				while ((count = nsoftware.IPWorksEncrypt.EPBKDF.ReadChars<TextReader>(reader, chars, 0, chars.Length, 'Ǖ', 416)) > 0)
				{
					// While IsComplete is false the buffer is compacted before each chunk;
					// otherwise the chunk is appended directly.
					if (!context.IsComplete)
					{
						this.CompactBuffer();
						SocketConnectionBase.AppendChars(buffer, chars, 0, count, 1014, 937);
					}
					else
					{
						SocketConnectionBase.AppendChars(buffer, chars, 0, count, 786, 845);
					}
					// Position grows by the chunk size, so Position 20 plus a full chunk of 10000
					// gives 10020.
					this.Advance(context.Position + count);
					// When IsUnsigned is set, ThrowPendingError is called after every chunk rather
					// than once at the end.
					if (context.IsUnsigned)
					{
						this.ThrowPendingError();
					}
				}
				// Validation runs only when a PrimarySession exists.
				if (PrimarySession != null)
				{
					this.ValidateInput(ResponseParser.DecodeStringAlternate(8, 333515560, '{'));
				}
			}
			catch (IOException ex)
			{
				throw new AppException(ex, 303, QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079326583, 26, 7, 3L), AppException.GetMessage(ex), 608, 630));
			}
			finally
			{
				// Closing the reader comes first, and the stream is closed directly only when no
				// reader was created; close errors are swallowed so they cannot replace an
				// exception already in flight.
				if (reader != null)
				{
					try
					{
						MelmeTro.Formatters.urldecode.CloseReader<TextReader>(reader, 821, 801);
					}
					catch (IOException)
					{
					}
				}
				else if (stream != null)
				{
					try
					{
						stream.CloseStream();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		public virtual void ResetState()
		{
			this.LoadRecord();
		}

		public void NotifyChanged(string path)
		{
			ResultLoader loader = new ResultLoader();
			loader.Load(this, path);
		}

		public bool CanHandle(string value)
		{
			bool result = this.TryResolve(value);
			return result;
		}

		public bool ValidateName(string value)
		{
			bool result;
			// True only when value is non-null, matches the first key, does not match the second
			// key, a PrimarySession exists and TryLoadEntry succeeds; in every other case it is
			// false.
			if (value != null && SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringAlternate(8, 333513050, 'Ô'), 'Ȏ', 'ɠ') && !SmpSessionTable.KeysEqual<string, string>(value, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream2), 3, 1094158637), '̦', '͈') && PrimarySession != null)
			{
				result = this.TryLoadEntry(value);
			}
			else
			{
				result = false;
			}
			return result;
		}

		public void Bind(string path)
		{
			// Bind needs IsEscaped set and a PrimarySession; otherwise it throws AppException 210
			// before any export.
			if (!context.IsEscaped || PrimarySession == null)
			{
				throw new AppException(210, ResponseParser.DecodeStringFromTable(2, 851903473, '\u0013'));
			}
			EntryExporter exporter = new EntryExporter();
			exporter.Save(this, path);
		}

		public void SetReady(bool value)
		{
			context.IsComplete = value;
		}

		public bool IsReady()
		{
			bool result = context.IsComplete;
			return result;
		}

		public ItemList GetActiveItem()
		{
			// Falls back to Context when there is no SecondarySession.
			ItemList result = (SecondarySession != null) ? SecondarySession.Names : Context;
			return result;
		}

		internal void AddRecord(string key, string value, string tag, string group)
		{
			MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(Context, new ConnectionEntry3(key, value, tag, group), 444, 397);
		}

		public ItemList CreateItem()
		{
			// Without a SecondarySession a new empty ItemList is returned on each call.
			ItemList result = (SecondarySession != null) ? SecondarySession.GetChildren() : new ItemList();
			return result;
		}

		public CellReader GetEntry(int index)
		{
			// With 3 items, indexes 0 to 2 pass, while 3 or -1 throw AppException 202.
			this.CheckIndex(index);
			return (CellReader)FirstChild.GetItem(index);
		}

		internal void CheckIndex(int index)
		{
			if (index < 0 || index >= FirstChild.CountItems())
			{
				throw new AppException(202, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.toalpha), 1, 1094145334));
			}
		}

		public ItemList GetItems()
		{
			return FirstChild;
		}

		public int GetCount()
		{
			return FirstChild.CountItems();
		}

		public string GetStatePath()
		{
			string result = (context.Alias != null) ? context.Alias : ResponseParser.DecodeStringAlternate(2, 333513040, '9');
			return result;
		}

		public void ChangePath(string value)
		{
			// A null or zero-length value is ignored and leaves Alias as it was; otherwise each
			// character's value is used as an index into context.Buffer and bits 6 are ORed in.
			if (value != null && execmodel.ExistsExecutor.ParseOrLength<string>(value, '"', '\u0016') != 0)
			{
				this.CopyBuffer();
				for (int i = 0; i < execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ō', 'Ź'); i++)
				{
					context.Buffer[(int)EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(value, i, 'Ƴ', 477)] |= 6;
				}
				context.Alias = value;
				return;
			}
		}

		public string GetCurrentPath()
		{
			string result = (this.label != null) ? this.label : ResponseParser.DecodeStringAlternate(1, 333513043, 'í');
			return result;
		}

		public void SetRootPath(string value)
		{
			// Same pattern as ChangePath, but it ORs bit 1 and stores the value in label.
			if (value != null && execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ǀ', 'Ǵ') != 0)
			{
				this.CopyBuffer();
				for (int i = 0; i < execmodel.ExistsExecutor.ParseOrLength<string>(value, 'Ƴ', 'Ƈ'); i++)
				{
					context.Buffer[(int)EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(value, i, 'ŗ', 313)] |= 1;
				}
				this.label = value;
				return;
			}
		}

		public bool IsCompleted()
		{
			bool result = context.IsKey;
			return result;
		}

		public void SetCompleted(bool value)
		{
			// CopyBuffer runs only for true, yet bit 2 is ORed into the ten entries 48 through 57
			// for either value.
			if (value)
			{
				this.CopyBuffer();
			}
			for (int i = 48; i < 58; i++)
			{
				context.Buffer[i] |= 2;
			}
			context.IsKey = value;
		}

		public bool IsBusy()
		{
			bool result = isBusy;
			return result;
		}

		public void SetBusy(bool value)
		{
			isBusy = value;
		}

		public bool IsOpen()
		{
			bool result = context.IsEscaped;
			return result;
		}

		/// <summary>
		/// True also sets IsQuoted and IsComplete; false clears only IsComplete and leaves IsQuoted
		/// as it was.
		/// </summary>
		public void SetFlags(bool value)
		{
			context.IsEscaped = value;
			if (value)
			{
				context.IsQuoted = true;
				context.IsComplete = true;
				return;
			}
			else
			{
				context.IsComplete = false;
				return;
			}
		}

		public bool IsAborted()
		{
			bool result = context.IsQuoted;
			return result;
		}

		public void SetAborted(bool value)
		{
			context.IsQuoted = value;
		}

		public int GetOffset()
		{
			int result = context.Position;
			return result;
		}

		public void Open(string text, bool flush)
		{
			Initialize(text, flush, true);
		}

		/// <summary>
		/// SetFlags(true) runs before AppendText, so IsComplete is true and the text is appended
		/// without compacting; FlushPending and ValidateInput follow only after that.
		/// </summary>
		public void Initialize(string text, bool flush, bool reset)
		{
			if (reset)
			{
				this.LoadRecord();
			}
			this.SetFlags(true);
			this.AppendText(text);
			this.FlushPending(flush);
			this.ValidateInput(ResponseParser.DecodeStringAlternate(0, 333515552, '¬'));
		}

		/// <summary>
		/// Sets the context label, appends text and then advances Position by the length reported
		/// for text.
		/// </summary>
		public virtual void AppendText(string text)
		{
			context.Label = ResponseParser.DecodeStringAlternate(4, 333513046, '<');
			if (!context.IsComplete)
			{
				this.CompactBuffer();
				execmodel.ScalarListSubQuery.AppendText<StringBuilder, string>(buffer, text, 267, 382);
			}
			else
			{
				execmodel.ScalarListSubQuery.AppendText<StringBuilder, string>(buffer, text, 937, 988);
			}
			int length = execmodel.ExistsExecutor.ParseOrLength<string>(text, '͕', '͡');
			this.Advance(context.Position + length);
		}
	}
}
