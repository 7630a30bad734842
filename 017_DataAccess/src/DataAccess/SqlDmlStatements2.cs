/*
 * Turns a token stream from a shared SqlTokenizer into update, insert and select statement
 * objects, each parsed by a constructor that consumes tokens in a fixed order. The update
 * statement stores its mode, target and flag in a ConfigEntry and keeps an ordered list of
 * column/value assignments. Insert and select share a base constructor that first reads a name
 * list, a parse state and a table reference, then each reads its own repeated token values. Every
 * statement also has a parameterless constructor, which Clone uses to build a fresh instance
 * before copying the parsed fields into it.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class SqlUpdateStatement2 : SqlStatement
	{
		/// <summary>
		/// Assignments are kept in parse order, so FindAssignment and GetColumnNames both see them
		/// in the order they appeared.
		/// </summary>
		private SqlCollection<SqlAssignment> assignments;

		/// <summary>
		/// Holds the parsed mode in Source, the target name in Key and the optional flag in
		/// IsActive.
		/// </summary>
		private ReaderCodec.ConfigEntry entry;

		/// <summary>
		/// Used by Clone: it starts with the flag false, no mode or target, and an empty assignment
		/// list.
		/// </summary>
		public SqlUpdateStatement2() : base((Dialect)null)
		{
			entry = new ReaderCodec.ConfigEntry();
			bool flag = false;
			entry.IsActive = flag;
			this.assignments = new SqlCollection<SqlAssignment>();
		}

		public SqlUpdateStatement2(SqlTokenizer tokenizer) : base((Dialect)null)
		{
			entry = new ReaderCodec.ConfigEntry();
			entry.IsActive = false;
			this.assignments = new SqlCollection<SqlAssignment>();
			// The first token must match one of two expected tokens; that match alone picks
			// Standard or Extended mode.
			object token = tokenizer.NextToken();
			if (MelmeTro.core.Utilities.StringEquals(token as SqlToken, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0012', 278982500)))
			{
				entry.Source = Endpoint.Standard;
			}
			else if (MelmeTro.core.Utilities.StringEquals((SqlToken)token, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 7, 675261713)))
			{
				entry.Source = Endpoint.Extended;
			}
			else
			{
				// The error message is formatted with the offending token's value and the
				// tokenizer's current position.
				string message = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEODataEvents), 5, 1094179386);
				object[] args = new object[2];
				args[0] = ((SqlToken)token).Value;
				args[1] = (object)tokenizer.CurrentPosition();
				throw tokenizer.MalformedSql(ErrorMessages.FormatMessage(message, args));
			}
			token = tokenizer.NextToken();
			// When this token matches, a second fixed token is required after it, and only then is
			// the flag set to true; otherwise the token just read is treated as the target.
			if (MelmeTro.core.Utilities.StringEquals((SqlToken)token, MelmeTro.Formatters.toitalic.Ⴃ(991534048, '\u008A', 1)))
			{
				tokenizer.EnsureNextToken(MelmeTro.Formatters.toitalic.Ⴃ(991534055, '\u0013', 3));
				token = tokenizer.NextToken();
				bool flag = true;
				entry.IsActive = flag;
			}
			// An empty token here means the input ended before a target name, so parsing stops
			// with an error.
			if (((SqlToken)token).IsEmpty())
			{
				string message2 = TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlAlterTableStatement), 8, 1094179383);
				object[] args2 = new object[2];
				args2[0] = ((SqlToken)token).Value;
				args2[1] = (object)tokenizer.CurrentPosition();
				throw tokenizer.MalformedSql(ErrorMessages.FormatMessage(message2, args2));
			}
			entry.Key = ((SqlToken)token).Value;
			// Extended mode builds exactly one assignment under a fixed column name and returns,
			// so the loop below never runs in that mode.
			if (entry.Source == Endpoint.Extended)
			{
				SqlAssignment single = new SqlAssignment();
				single.ColumnName = MelmeTro.core.MIMEPart.Ⴃ(null, 5, '/', 278965952);
				// The lookahead lets an optional token be consumed only when it is present;
				// otherwise the required tokens that follow are checked against the same position.
				token = tokenizer.LookaheadToken2();
				if (MelmeTro.core.Utilities.StringEquals((SqlToken)token, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675265712)))
				{
					tokenizer.NextToken();
				}
				tokenizer.EnsureNextToken(MelmeTro.Formatters.toitalic.Ⴃ(991494803, 't', 7));
				tokenizer.EnsureNextToken(DaemonDataSourceFactory.ResolveName('\u0012', 6, 1485120576, typeof(EvdeFen.Functions.RAND)));
				token = tokenizer.NextToken();
				single.Value = ((SqlToken)token).Value;
				assignments.Add(single);
				return;
			}
			// Standard mode reads column, separator, value triples until the token after a value
			// is not the list separator.
			while (true)
			{
				SqlAssignment assignment = new SqlAssignment();
				token = tokenizer.NextToken();
				string keyword = TDS.Core.TDS_Token.DecodeCachedString(typeof(TreeNode2), 8, 1094127476);
				string tokenValue = ((SqlToken)token).Value;
				// One keyword, matched case-insensitively, is stored under a fixed column name
				// instead of the token text.
				if (MelmeTro.core.Utilities.EqualIgnoreCase(keyword, tokenValue))
				{
					assignment.ColumnName = TDS.Core.TDS_Token.DecodeCachedString(typeof(ReplicationTable), 5, 1094127481);
				}
				else
				{
					assignment.ColumnName = ((SqlToken)token).Value;
				}
				tokenizer.EnsureNextToken(ResponseParser.DecodeStringAlternate(0, 333513747, '\u0004'));
				assignment.Value = tokenizer.NextToken().Value;
				assignments.Add(assignment);
				// Peeking rather than reading leaves a non-separator token in the stream for
				// whatever parses next; the separator itself is consumed only when the loop
				// continues.
				token = tokenizer.LookaheadToken2();
				if (!MelmeTro.core.Utilities.StringEquals(token as SqlToken, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 3, 675265673)))
				{
					break;
				}
				tokenizer.NextToken();
			}
		}

		public bool GetFlag()
		{
			bool result = entry.IsActive;
			return result;
		}

		public Endpoint GetKind()
		{
			Endpoint result = entry.Source;
			return result;
		}

		public string GetTarget()
		{
			// Key is typed IComparable, but the constructor only ever stores token Value strings
			// there, so the cast holds for parsed statements.
			IComparable comparable = entry.Key;
			return (string)comparable;
		}

		/// <summary>
		/// Returns the first assignment whose column name matches case-insensitively, so a later
		/// duplicate column is never returned; null when nothing matches.
		/// </summary>
		public SqlAssignment FindAssignment(string columnName)
		{
			foreach (SqlAssignment assignment in assignments)
			{
				if (MelmeTro.core.Utilities.EqualIgnoreCase(assignment.ColumnName, columnName))
				{
					return assignment;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new list on each call, in parse order and keeping duplicates.
		/// </summary>
		public MelmeTro.core.j2cs.JavaArrayList<string> GetColumnNames()
		{
			MelmeTro.core.j2cs.JavaArrayList<string> names = new MelmeTro.core.j2cs.JavaArrayList<string>();
			foreach (SqlAssignment assignment in assignments)
			{
				names.Add(assignment.ColumnName);
			}
			return names;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
		}

		/// <summary>
		/// The clone gets its own ConfigEntry with each field copied across, and a cloned
		/// assignment list.
		/// </summary>
		public override object Clone()
		{
			SqlUpdateStatement2 clone = new SqlUpdateStatement2();
			Endpoint source = entry.Source;
			clone.entry.Source = source;
			clone.entry.Key = (string)entry.Key;
			bool isActive = entry.IsActive;
			clone.entry.IsActive = isActive;
			clone.assignments = (SqlCollection<SqlAssignment>)assignments.Clone();
			return clone;
		}

		/// <summary>
		/// The runtime runs this once, before the type is first used; the other classes in this
		/// file do the same.
		/// </summary>
		static SqlUpdateStatement2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	internal sealed class SqlAssignment
	{
		public string ColumnName;

		public object Value;

		public SqlAssignment()
		{
		}

		static SqlAssignment()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	internal abstract class SqlBaseStatement : SqlStatement
	{
		protected ParseState Source;

		protected SqlTableReference Reference;

		protected MelmeTro.core.j2cs.JavaArrayList<string> Names = new MelmeTro.core.j2cs.JavaArrayList<string>();

		protected MelmeTro.core.j2cs.JavaArrayList<string> Keywords = new MelmeTro.core.j2cs.JavaArrayList<string>();

		protected SqlBaseStatement()
			: base((Dialect)null)
		{
		}

		/// <summary>
		/// The three helpers all read from the same tokenizer, so their order fixes the statement
		/// layout: names first, then a required token, then the state, then the table reference.
		/// </summary>
		protected SqlBaseStatement(SqlTokenizer tokenizer)
			: base((Dialect)null)
		{
			JoinClauseParser joinParser = new JoinClauseParser(tokenizer, Names);
			joinParser.ParseJoinTokens();
			tokenizer.EnsureNextToken(MelmeTro.Formatters.toitalic.Ⴃ(991533899, '¯', 6));
			ExpressionStateTracker tracker = new ExpressionStateTracker(tokenizer);
			tracker.AdvanceStates();
			Source = tracker.CurrentState();
			TableReferenceParser tableParser = new TableReferenceParser(tokenizer);
			tableParser.ParseTableReference();
			Reference = tableParser.GetQueryInfo();
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
		}

		/// <summary>
		/// Converts the string form of value in the given base; for example "ff" in base 16 gives
		/// 255. The cast throws if value is not a string, and Convert rejects bases other than 2,
		/// 8, 10 and 16.
		/// </summary>
		internal static int ParseIntWithRadix<T0>(T0 value, int fromBase, int seed, int key) where T0 : class
		{
			return System.Convert.ToInt32((string)(object)value, fromBase);
		}

		/// <summary>
		/// Succeeds only if the text matches one of the given formats exactly; otherwise
		/// DateTime.ParseExact throws FormatException.
		/// </summary>
		internal static DateTime ParseDateExact<T0, T1>(T0 value, string[] formats, T1 provider, DateTimeStyles styles, char seed, int key) where T0 : class where T1 : IFormatProvider
		{
			return DateTime.ParseExact((string)(object)value, formats, (IFormatProvider)(object)provider, styles);
		}
	}

	internal sealed class SqlInsertStatement2 : SqlBaseStatement
	{
		private ParseException.ErrorSet options;

		public SqlInsertStatement2()
		{
			options = new ParseException.ErrorSet();
			SqlCollection<SqlAssignment> items = new SqlCollection<SqlAssignment>();
			options.Items = items;
		}

		/// <summary>
		/// After the base parse, a required token leads a separator-delimited list of values, each
		/// added to Keywords.
		/// </summary>
		public SqlInsertStatement2(SqlTokenizer tokenizer)
			: base(tokenizer)
		{
			options = new ParseException.ErrorSet();
			SqlCollection<SqlAssignment> items = new SqlCollection<SqlAssignment>();
			options.Items = items;
			tokenizer.EnsureNextToken(MelmeTro.core.ConnectionOption.DecodeString(11, 1116033578, 4));
			RequestTokenReader reader = new RequestTokenReader(tokenizer);
			while (true)
			{
				reader.ReadTokenValues();
				Keywords.Add(reader.GetRequestValue());
				object token = tokenizer.LookaheadToken2();
				if (!MelmeTro.core.Utilities.StringEquals((SqlToken)token, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 2, 675265672)))
				{
					break;
				}
				tokenizer.NextToken();
			}
			object next = tokenizer.LookaheadToken2();
			// An optional trailing section follows a specific token: tokens are then read in
			// name/value pairs until lookahead finds an empty token. At least one pair is read
			// once the section starts.
			if (MelmeTro.core.Utilities.StringEquals((SqlToken)next, ResponseParser.DecodeStringAlternate(2, 333530292, '\u0097')))
			{
				tokenizer.NextToken();
				do
				{
					SqlAssignment assignment = new SqlAssignment();
					assignment.ColumnName = tokenizer.NextToken().Value;
					assignment.Value = tokenizer.NextToken().Value;
					options.Items.Add(assignment);
					next = tokenizer.LookaheadToken2();
				}
				while (!((SqlToken)next).IsEmpty());
			}
		}

		public override object Clone()
		{
			SqlInsertStatement2 clone = new SqlInsertStatement2();
			clone.options.Items = (SqlCollection<SqlAssignment>)options.Items.Clone();
			// These fields are assigned by reference, so the clone and the original share the same
			// Keywords and Names lists and the same table reference.
			clone.Keywords = Keywords;
			clone.Reference = Reference;
			clone.Source = Source;
			clone.Names = Names;
			return clone;
		}

		static SqlInsertStatement2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	internal sealed class SqlSelectStatement2 : SqlBaseStatement
	{
		public SqlSelectStatement2()
		{
		}

		public SqlSelectStatement2(SqlTokenizer tokenizer)
			: base(tokenizer)
		{
			// Select reads one required token after the base parse, then the same
			// separator-delimited value list that insert reads.
			tokenizer.EnsureNextToken(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '»', 278974328));
			RequestTokenReader reader = new RequestTokenReader(tokenizer);
			while (true)
			{
				reader.ReadTokenValues();
				Keywords.Add(reader.GetRequestValue());
				object token = tokenizer.LookaheadToken2();
				if (!MelmeTro.core.Utilities.StringEquals(token as SqlToken, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675265676)))
				{
					break;
				}
				tokenizer.NextToken();
			}
		}

		public override object Clone()
		{
			SqlSelectStatement2 clone = new SqlSelectStatement2();
			clone.Keywords = Keywords;
			clone.Reference = Reference;
			clone.Source = Source;
			clone.Names = Names;
			return clone;
		}

		static SqlSelectStatement2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	/// <summary>
	/// A table name with its alias; both fields are readonly and set only in the constructor.
	/// </summary>
	internal sealed class SqlTableReference
	{
		public readonly string Name;

		public readonly string Alias;

		public SqlTableReference(string name, string alias)
		{
			Name = name;
			Alias = alias;
		}

		static SqlTableReference()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
