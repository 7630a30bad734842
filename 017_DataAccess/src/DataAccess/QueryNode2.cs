/*
 * Two record stores read and write named values, each in its own way. QueryNode2 goes straight to
 * the settings object of an IProviderContext held in its StateBox. TableNode does not store values
 * itself. It fills input entries and runs a command on its FeedContext, passing itself as the
 * event sink, and OnEvent refills a shared hashtable that GetValue and BuildValueList then read.
 * Both classes filter listed names by matching each one against both the given pattern and the
 * node's own label or title.
 */
using System;
using System.Collections;

namespace DataAccess
{
	internal sealed class QueryNode2 : RecordStore
	{
		public string Label;
		/// <summary>
		/// Payload is whatever NullFactory.CreateNullValue returns, cast with as, so it is null
		/// unless that object implements IProviderContext.
		/// </summary>
		private CatalogCache2.StateBox state;
		public QueryNode2()
		{
			state = new CatalogCache2.StateBox();
			Label = ResponseParser.DecodeStringFromTable(1, 851956681, '\u001E');
			object _display_14 = NullFactory.CreateNullValue();
			state.Payload = _display_14 as IProviderContext;
			ConnectionString = ReturnValueCommand.DecodeTableEntry(1079500459, 28, 0, 13L);
		}
		/// <summary>
		/// The child gets its own fresh state from the constructor, not this node's Payload; only
		/// Label is set from the argument.
		/// </summary>
		public override ConfigNode SelectNode(string a, bool b)
		{
			QueryNode2 node = new QueryNode2();
			node.Label = a;
			return node;
		}
		public override string GetValue(string a, bool b)
		{
			// Reads need both Payload and its settings, otherwise this throws instead of returning
			// null.
			if (state.Payload == null || state.Payload.GetSettings() == null)
			{
				throw new MelmeTro.MIRORELException(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Y', 278978700), MelmeTro.Formatters.toitalic.Ⴃ(991539141, 'Ï', 1));
			}
			// The key is converted by ToLowerOrFullPath before lookup, so SetValue must use the
			// same conversion for round trips to work.
			return (string)state.Payload.GetSettings().GetValue(StringConverter2.ToLowerOrFullPath<string>(a, 'ψ', 'ϒ'));
		}
		public override MelmeTro.core.j2cs.JavaVector BuildValueList(string a, bool b)
		{
			if (a == null)
			{
				a = ResponseParser.DecodeStringFromTable(6, 851956686, '¿');
			}
			MelmeTro.core.j2cs.JavaVector result = new MelmeTro.core.j2cs.JavaVector();
			// Unlike GetValue and SetValue, a missing context here gives an empty list rather than
			// an exception.
			if (state.Payload == null || state.Payload.GetSettings() == null)
			{
				return result;
			}
			string[] names = (string[])state.Payload.GetSettings().GetKeys();
			for (int i = 0; i < names.Length; i++)
			{
				// A name is kept only if Match succeeds against both the caller's pattern and
				// Label.
				if (MelmeTro.core.StringMatcher.Match(names[i], a) && MelmeTro.core.StringMatcher.Match(names[i], Label))
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(result, names[i], 548, 533);
				}
			}
			return result;
		}
		public override void SetValue(string a, string b)
		{
			if (state.Payload == null || state.Payload.GetSettings() == null)
			{
				throw new MelmeTro.MIRORELException(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '{', 278978699), MelmeTro.Formatters.toitalic.Ⴃ(991539137, 'Â', 5));
			}
			state.Payload.GetSettings().SetValue(StringConverter2.ToLowerOrFullPath<string>(a, 'q', 'k'), b);
		}
		static QueryNode2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
namespace DataAccess
{
	internal sealed class TableNode : RecordStore, IEventSink
	{
		public static string DefaultKey;
		public string Title;
		private FeedContext context;
		/// <summary>
		/// The table here is filled by OnEvent and read by GetValue and BuildValueList.
		/// </summary>
		private TupleNode.TupleContext values;
		public TableNode(FeedContext a)
		{
			values = new TupleNode.TupleContext();
			Title = ResponseParser.DecodeStringFromTable(3, 851956683, 'ë');
			Operation = null;
			object _display_17 = new MelmeTro.core.j2cs.JavaHashtable();
			values.table = _display_17 as MelmeTro.core.j2cs.JavaHashtable;
			context = a;
			// DefaultKey is set in the static constructor, which has run before this line.
			ConnectionString = DefaultKey;
		}
		public override ConfigNode SelectNode(string a, bool b)
		{
			// The child shares this node's FeedContext, and with it the command channel, but gets
			// a new empty table.
			TableNode node = new TableNode(context);
			node.Title = a;
			return node;
		}
		public override string GetValue(string a, bool b)
		{
			ConfigNode input = context.CreateEntry();
			input.SetValue(ReturnValueCommand.DecodeTableEntry(1079494626, 15, 7, 5L), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.IdList_item), 7, 1094166741));
			ConfigNode output = context.CreateEntry();
			ConfigNode error = context.CreateEntry();
			// This node is passed as the event sink, so the lookup below sees only what OnEvent
			// stored, if the command delivered an event before returning.
			context.RunCommand(MelmeTro.core.ConnectionOption.DecodeString(3, 1116037181, 0), input, this, output, error);
			return (string)values.table.Get(a);
		}
		public override void SetValue(string a, string b)
		{
			ConfigNode input = context.CreateEntry();
			// A null value takes a different branch: it writes a fixed decoded value under the
			// prefixed key instead of b.
			if (b == null)
			{
				input.SetValue(ReturnValueCommand.DecodeTableEntry(1079494631, 14, 2, 3L), StringResolver.DecodeString(0L, null, 994164082, 1));
				input.SetValue(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(8, 851949844, 'Ë'), a, 269, 283), ResponseParser.DecodeStringAlternate(1, 333513043, 'Z'));
			}
			else
			{
				input.SetValue(ReturnValueCommand.DecodeTableEntry(1079494625, 24, 4, 0L), StringResolver.DecodeString(1L, null, 994155866, 3));
				input.SetValue(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(4, 851949848, 'X'), a, 526, 536), b);
			}
			ConfigNode output = context.CreateEntry();
			ConfigNode error = context.CreateEntry();
			context.RunCommand(MelmeTro.core.ConnectionOption.DecodeString(5, 1116037181, 0), input, this, output, error);
		}
		public override MelmeTro.core.j2cs.JavaVector BuildValueList(string a, bool b)
		{
			MelmeTro.core.j2cs.JavaVector result = new MelmeTro.core.j2cs.JavaVector();
			if (a == null)
			{
				a = ResponseParser.DecodeStringFromTable(2, 851956682, '\u0014');
			}
			// Unless Title equals a decoded constant, Title replaces the caller's pattern.
			if (!SmpSessionTable.KeysEqual<string, string>(Title, ResponseParser.DecodeStringFromTable(6, 851956686, 'K'), 'ʒ', '˼'))
			{
				a = Title;
			}
			// Any failure of the refresh command is swallowed, so listing falls back to whatever
			// the table already holds.
			try
			{
				ConfigNode input = context.CreateEntry();
				input.SetValue(ReturnValueCommand.DecodeTableEntry(1079494631, 0, 2, 12L), TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlTable), 6, 1094166740));
				ConfigNode output = context.CreateEntry();
				ConfigNode error = context.CreateEntry();
				context.RunCommand(MelmeTro.core.ConnectionOption.DecodeString(5, 1116037181, 0), input, this, output, error);
			}
			catch (Exception)
			{
			}
			MelmeTro.core.j2cs.JavaEnumeration keys = values.table.Keys();
			while (keys.HasMoreElements())
			{
				string key = (string)keys.NextElement();
				if (MelmeTro.core.StringMatcher.Match(key, a) && MelmeTro.core.StringMatcher.Match(key, Title))
				{
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(result, key, 961, 1008);
				}
			}
			EvdeFen.Sql.SqlMemoryQueryStatement.Ⴐ<ArrayList>(result, 743, 705);
			return result;
		}
		public void OnEvent(FeedContext a, ConfigNode b)
		{
			MelmeTro.core.j2cs.JavaVector names = b.GetValueList(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u007F', 278978876));
			// The table is cleared first, so each event replaces the previous result rather than
			// merging with it.
			ResultSetResponse.ClearTable<Hashtable>(values.table, 'ά', 'π');
			for (int i = 0; i < names.Size(); i++)
			{
				string name = (string)names.ElementAt(i);
				string value = b.GetString(name);
				// Each name is cut by GetSubstring at an offset derived from a decoded string
				// before it becomes a table key.
				name = MelmeTro.core.j2cs.Converter.GetSubstring(name, execmodel.ExistsExecutor.ParseOrLength<string>(ResponseParser.DecodeStringFromTable(6, 851949850, 'Ç'), '̭', '̙'));
				values.table.Put(name, value);
			}
		}
		static TableNode()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Set once here and copied into ConnectionString by every instance constructor.
			DefaultKey = ReturnValueCommand.DecodeTableEntry(1079500702, 14, 4, 13L);
		}
	}
}
