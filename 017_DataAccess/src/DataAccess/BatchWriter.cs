/*
 * Turns each incoming event's config node into one fixed-width text row and streams the rows out
 * as ASCII bytes. Prepare sets the column width and the mode flag that FormatValue and
 * AppendColumns read, so it must run before events for them to apply. On every event, OnEvent
 * rebuilds the header and row strings in the shared query state, and AppendColumns fills them. The
 * column list is fixed by the first event and reused for every later one. The header goes out only
 * with the first event, and each event's text is flushed to the context stream at once.
 */
using System;
using System.Drawing;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro;

namespace DataAccess {
	sealed class BatchWriter : IOperationListener, IEventSink {
		private int columnWidth, matchedCount;
		/// <summary>
		/// Stays null until the first AppendColumns call, which fixes the column order for all
		/// later events.
		/// </summary>
		private JavaVector columnNames = null;
		private ByteBuffer output = new ByteBuffer();
		private int eventCount = 0;
		private ColumnSpec.SqlQueryState state = new ColumnSpec.SqlQueryState();

		/// <summary>
		/// Runs once per type, before the first instance is built.
		/// </summary>
		static BatchWriter() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BatchWriter() {
			// Default width, used unless Prepare sets another.
			columnWidth = 20;
			state.dlx = 0;
			matchedCount = 0;
			state.Ⴓ = ResponseParser.DecodeStringAlternate(1, 333513043, '©');
			state.Ⴀ = ResponseParser.DecodeStringAlternate(4, 333513046, '¢');
		}

		private void AppendColumns(ConfigNode a) {
			Object list = a.BuildValueList(null, false);

			String[] keys = new String[((JavaVector)list).Size()];

			for (int i = 0; i < (list as JavaVector).Size(); i++)
				keys[i] = (string)((JavaVector)list).ElementAt(i);

			Array.Sort<string>(keys);

			// With the mode flag at zero, each key that has a handler also adds a key-and-values
			// part to the row text, in sorted key order.
			if (state.dlx == 0) {
				state.Ⴀ = state.Ⴀ + DaemonDataSourceFactory.ResolveName('D', 7, 1485124410, typeof(EvdeFen.Sql.SqlConditionInSelect)) + eventCount + StringResolver.DecodeString(0L, null, 994166529, 1);

				for (int i = 0; i < keys.Length; ++i) {
					string key = keys[i];
					Object handler = ConfigParser.FindHandler(key);

					if ((ConnectionState2)handler == null) continue;

					state.Ⴀ = string.Concat(new string[] {
						state.Ⴀ,
						DaemonDataSourceFactory.ResolveName('\f', 0, 1485138568, typeof(SymmetricStream)),
						this.FormatValue(key),
						MelmeTro.Formatters.toitalic.Ⴃ(991530512, '\u0091', 0),
						JoinValues(a.FindNodes(key, true))
					});
				}
			}

			// Once the columns are fixed, only their values are appended, in stored order. The
			// header string is not extended, and the fallback below is skipped.
			if (columnNames != null) {
				for (int i = 0; i < columnNames.Size(); i++) {
					string name = (string)columnNames.ElementAt(i);
					this.state.Ⴀ = this.state.Ⴀ + this.FormatValue(JoinValues(a.FindNodes(name, true)));
				}

				return;
			}

			columnNames = new JavaVector();

			for (int i = 0; i < keys.Length; ++i) {
				string key = keys[i];
				ConnectionState2 column = ConfigParser.FindHandler(key) as ConnectionState2;

				if (column == null) continue;

				// Keys whose handler suffix equals this decoded value never become columns.
				if (column.Suffix != null && column.Suffix == TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.RowScanColumns), 6, 1094182883)) continue;

				columnNames.Add(key);
				this.state.Ⴓ = this.state.Ⴓ + this.FormatValue(column.Prefix);
				this.state.Ⴀ = this.state.Ⴀ + this.FormatValue(JoinValues(a.FindNodes(key, true)));

				++matchedCount;
			}

