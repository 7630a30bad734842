/*
 * Groups the rows of an AttributedResultSet by their column 0 value and emits one item per row,
 * giving each a 1-based position within its group. BuildResultSet drains the source, dropping rows
 * whose column 34 value equals a decoded marker, and collects the column 2 values under their key.
 * It then closes the source and writes each item's key, value, position and several constant
 * attributes. The nested GroupingState, ExtendedOptions and RequestDescriptor types are plain
 * field holders with empty constructors.
 */
using System.Runtime.InteropServices;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class GroupedValuesResultSet : ResultSetProvider
	{
		internal sealed class GroupingState
		{
			internal JavaArrayList<object> items;

			internal App.Messaging.KeyValueMap<EvdeFen.Sql.OperationRank, App.Messaging.ItemList<object>> itemsByRank;

			internal GroupingState()
			{
			}
		}

		internal sealed class ExtendedOptions
		{
			internal ReportWriter3 name;

			internal ByteBuffer6 buffer;

			internal int count;

			internal ConnectionDescriptor outputDescriptor;

			internal ConnectionDescriptor inputDescriptor;

			internal ItemList mode;

			internal bool isEnabled;

			internal nsoftware.core.IXmlsigEvents listener;

			internal ExtendedOptions()
			{
			}
		}

		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so the struct cannot be marshaled to
		/// unmanaged code as a fixed layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct RequestDescriptor
		{
			internal string host;

			internal string user;

			internal string path;

			internal int port;

			internal int timeout;

			internal DirectoryListingReader proxy;

			internal int flags;

			internal string realm;

			internal nsoftware.core.IWebdavEvents events;
		}

		/// <summary>
		/// Assigned once in the constructor; each BuildResultSet call queries it afresh.
		/// </summary>
		private readonly AttributedResultSet source;

		public GroupedValuesResultSet(DataSourceRegistry registry, ColumnInfo[] columns, AttributedResultSet source)
			: base(registry, columns)
		{
			this.source = source;
		}

		public override IResultSet BuildResultSet()
		{
			var items = new JavaArrayList<MelmeTro.MIRORELItem>();
			IResultSet rows = source.BuildResultSet();
			var groups = new JavaHashtable<object, JavaArrayList<object[]>>();
			while (rows.Next())
			{
				object kind = rows.GetValue(34, 16);
				// This is the inverse of the GroupedResultSet test: matching rows are dropped
				// here, and all other rows are kept.
				if (CbcCipher.ObjectsEqual<object, object>(MelmeTro.core.ConnectionOption.DecodeString(2, 1116023729, 1), kind, 34, 8))
				{
					continue;
				}
				object key = rows.GetValue(0);
				object value = rows.GetValue(2);
				JavaArrayList<object[]> entries;
				// A key seen for the first time gets a new list stored under it, and repeat keys
				// append to the existing list.
				if (!ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(groups, key, 534, 516))
				{
					entries = new JavaArrayList<object[]>();
					groups.Put(key, entries);
				}
				else
				{
					entries = (JavaArrayList<object[]>)groups.Get(key);
				}
				// Each entry is a one-element array that holds the column 2 value.
				entries.Add(new object[] { value });
			}
			rows.Close();
			object keys = groups.Keys();
			while (((JavaEnumeration)keys).HasMoreElements())
			{
				object key = ((JavaEnumeration)keys).NextElement();
				var entries = (JavaArrayList<object[]>)groups.Get(key);
				// The index counts positions within one key's list, in source order; a key with
				// three values yields positions 1, 2 and 3.
				for (int index = 0; index < entries.Size(); index++)
				{
					var entry = (object[])entries.Get(index);
					var item = (MelmeTro.MIRORELItem)MelmeTro.core.MelmeTroUtil.GetEmptyItem();
					items.Add(item);
					item.SetAttr(ResponseParser.DecodeStringAlternate(1, 333555066, 'â'), SubExpressionWrapper.ToText<object>(key, 'κ', 1017));
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(7, 1116063385, 8), SubExpressionWrapper.ToText<object>((object)1, '˃', 640));
					// The same 1-based position is written under two attribute names, here and two
					// lines below.
					item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '?', 278939982), SubExpressionWrapper.ToText<object>((object)(index + 1), 'Ë', 136));
					item.SetAttr(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 1, 675242390), SubExpressionWrapper.ToText<object>(entry[0], '\u0097', 212));
					item.SetAttr(ResponseParser.DecodeStringAlternate(4, 333554944, 'Â'), SubExpressionWrapper.ToText<object>((object)(index + 1), 'Á', 130));
					// The last three attributes take decoded constants that are the same for every
					// item.
					item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(9, 1116063463, 4), MelmeTro.core.ConnectionOption.DecodeString(7, 1116023731, 3));
					item.SetAttr(ResponseParser.DecodeStringFromTable(0, 851928833, '\u001D'), MelmeTro.core.ConnectionOption.DecodeString(5, 1116023728, 0));
					item.SetAttr(StringResolver.DecodeString(14L, null, 994086591, 7), MelmeTro.core.ConnectionOption.DecodeString(8, 1116023731, 3));
				}
			}
			// Built over this provider's Columns; if no rows survive the filter, the result is
			// empty.
			object obj = new MelmeTro.core.DaemonSysResultSet(Columns, items, MelmeTro.core.CoreTypeConverter.Default);
			return (IResultSet)obj;
		}

		public override void CloseResources()
		{
		}

		static GroupedValuesResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
