using System;
using System.Data;
using System.Linq;
using System.Text;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.Formatters;
using MelmeTro.core.j2cs;
using System.Collections;
using nsoftware.IPWorks;

namespace DataAccess
{
	/// <summary>
	/// Writes one text statement per row, then a closing section built from the column list; output
	/// accumulates in the base buffer and is flushed after each event.
	/// </summary>
	internal sealed partial class QueryWriter : ResultExporter, IOperationListener, IEventSink
	{
		public ConfigNode Output = null;
		private bool allColumns = false;
		private MelmeTro.core.j2cs.JavaHashtable defaultValues;
		private bool isFirstRow = true;
		private nsoftware.Sys.Internal.Public.Kerberos.Ⴅ columnState;

		static QueryWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public QueryWriter()
			: base()
		{
			ArrayList i = new MelmeTro.core.j2cs.JavaVector();
			this.columnState.Ⴈ = i as MelmeTro.core.j2cs.JavaVector;
			this.defaultValues = new MelmeTro.core.j2cs.JavaHashtable();
		}

		public override void OnEvent(FeedContext context, ConfigNode row)
		{
			if (!isFirstRow)
			{
				base.output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 8, 675265666));
			}

			base.output.Append(MelmeTro.Formatters.toitalic.Ⴃ(991545755, '\0', 1));

			// With the wildcard, columns first seen in this row are appended once; a column
			// missing from earlier rows therefore appears only from this row on.
			if (allColumns)
			{
				var names = row.BuildValueList(null, false) as MelmeTro.core.j2cs.JavaVector;
				for (int nameIndex = 0; nameIndex < names.Size(); nameIndex++)
				{
					if (!JavaVectorQuery.ContainsItem<object, ArrayList>(columnState.Ⴈ, names.Get(nameIndex), 294, 354))
					{
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(columnState.Ⴈ, names.Get(nameIndex), 259, 306);
					}
				}
			}