			// If no key passed the filter, every sorted key becomes a column. A key with no
			// handler uses the key itself as its header.
			if (matchedCount == 0) {
				for (int i = 0; i < keys.Length; ++i) {
					string key = keys[i];
					ConnectionState2 handler = ConfigParser.FindHandler(key) as ConnectionState2;

					columnNames.Add(key);
					this.state.Ⴓ = this.state.Ⴓ + this.FormatValue(handler != null ? handler.Prefix : key);
					this.state.Ⴀ = this.state.Ⴀ + this.FormatValue(JoinValues(a.FindNodes(key, true)));

					++matchedCount;
				}
			}
		}

		public void OnEvent(FeedContext a, ConfigNode b) {
			// Reset so that the fallback in AppendColumns sees only this event's matches.
			matchedCount = 0;

			this.eventCount = eventCount + 1;

			this.state.Ⴓ = ResponseParser.DecodeStringAlternate(7, 333513045, 'á');
			this.state.Ⴀ = ResponseParser.DecodeStringAlternate(6, 333513044, 'Æ');

			AppendColumns(b);

			// Only the first event writes the header line.
			if (eventCount == 1) {
				output.Append(this.state.Ⴓ + DaemonDataSourceFactory.ResolveName('\u0092', 7, 1485138575, typeof(EvdeFen.Sql.UnionType)));
			}

			output.Append(this.state.Ⴀ + DaemonDataSourceFactory.ResolveName('³', 3, 1485138571, typeof(MelmeTro.core.RemoveQualifier)));

			// Flushing on every event keeps the buffer at most one event's text.
			this.FlushOutput(a);
		}

		public void WriteClosing(FeedContext a) {
			FlushOutput(a);
		}

		private void FlushOutput(FeedContext a){
			try {
				Object bytes = ByteConverter.EncodeAsciiBytes(output.ToString());

				// With no stream the text is still dropped, because the buffer is replaced below
				// either way.
				if (a.InputStream != null) {
					a.InputStream.Write((byte[])bytes);
					a.InputStream.Flush();
				}

				// Reached only if encoding and writing succeed; on failure the wrapped exception
				// is thrown and the buffer is kept.
				output = new ByteBuffer();

			} catch (Exception ex) {
				throw new MIRORELException(ResponseParser.DecodeStringFromTable(6, 851948953, '\u0013'), ResponseParser.DecodeStringAlternate(7, 333534323, 'w') + ProtocolException.FormatException(ex));
			}
		}

		private string JoinValues(JavaVector a) {
			Object result = ResponseParser.DecodeStringAlternate(1, 333513043, 'U');

			// A null list yields the decoded default. A single element is returned as-is, without
			// that default or delimiter handling.
			if (a == null)
				return (string)result;

			if (a.Size() != 1) {
				for (int index = 0; index < a.Size(); index++) {
					if (index != 0) {
						result = (string)result + ",";
					}

					// Elements are joined with commas. For example ["a","b"] gives the default,
					// then "a", then ",", then "b". Each element first passes through
					// ReplaceDelimited with the comma set and '/'.
					result = (string)result + ConfigParser.ReplaceDelimited((string)a.ElementAt(index), ",".ToCharArray(), '/');
				}
			} else {
				result = (string)a.ElementAt(0);
			}

			return (string)result;
		}

		private string FormatValue(string a) {
			object format = null;

			// A value of columnWidth characters or more is cut to columnWidth-6 characters plus a
			// decoded suffix. At width 20, a 25-character value keeps 14. The value must not be
			// null.
			if (a.Length > columnWidth - 1) {
				a = MelmeTro.core.j2cs.Converter.GetSubstring(a, 0, columnWidth - 6) + ReturnValueCommand.DecodeTableEntry(1079499184, 22, 0, 2L);
			}

			format = MelmeTro.Formatters.toitalic.Ⴃ(991532429, 'n', 2);

			// In the nonzero mode the width itself is written into the format string.
			if (state.dlx != 0) {
				format = (string)format + columnWidth + ResponseParser.DecodeStringAlternate(4, 333518268, '¯');
			} else {
				format = (string)format + MelmeTro.core.ConnectionOption.DecodeString(4, 1116017349, 6);
			}

			return string.Format((string)format, a);
		}

		public void WriteError(FeedContext a, MelmeTro.MIRORELException b) {
			throw b;
		}
		
		public void Prepare(FeedContext a) {
			Object value;

			if (a.ResultState.avu) {
				state.dlx = 1;
			}

			value = a.ResultState.ColumnWidth;

			// Only a string width is parsed. A result of zero leaves the current width.
			if (value as string != null) {
				int width = ConfigParser.SafeIndexOf((string)value);

				if (width != 0) {
					columnWidth = width;
				}
			}

			// Minimum 10, so the truncation length in FormatValue, columnWidth-6, is at least 4. A
			// width of 4 becomes 10.
			if (columnWidth < 10) {
				columnWidth = 10;
			}
		}
	}
}
