/*
 * Defines SQL functions that run against a DaemonSession, plus a helper that picks out select
 * columns by name. ColumnNameResolver fills seven keyword strings once in its static constructor,
 * and FindFirstPlainColumnName checks a select's columns against them through IsKeywordName. Each
 * function class passes its name, a type code of 16 and its minimum and maximum argument counts to
 * the DbFunction base, and keeps the session in Context. Evaluate computes each value: the two
 * database functions look up connection info by name, the offset function reads a setting through
 * a session's rename target, and the date function formats the gap between two dates.
 */
using System;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class ColumnNameResolver
	{
		/// <summary>
		/// Set once by the static constructor and afterwards only read, by IsKeywordName.
		/// </summary>
		public static string FirstKeyword;
		public static string SecondKeyword;
		public static string ThirdKeyword;
		public static string FourthKeyword;
		public static string FifthKeyword;
		public static string SixthKeyword;
		public static string SeventhKeyword;

		static ColumnNameResolver()
		{
			// Runs ahead of the seven lookups below, which fill the keyword fields in a fixed
			// order.
			QueryNormalizer2.RegisterResourceResolver();
			FirstKeyword = DaemonDataSourceFactory.ResolveName('Ó', 7, 1485164413, typeof(QuarterStartRange));
			SecondKeyword = DaemonDataSourceFactory.ResolveName('\u0003', 0, 1485164394, typeof(HttpFileService2.ResourceLocator));
			ThirdKeyword = MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\t', 278982505);
			FourthKeyword = TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IVisitor<,>), 1, 1094127485);
			FifthKeyword = ReturnValueCommand.DecodeTableEntry(1079446640, 3, 6, 3L);
			SixthKeyword = MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0095', 278983032);
			SeventhKeyword = nsoftware.IPWorks.ECertMgr.Ⴍ(13, 2, 675261716);
		}

		/// <summary>
		/// Returns the name of the first formula column, in column order, whose name passes
		/// IsKeywordName. Any other statement type, or a select with no such column, gives null.
		/// For example, columns [plain column, formula column with a matching name] return the
		/// second column's name.
		/// </summary>
		public static string FindFirstPlainColumnName(EvdeFen.Sql.SqlStatement statement)
		{
			if (!(statement is EvdeFen.Sql.SqlSelectStatement))
			{
				return null;
			}
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = (EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)statement.GetColumns();
			// The using block disposes the enumerator even when the loop returns early.
			using (EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn> enumerator = (EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn>)columns.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					EvdeFen.Sql.SqlColumn column = enumerator.Current;
					// Columns that are not formula columns are skipped even when their names
					// match.
					if (column is EvdeFen.Sql.SqlFormulaColumn && IsKeywordName(column.GetColumnName()))
					{
						return column.GetColumnName();
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A null name is swapped for a resolved default before any comparison, so the Equals calls
		/// below never run on null.
		/// </summary>
		public static bool IsKeywordName(string name)
		{
			if (name != null)
			{
				name = MelmeTro.core.InfoConsts.ToUpperText<string>(name, 668, 'ʥ');
			}
			else
			{
				name = ResponseParser.DecodeStringAlternate(8, 333513050, 'ô');
			}
			// The first four keywords are compared through KeysEqual and the last three through
			// exact string Equals. The chain stops at the first match.
			return SmpSessionTable.KeysEqual<string, string>(name, FirstKeyword, 'ȱ', 'ɟ')
				|| SmpSessionTable.KeysEqual<string, string>(name, SecondKeyword, 'ƙ', 'Ƿ')
				|| SmpSessionTable.KeysEqual<string, string>(name, ThirdKeyword, 'ɶ', 'Ș')
				|| SmpSessionTable.KeysEqual<string, string>(name, FourthKeyword, 'ʼ', '˒')
				|| name.Equals(FifthKeyword)
				|| name.Equals(SixthKeyword)
				|| name.Equals(SeventhKeyword);
		}
	}

	internal abstract class ConnectionFunctionBase : EvdeFen.Functions.DbFunction
	{
		/// <summary>
		/// Session the functions resolve connections and sessions from. It is set once by the
		/// constructor.
		/// </summary>
		protected DaemonSession Context;

		protected ConnectionFunctionBase(DaemonSession context, string name, int type, int minArgs, int maxArgs) : base(name, type, minArgs, maxArgs)
		{
			this.Context = context;
		}

		internal sealed class TokenizerState
		{
			internal EvdeFen.Sql.SqlTokenizer Tokenizer;
			internal ParseState State;
		}

		internal sealed class SessionState
		{
			internal MelmeTro.core.ISocketWriter Writer;
			internal TDS.Core.SMPSessionObject Session;
			internal string Name;
			internal byte[] Payload;
		}
	}

	internal sealed class DatabaseNameFunction : ConnectionFunctionBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ValueState
		{
			internal bool IsNull;

			internal ByteBuffer7 Result;
		}

		/// <summary>
		/// Type code 16, with a minimum and maximum of one argument: the connection name.
		/// </summary>
		public DatabaseNameFunction(DaemonSession context) : base(context, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u008E', 278982509), 16, 1, 1)
		{
		}

		static DatabaseNameFunction()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override object Evaluate(object[] args)
		{
			// A missing argument, a null name or an unknown connection each give null rather than
			// an error. An argument that is not a string makes the cast throw.
			if (args == null || args.Length <= 0)
			{
				return null;
			}
			string connectionName = (string)args[0];
			if (connectionName == null)
			{
				return null;
			}
			// This direct cast throws if the lookup returns another type, whereas
			// CurrentDatabaseFunction's as-cast gives null.
			MelmeTro.core.DaemonConnectionInfo info = (MelmeTro.core.DaemonConnectionInfo)this.Context.GetConnectionInfo(connectionName);
			if (info == null)
			{
				return null;
			}
			return info.GetDatabase();
		}
	}

	internal sealed class CurrentDatabaseFunction : ConnectionFunctionBase
	{
		public CurrentDatabaseFunction(DaemonSession context) : base(context, ResponseParser.DecodeStringAlternate(1, 333530296, 'P'), 16, 1, 1)
		{
		}

		static CurrentDatabaseFunction()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override object Evaluate(object[] args)
		{
			if (args == null || args.Length <= 0)
			{
				return null;
			}
			string connectionName = (string)args[0];
			if (connectionName == null)
			{
				return null;
			}
			// Because this is an as-cast, connection info of another type also gives null.
			MelmeTro.core.DaemonConnectionInfo info = this.Context.GetConnectionInfo(connectionName) as MelmeTro.core.DaemonConnectionInfo;
			if (info == null)
			{
				return null;
			}
			return info.GetDatabase();
		}
	}

	internal sealed class TimeZoneOffsetFunction : ConnectionFunctionBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct OffsetState
		{
			internal bool IsSet;

			internal ConnectionInfo2 Offset;
		}

		/// <summary>
		/// Exactly three arguments: key, scope and session name, which Evaluate reads back from
		/// last to first.
		/// </summary>
		public TimeZoneOffsetFunction(DaemonSession context) : base(context, StringResolver.DecodeString(10L, null, 994097143, 7), 16, 3, 3)
		{
		}

		static TimeZoneOffsetFunction()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override object Evaluate(object[] args)
		{
			string sessionName = (string)args[2];
			string scope = (string)args[1];
			string key = (string)args[0];
			SessionConnectorBase session = (SessionConnectorBase)this.Context.GetSession(sessionName);
			object settings;
			// Scope is matched case-insensitively against one resolved value. A match reads
			// PrimarySession; any other scope reads FallbackSession.
			if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.ConnectionOption.DecodeString(4, 1116058002, 1), scope))
			{
				settings = session.GetRenameTarget().PrimarySession;
			}
			else
			{
				settings = session.GetRenameTarget().FallbackSession;
			}
			// The chosen settings object must be a ConnectionSettings7 or the cast throws. Its
			// value for key is the result.
			return ((ConnectionSettings7)settings).GetValue(key);
		}

		/// <summary>
		/// Returns the zone's UTC offset at the given time.
		/// </summary>
		internal static TimeSpan GetOffset<T0>(T0 zone, DateTime time, short key1, int key2) where T0 : TimeZone
		{
			return zone.GetUtcOffset(time);
		}
	}

	internal sealed class DateDifferenceFunction : ConnectionFunctionBase
	{
		internal sealed class FormatState
		{
			internal TdsSession Options;

			internal ConnectionInfo Settings;
		}

		public DateDifferenceFunction(DaemonSession context) : base(context, StringResolver.DecodeString(0L, null, 994084891, 3), 16, 2, 2)
		{
		}

		static DateDifferenceFunction()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override object Evaluate(object[] args)
		{
			MelmeTro.core.MIRORELDateTime start;
			// Each date may arrive as text or as an MIRORELDateTime; any other type makes the cast
			// throw.
			if (args[0] is string)
			{
				start = MelmeTro.core.MIRORELDateTime.Parse((string)args[0]);
			}
			else
			{
				start = (MelmeTro.core.MIRORELDateTime)args[0];
			}
			MelmeTro.core.MIRORELDateTime end;
			if (args[1] is string)
			{
				end = MelmeTro.core.MIRORELDateTime.Parse((string)args[1]);
			}
			else
			{
				end = (MelmeTro.core.MIRORELDateTime)args[1];
			}
			// Both values are converted to DateTime, with start passed before end, before
			// SubtractDates works out the span.
			TimeSpan difference = EvdeFen.Functions.OCTET_LENGTH.SubtractDates(start.GetDateTime(), end.GetDateTime(), 958, 977);
			// Arguments are evaluated left to right, and the first two take difference by ref. So
			// difference.Seconds is read only after both calls have had the chance to change it,
			// and reordering the arguments could change the text.
			return string.Format(StringResolver.DecodeString(9L, null, 994084883, 0), MelmeTro.Formatters.greaterthan.PickTimeSpanUnit(ref difference, 705, 710), nsoftware.IPWorksEncrypt.DefaultEEzRandEvents.ComputeTimeSpanCode(ref difference, 754, 'ʝ'), difference.Seconds);
		}

		internal static DbParameter GetParameter<T0>(T0 parameters, int index, short key1, char key2) where T0 : DbParameterCollection
		{
			// The as-cast gives null instead of throwing when the entry is not a DbParameter.
			return parameters[index] as DbParameter;
		}
	}
}