			bool first = true;
			// Columns are emitted in list order, so the closing section lines up with the row
			// statements only if this list is not reordered between rows.
			for (int rowIndex = 0; rowIndex < columnState.Ⴈ.Size(); rowIndex++)
			{
				// A non-empty base filter limits output to the listed columns, unless the filter
				// itself contains the special entry, in which case every column passes.
				if (base.Ⴈ.Size() > 0
					&& !ShellChannel.ContainsKeyOf<Hashtable, object>(base.Ⴈ, columnState.Ⴈ.Get(rowIndex), 772, 790)
					&& !ShellChannel.ContainsKeyOf<Hashtable, object>(base.Ⴈ, ResponseParser.DecodeStringFromTable(2, 851956682, 'S'), 231, 245))
				{
					continue;
				}

				// The separator goes before every column except the first one written, so columns
				// skipped by the filter never leave a dangling separator.
				if (first)
				{
					first = false;
				}
				else
				{
					base.output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 8, 675265666));
				}

				base.output.Append(StringResolver.DecodeString(9L, null, 994163252, 2));
				base.output.Append(this.EscapeText(row.GetString((string)columnState.Ⴈ.Get(rowIndex))));
				base.output.Append(StringResolver.DecodeString(10L, null, 994163252, 2));
			}

			base.output.Append(StringResolver.DecodeString(8L, null, 994157577, 4));
			// Cleared only after the row is fully appended, so the row separator is written before
			// every row except the first.
			isFirstRow = false;
			this.FlushToStream(context);
		}

		public override void Prepare(FeedContext context)
		{
			context.GetFirstEntry().SetValue(MelmeTro.Formatters.toitalic.Ⴃ(991531074, 'â', 2), ReturnValueCommand.DecodeTableEntry(1079452920, 17, 1, 5L));
			base.Prepare(context);
			// Must run after base preparation, because it reads the column map that preparation
			// sets up.
			LoadColumns();
			base.output.Append(context.ResultState.ResultHeader);
			base.output.Append(ResponseParser.DecodeStringAlternate(7, 333537314, 'y'));
		}

		public override void WriteClosing(FeedContext context)
		{
			base.output.Append(StringResolver.DecodeString(12L, null, 994172791, 6));
			base.output.Append(StringResolver.DecodeString(12L, null, 994172781, 3));

			bool first = true;
			for (int index = 0; index < columnState.Ⴈ.Size(); index++)
			{
				if (base.Ⴈ.Size() > 0
					&& !ShellChannel.ContainsKeyOf<Hashtable, object>(base.Ⴈ, columnState.Ⴈ.Get(index), 672, 690)
					&& !ShellChannel.ContainsKeyOf<Hashtable, object>(base.Ⴈ, ResponseParser.DecodeStringFromTable(5, 851956685, '%'), 164, 182))
				{
					continue;
				}

				if (first)
				{
					first = false;
				}
				else
				{
					base.output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 2, 675265672));
				}

				base.output.Append(StringResolver.DecodeString(4L, null, 994163252, 2));
				base.output.Append(this.EscapeText(MelmeTro.core.Utilities.GetValueAsString(ValueConverter.GetValueOr<object>(ႠႠ(ValueConverter.GetValueOr<object>(columnState.Ⴈ.Get(index), 680, 'ʟ')), 877, '͚'), ValueConverter.GetValueOr<object>(columnState.Ⴈ.Get(index), 2, '5'))));
				base.output.Append(StringResolver.DecodeString(15L, null, 994163262, 8));
			}

			base.output.Append(ResponseParser.DecodeStringAlternate(3, 333537493, '·'));

			first = true;
			for (int index = 0; index < columnState.Ⴈ.Size(); index++)
			{
				if (base.Ⴈ.Size() > 0
					&& !ShellChannel.ContainsKeyOf<Hashtable, object>(base.Ⴈ, columnState.Ⴈ.Get(index), 340, 326)
					&& !ShellChannel.ContainsKeyOf<Hashtable, object>(base.Ⴈ, ResponseParser.DecodeStringFromTable(5, 851956685, 'Ú'), 347, 329))
				{
					continue;
				}

				if (first)
				{
					first = false;
				}
				else
				{
					base.output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 8, 675265666));
				}

				// Fixed fallback for columns that have no configured default.
				object value = MelmeTro.Formatters.toitalic.Ⴃ(991554492, 'è', 7);
				string column = (string)columnState.Ⴈ.Get(index);

				if (ShellChannel.ContainsKeyOf<Hashtable, object>(this.defaultValues, column, 729, 715))
				{
					value = (string)this.defaultValues.Get(column);
				}

				base.output.Append(StringResolver.DecodeString(9L, null, 994163252, 2));
				base.output.Append(this.EscapeText(value as string));
				base.output.Append(StringResolver.DecodeString(8L, null, 994163250, 4));
			}

			base.output.Append(ReturnValueCommand.DecodeTableEntry(1079498121, 1, 2, 5L));
			this.FlushToStream(context);
		}

		/// <summary>
		/// Error text is wrapped between the same result header and a closing marker, then flushed
		/// at once so it lands in the same stream as the rows.
		/// </summary>
		public override void WriteError(FeedContext context, MelmeTro.MIRORELException rse)
		{
			base.output.Append(context.ResultState.ResultHeader);
			base.output.Append(ReturnValueCommand.DecodeTableEntry(1079457832, 30, 5, 9L));
			base.WriteError(context, rse);
			base.output.Append(MelmeTro.core.ConnectionOption.DecodeString(12, 1116023035, 1));
			this.FlushToStream(context);
		}

		/// <summary>
		/// Fills the column list from the configured map; the wildcard entry sets the all-columns
		/// flag instead of being added as a column, and a null map leaves the list empty.
		/// </summary>
		void LoadColumns()
		{
			if (Ⴓ == null)
			{
				return;
			}

			var keys = Ⴓ.Keys();
			while (keys.HasMoreElements())
			{
				string name = ValueConverter.GetValueOr<object>(keys.NextElement(), 53, '\u0002') as string;
				if (!SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(7, 851956687, 'G'), '͈', '̦'))
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(columnState.Ⴈ, name, 745, 728);
					var column = (BaseWriter.ColumnInfo2)Ⴓ.Get(name);
					// Only non-empty defaults are stored, so empty ones fall back to the fixed
					// value used in the closing section.
					if (!Utilities.IsNullOrEmpty(column.Ⴃ))
					{
						this.defaultValues.Put(name, column.Ⴃ);
					}
				}
				else
				{
					allColumns = true;
				}
			}
		}


		internal sealed class CipherState
		{
			internal byte[] buffer;
			internal System.Security.Cryptography.PaddingMode padding;
			internal int count;
			internal IntPtr offset;
			internal IntPtr handle;
		}
	}
}
