/*
 * Presents three string settings as a config node that can be read, updated and listed by name.
 * Names are lowercased and compared against strings returned by helper calls, and unknown names
 * are ignored. Writes go through an error-reporter sink, taken lazily from the context's
 * formatter, and each stored value is traced. The static constructor runs a registration once and
 * sets the shared label that every instance uses as its connection string.
 */
using System;
using System.Collections;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class TextTransformer : RecordStore
	{
		public static string DefaultLabel;

		/// <summary>
		/// Stays null until the first SetValue, which copies it from Context.Formatter.
		/// </summary>
		internal ErrorReporter Sink = null;

		internal FeedContext Context = null;

		/// <summary>
		/// These starting values are replaced only by SetValue.
		/// </summary>
		internal string Value1 = ResponseParser.DecodeStringAlternate(2, 333513040, '5');

		internal string Value2 = ResponseParser.DecodeStringAlternate(7, 333513045, '\n');

		internal string Value3 = ResponseParser.DecodeStringAlternate(3, 333513041, '\'');

		public override ConfigNode SelectNode(string name, bool flag)
		{
			// Name and flag are ignored, so every lookup resolves to this same instance.
			ConfigNode node = this;
			return node;
		}

		public override string GetValue(string name, bool flag)
		{
			object obj;
			// The first matching branch wins, and any unmatched name yields null. The third branch
			// compares with string.Equals instead of KeysEqual.
			if (SmpSessionTable.KeysEqual<string, string>(StringCleaner.ToLower<string>(name, '\u0325', '\u033F'), TDS.Core.TDS_Token.DecodeCachedString(typeof(Md5Hasher), 1, 1094182814), '\u0296', '\u02F8'))
			{
				obj = Value1;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(StringCleaner.ToLower<string>(name, '\u02F9', '\u02E3'), DaemonDataSourceFactory.ResolveName('h', 2, 1485127263, typeof(MemoryBuffer)), '\u0173', '\u011D'))
			{
				obj = Value2;
			}
			else if (StringCleaner.ToLower<string>(name, '\u01B9', '\u01A3').Equals(DaemonDataSourceFactory.ResolveName('\r', 0, 1485125180, typeof(MelmeTro.core.ICriteriaValue))))
			{
				obj = Value3;
			}
			else
			{
				obj = null;
			}
			return obj as string;
		}

		public override void SetValue(string name, string value)
		{
			// Context must be non-null here, because it is read whenever no sink is cached yet.
			if (Sink == null)
			{
				Sink = Context.Formatter;
			}
			if (Sink == null)
			{
				// With no sink available, the call returns early and the value is not stored.
				return;
			}
			if (SmpSessionTable.KeysEqual<string, string>(StringCleaner.ToLower<string>(name, '\u01A8', '\u01B2'), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.htmldecode), 3, 1094182812), '\u019A', '\u01F4'))
			{
				Value1 = value;
				// Each setter branch stores the value before writing the trace, and uses the request
				// name (Token) of the context's result state as the trace source.
				Sink.WriteTrace(Context.ResultState.Token, TDS.Core.TDS_Token.DecodeCachedString(typeof(NameValueEntry), 2, 1094182813), value);
			}
			else if (SmpSessionTable.KeysEqual<string, string>(StringCleaner.ToLower<string>(name, '\u018B', '\u0191'), DaemonDataSourceFactory.ResolveName('#', 1, 1485127260, typeof(execmodel.MedianFinder.ValueComparator)), '\u0147', '\u0129'))
			{
				Value2 = value;
				Sink.WriteTrace(Context.ResultState.Token, DaemonDataSourceFactory.ResolveName('\u0083', 1, 1485127260, typeof(FileTransferState)), value);
			}
			else if (SmpSessionTable.KeysEqual<string, string>(StringCleaner.ToLower<string>(name, '\u03D8', '\u03C2'), DaemonDataSourceFactory.ResolveName('\u00C4', 5, 1485125177, typeof(MelmeTro.Formatters.month2)), '\u025B', '\u0235'))
			{
				Value3 = value;
				Sink.WriteTrace(Context.ResultState.Token, DaemonDataSourceFactory.ResolveName('\u00A1', 3, 1485125183, typeof(nsoftware.IPWorks.IEAtomEvents)), value);
			}
		}

		public override JavaVector BuildValueList(string name, bool flag)
		{
			// A fresh list is built on each call, with three fixed entries in a set order, and
			// name and flag are unused.
			object obj = new JavaVector();
			ValueResultSet.AddToList<object, ArrayList>(obj as JavaVector, DaemonDataSourceFactory.ResolveName('\u00A4', 3, 1485127262, typeof(EvdeFen.Sql.IWarningsSupport)), 222, 239);
			ValueResultSet.AddToList<object, ArrayList>(obj as JavaVector, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EHttpRequestSink), 8, 1094182807), 429, 412);
			ValueResultSet.AddToList<object, ArrayList>(obj as JavaVector, DaemonDataSourceFactory.ResolveName('-', 8, 1485125172, typeof(WeekEndRange2)), 427, 410);
			return obj as JavaVector;
		}

		static TextTransformer()
		{
			// The registration runs once, before DefaultLabel is set and before any instance
			// exists.
			QueryNormalizer2.RegisterResourceResolver();
			DefaultLabel = MelmeTro.Formatters.toitalic.Ⴃ(991538791, 'i', 6);
		}

		public TextTransformer(FeedContext context)
		{
			// All instances start with the same shared connection string.
			base.ConnectionString = DefaultLabel;
			Context = context;
		}
	}
}
