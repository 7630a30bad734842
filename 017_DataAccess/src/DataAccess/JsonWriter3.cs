/*
 * Builds JSON text in a byte buffer and returns it encoded as bytes. A flag records whether the
 * next element needs a leading comma: each opener clears it, and each value or closer sets it.
 * SerializeToBytes sorts a list of members by name and splits each name into path parts. WritePath
 * then closes the containers the previous name no longer shares and opens keys for the new parts
 * before the value is written. Containers still open are closed at the end.
 */
using System;
using System.Data.Common;

namespace DataAccess
{
	internal sealed class JsonWriter3 : RecordBase
	{
		/// <summary>
		/// Holds the output buffer and the comma flag shared by every write method, so calls on one
		/// instance must follow document order.
		/// </summary>
		private EvdeFen.Functions.DAYOFYEAR.WriterState state;

		/// <summary>
		/// Runs once before the first instance or static member of this type is used, so the
		/// resolver is registered before any decoding call below.
		/// </summary>
		static JsonWriter3()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public JsonWriter3()
		{
			this.state = new EvdeFen.Functions.DAYOFYEAR.WriterState();
			this.state.NeedsComma = false;
			this.state.Buffer = new ByteBuffer6();
		}

		public byte[] GetCrLf()
		{
			// Returns whatever has been written so far; calling it mid-document yields unbalanced
			// text.
			return (byte[])StringDecoder.EncodeToBytesRaw(this.state.Buffer.GetText());
		}

		public void GetHeaderSeparator()
		{
			if (this.state.NeedsComma)
			{
				this.state.Buffer.AppendChar(',');
			}
			this.state.Buffer.AppendChar('{');
			this.state.NeedsComma = false;
		}

		public void GetQuoteString()
		{
			this.state.Buffer.AppendChar('}');
			this.state.NeedsComma = true;
		}

		public void GetOsMajorVersion()
		{
			if (this.state.NeedsComma)
			{
				this.state.Buffer.AppendChar(',');
			}
			this.state.Buffer.AppendChar('[');
			this.state.NeedsComma = false;
		}

		public void WriteArrayEnd()
		{
			this.state.Buffer.AppendChar(']');
			this.state.NeedsComma = true;
		}

		public void WriteSimpleString(string name)
		{
			if (this.state.NeedsComma)
			{
				this.state.Buffer.AppendChar(',');
			}
			// Left false after the key so the value that follows is written without a comma.
			this.state.NeedsComma = false;
			this.state.Buffer.AppendChar('"');
			this.state.Buffer.AppendText(name);
			this.state.Buffer.AppendText(StringResolver.DecodeString(4L, null, 994160951, 1));
		}

		public void WriteQuotedString(string value)
		{
			this.WriteEscapedString(value, true);
		}

		public void WriteEscapedString(string value, bool quote)
		{
			if (this.state.NeedsComma)
			{
				this.state.Buffer.AppendChar(',');
			}
			if (quote)
			{
				this.state.Buffer.AppendChar('"');
			}
			// Only quoted text is escaped (backslash first, so the backslashes added for quotes
			// are not doubled); unquoted text is written raw, and a null value is passed through
			// unchanged.
			this.state.Buffer.AppendText(quote && value != null ? value.Replace("\\", "\\\\").Replace("\"", "\\\"") : value);
			if (quote)
			{
				this.state.Buffer.AppendChar('"');
			}
			this.state.NeedsComma = true;
		}

		public byte[] SerializeToBytes(ItemList rs)
		{
			this.GetHeaderSeparator();
			if (rs.CountItems() > 0)
			{
				this.SortMembers(rs);
				ItemList path = new ItemList();
				for (int num = 0; num < rs.CountItems(); num++)
				{
					JsonMember member = (JsonMember)rs.GetValueAt(num);
					this.WritePath(member.Name4, path);
					// Kinds 0 and 1 are written raw; kind 2 and any other kind are quoted and
					// escaped.
					switch (member.Kind)
					{
					case 0:
					case 1:
						this.WriteEscapedString(member.Text, false);
						break;
					case 2:
					default:
						this.WriteQuotedString(member.Text);
						break;
					}
				}
				// Pops tokens until only the first remains, closing each one by its own flags; the
				// final '}' then closes the outer object.
				while (path.CountItems() > 1)
				{
					JsonToken token = (JsonToken)path.GetValueAt(path.CountItems() - 1);
					if (token.GetHeaderSeparator())
					{
						this.WriteArrayEnd();
					}
					else if (token.GetOsMajorVersion())
					{
						this.GetQuoteString();
					}
					path.RemoveIndex(path.CountItems() - 1);
				}
			}
			this.GetQuoteString();
			byte[] numArray = this.GetCrLf();
			return numArray;
		}

