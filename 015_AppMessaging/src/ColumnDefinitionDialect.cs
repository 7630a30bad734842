/*
 * Turns column definitions into SQL fragments and back. BuildColumnDefinition writes one column,
 * ParseColumnDefinition reads one from a token stream, and BuildTableConstraint gathers the key
 * columns into a PRIMARY KEY clause. In both builders, identifiers pass through
 * IdentifierFormatter with the shared static Specs options before they are quoted.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class ColumnDefinitionDialect : Dialect
	{
		public override string BuildColumnDefinition(SqlColumnDefinition c)
		{
			TextBuilder sb = new TextBuilder();
			sb.Append(" ").Append(Specs.QuoteIdentifierWithDot(IdentifierFormatter.Format(c.ColumnName, Specs)));
			sb.Append(" ").Append(DialectUtilities.AppendDataType(c.DataType, c.ColumnSize, c.Scale));
			// Key columns are written NOT NULL even when IsNullable is true.
			if (!c.IsNullable || c.IsKey)
			{
				sb.Append(" NOT NULL");
			}
			if (!c.AutoIncrement.Equals(""))
			{ // 空じゃなければAIを使用する。
				sb.Append(" ").Append(c.AutoIncrement); // AI定義は空でない限り有効化する。
			}
			return sb.ToString();
		}

		/// <summary>
		/// The optional clauses are accepted only in the order PRIMARY KEY, then NOT NULL, and each
		/// is checked by lookahead before it is consumed. The first data type factor becomes
		/// ColumnSize and the second becomes Scale.
		/// </summary>
		public override SqlColumnDefinition ParseColumnDefinition(SqlTokenizer t)
		{
			SqlToken tk = t.NextToken();
			SqlColumnDefinition cd = new SqlColumnDefinition();
			cd.ColumnName = ParseIdentifierName(tk);
			DataTypeDefinition s = DialectUtilities.ParseDataType(t, null);
			cd.DataType = s.GetDataType();
			if (s.GetFactors().Length >= 1)
				cd.ColumnSize = s.GetFactors()[0];
			if (s.GetFactors().Length >= 2)
				cd.Scale = s.GetFactors()[1];
			tk = t.LookaheadToken2();
			if (tk.Equals("PRIMARY"))
			{
				t.NextToken();
				t.EnsureNextToken("KEY");
				cd.IsKey = true;
			}
			tk = t.LookaheadToken2();
			if (tk.Equals("NOT"))
			{
				t.NextToken();
				t.EnsureNextToken("NULL");
				cd.IsNullable = false;
			}
			return cd;
		}

		public override string BuildTableConstraint(SqlCollection<SqlColumnDefinition> lcd)
		{
			TextBuilder sb = new TextBuilder();

			foreach (SqlColumnDefinition cd in lcd)
			{
				if (cd.IsKey)
				{
					if (sb.Length > 0)
						sb.Append(", ");
					sb.Append(Specs.QuoteIdentifierWithDot(IdentifierFormatter.Format(cd.ColumnName, Specs)));
				}
			}
			// With key columns a and b the result is PRIMARY KEY(a, b), using the quoted names.
			// With no key columns, the base class decides the result.
			if (sb.Length > 0)
			{
				sb.Insert(0, "PRIMARY KEY(");
				sb.Append(")");
				return sb.ToString();
			}
			return base.BuildTableConstraint(lcd);
		}

		private static RebuildOptions Specs = new RebuildOptions("\"{0}\"", "@{0}", true, false, true, true, false);
	}
}