		private void SortMembers(ItemList rs)
		{
			if (rs == null || rs.CountItems() <= 1)
			{
				return;
			}
			// Bubble sort from the end toward the front: an element moves up one slot only when it
			// compares below its predecessor, so equal names keep their order, and a pass with no
			// swap ends the sort early.
			int num = rs.CountItems() - 1;
			bool swapped = false;
			for (int pass = 0; pass < num; pass++)
			{
				swapped = false;
				for (int i = num; i > pass; i--)
				{
					object current = ((JsonMember)rs.GetValueAt(i)).Name4;
					if (AttributedResultSet.CompareStrings<string, string>((string)current, ((JsonMember)rs.GetValueAt(i - 1)).Name4, 169, 'à') >= 0)
					{
						continue;
					}
					object obj = rs.GetValueAt(i);
					rs.RemoveIndex(i);
					rs.InsertItem(obj, i - 1);
					swapped = true;
				}
				if (!swapped)
				{
					break;
				}
			}
		}

		private void WritePath(string name, ItemList path)
		{
			JsonToken token;
			if (EventRouter.IsBlank(name))
			{
				throw new AppException(906, DaemonDataSourceFactory.ResolveName('A', 3, 1485155718, typeof(CryptoRandom)));
			}
			if (StringMatcher3.Matches<string, string>(StringConverter2.Normalize<string>(name, 'Ϝ', 'φ'), ReturnValueCommand.DecodeTableEntry(1079453400, 28, 7, 15L), 'Q', '1'))
			{
				name = StringDecoder.SubstringFrom(name, 5);
			}
			string[] parts = (string[])StringDecoder.SplitStringSimple(name, ResponseParser.DecodeStringAlternate(7, 333515559, '\u0090'));
			int num = 0;
			// Counts the leading parts shared with the current path. For example, after "a.b", the
			// name "a.c" shares 1 part.
			while (num < path.CountItems() && num < parts.Length && EventRouter.CompareOrdinal(parts[num], ((JsonToken)path.GetValueAt(num)).GetString()))
			{
				num++;
			}
			while (path.CountItems() > num)
			{
				token = (JsonToken)path.GetValueAt(path.CountItems() - 1);
				// The shallowest removed token is the previous leaf key and owns no container, so
				// each pop except the last one closes something. In the "a.b" to "a.c" case, only
				// "b" is popped, and nothing is closed.
				if (path.CountItems() - num > 1)
				{
					if (token.GetHeaderSeparator())
					{
						this.WriteArrayEnd();
					}
					else if (token.GetOsMajorVersion())
					{
						this.GetQuoteString();
					}
				}
				path.RemoveIndex(path.CountItems() - 1);
			}
			int added = 0;
			while (num < parts.Length)
			{
				token = new JsonToken(parts[num], parts.Length > 1);
				if (token.GetHeaderSeparator())
				{
					this.GetOsMajorVersion();
				}
				else
				{
					// The first new part continues the current container; each further part opens
					// an object under the key before it.
					if (added > 0)
					{
						this.GetHeaderSeparator();
					}
					this.WriteSimpleString(token.GetString());
				}
				added++;
				path.Add(token);
				num++;
			}
		}

		internal static int FindColumnOrdinal<T0, T1>(T0 reader, T1 name, int key, short salt) where T0 : DbDataReader where T1 : class
		{
			// The key and salt arguments do not affect the result; GetOrdinal throws
			// IndexOutOfRangeException when no column has that name.
			return reader.GetOrdinal((string)(object)name);
		}

		internal sealed class JsonWriterState
		{
			internal int Depth;

			internal int Index;

			internal ByteBuffer2 Mode;

			internal JsonWriterState()
			{
			}
		}
	}
}
