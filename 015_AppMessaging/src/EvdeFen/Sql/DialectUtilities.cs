using System;
using System.Collections.Generic;
using System.Text;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Reading and writing of names, data types and column definitions shared by the dialects.
	/// </summary>
	public static class DialectUtilities
	{
		public static string ParseIdentifierName(SqlToken token, Dialect dialect)
		{
			return dialect != null ? dialect.ParseIdentifierName(token) : token.Value;
		}

		/// <summary>
		/// Reads a data type: its name (several words when they form one of the known types, or
		/// any run of words when no list is given) and the factors in brackets, as in
		/// DECIMAL(10, 2) or VARCHAR(MAX).
		/// </summary>
		public static DataTypeDefinition ParseDataType(SqlTokenizer tokenizer, string[] knownTypes)
		{
			SqlToken first = tokenizer.NextIdentifier();
			string name = first.Value;
			if (knownTypes != null)
			{
				string best = null;
				int bestWords = 0;
				foreach (string known in knownTypes)
				{
					if (known == null)
					{
						continue;
					}
					string[] words = known.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length <= bestWords || !first.Equals(words[0]))
					{
						continue;
					}
					bool match = true;
					for (int i = 1; i < words.Length && match; i++)
					{
						match = tokenizer.LookaheadToken(i).Equals(words[i]);
					}
					if (match)
					{
						best = known;
						bestWords = words.Length;
					}
				}
				if (best != null)
				{
					for (int i = 1; i < bestWords; i++)
					{
						tokenizer.NextToken();
					}
					name = first.Quoted ? first.Value : JoinWords(first.Value, best);
				}
			}
			else
			{
				StringBuilder words = new StringBuilder(name);
				while (IsTypeWord(tokenizer.LookaheadToken2()))
				{
					words.Append(' ').Append(tokenizer.NextToken().Value);
				}
				name = words.ToString();
			}
			List<string> factors = new List<string>();
			if (tokenizer.LookaheadToken2().Kind == TokenKind.Open)
			{
				tokenizer.NextToken();
				while (true)
				{
					SqlToken factor = tokenizer.EnsureNextToken();
					if (factor.Kind == TokenKind.Operator && factor.Value == "-")
					{
						factor = tokenizer.EnsureNextToken();
						factors.Add("-" + factor.Value);
					}
					else
					{
						factors.Add(factor.Value);
					}
					if (!tokenizer.LookaheadToken2().Equals(","))
					{
						break;
					}
					tokenizer.NextToken();
				}
				tokenizer.EnsureNextToken(")");
			}
			return new DataTypeDefinition(name, factors.ToArray());
		}

		private static string JoinWords(string first, string known)
		{
			int space = known.IndexOf(' ');
			return space < 0 ? first : first + known.Substring(space);
		}

		/// <summary>
		/// Words that continue a type name, as in DOUBLE PRECISION or CHARACTER VARYING.
		/// </summary>
		private static bool IsTypeWord(SqlToken token)
		{
			if (token.Kind != TokenKind.Identifier || token.Quoted)
			{
				return false;
			}
			string word = token.Value.ToUpperInvariant();
			return word == "PRECISION" || word == "VARYING" || word == "CHARACTER" || word == "CHAR" || word == "LARGE"
				|| word == "OBJECT" || word == "ZONE" || word == "UNSIGNED" || word == "SIGNED";
		}

		/// <summary>
		/// Reads name, data type and the column constraints that follow: [NOT] NULL, PRIMARY KEY,
		/// UNIQUE, DEFAULT value, and AUTO_INCREMENT, AUTOINCREMENT or IDENTITY[(seed, step)].
		/// </summary>
		public static SqlColumnDefinition ParseColumnDefinition(SqlTokenizer tokenizer, string[] knownTypes, Dialect dialect)
		{
			SqlColumnDefinition column = new SqlColumnDefinition();
			column.ColumnName = ParseIdentifierName(tokenizer.NextIdentifier(), dialect);
			DataTypeDefinition type = ParseDataType(tokenizer, knownTypes);
			column.DataType = type.GetDataType();
			if (type.GetFactors().Length >= 1)
			{
				column.ColumnSize = type.GetFactors()[0];
			}
			if (type.GetFactors().Length >= 2)
			{
				column.Scale = type.GetFactors()[1];
			}
			while (true)
			{
				SqlToken token = tokenizer.LookaheadToken2();
				if (token.Equals("NOT") && tokenizer.LookaheadToken(2).Kind == TokenKind.Null)
				{
					tokenizer.NextToken();
					tokenizer.NextToken();
					column.IsNullable = false;
				}
				else if (token.Kind == TokenKind.Null)
				{
					tokenizer.NextToken();
					column.IsNullable = true;
				}
				else if (token.Equals("PRIMARY"))
				{
					tokenizer.NextToken();
					tokenizer.EnsureNextToken("KEY");
					column.IsKey = true;
				}
				else if (token.Equals("UNIQUE"))
				{
					tokenizer.NextToken();
					column.IsUnique = true;
				}
				else if (token.Equals("DEFAULT"))
				{
					tokenizer.NextToken();
					SqlToken value = tokenizer.EnsureNextToken();
					if (value.Kind == TokenKind.Operator && value.Value == "-")
					{
						column.DefaultValue = "-" + tokenizer.EnsureNextToken().Value;
					}
					else
					{
						column.DefaultValue = value.Kind == TokenKind.Str ? SqlTokenizer.Quote(value.Value) : value.Value;
					}
				}
				else if (token.Equals("AUTO_INCREMENT") || token.Equals("AUTOINCREMENT") || token.Equals("IDENTITY"))
				{
					tokenizer.NextToken();
					StringBuilder text = new StringBuilder(token.Value.ToUpperInvariant());
					if (token.Equals("IDENTITY") && tokenizer.LookaheadToken2().Kind == TokenKind.Open)
					{
						text.Append('(');
						tokenizer.NextToken();
						while (tokenizer.LookaheadToken2().Kind != TokenKind.Close && !tokenizer.LookaheadToken2().IsEmpty())
						{
							SqlToken part = tokenizer.NextToken();
							text.Append(part.Value);
							if (part.Equals(","))
							{
								text.Append(' ');
							}
						}
						tokenizer.EnsureNextToken(")");
						text.Append(')');
					}
					column.AutoIncrement = text.ToString();
				}
				else
				{
					break;
				}
			}
			return column;
		}

		/// <summary>
		/// TYPE, TYPE(size) or TYPE(size, scale); a missing or zero size, or a zero scale, is left
		/// out.
		/// </summary>
		public static string AppendDataType(string dataType, string size, string scale)
		{
			StringBuilder text = new StringBuilder(dataType ?? "");
			if (!IsEmptyFactor(size))
			{
				text.Append('(').Append(size);
				if (!IsEmptyFactor(scale))
				{
					text.Append(", ").Append(scale);
				}
				text.Append(')');
			}
			return text.ToString();
		}

		private static bool IsEmptyFactor(string factor)
		{
			if (string.IsNullOrEmpty(factor))
			{
				return true;
			}
			int number;
			return int.TryParse(factor, out number) && number <= 0;
		}

		/// <summary>
		/// " name TYPE(size, scale)" followed by NOT NULL, DEFAULT and the auto-increment text
		/// when they apply; the name is quoted with the options (or only when needed).
		/// </summary>
		public static string BuildColumnDefinition(SqlColumnDefinition column, RebuildOptions options)
		{
			StringBuilder text = new StringBuilder(" ");
			string open;
			string close;
			text.Append(options != null && options.SplitPattern(out open, out close)
				? options.QuoteIdentifier(Dialect.Default.EncodeIdentifier(column.ColumnName, open, close))
				: SqlBuilder.QuoteIfNeeded(column.ColumnName));
			text.Append(' ').Append(AppendDataType(column.DataType, column.ColumnSize, column.Scale));
			if (!column.IsNullable)
			{
				text.Append(" NOT NULL");
			}
			if (!string.IsNullOrEmpty(column.DefaultValue))
			{
				text.Append(" DEFAULT ").Append(column.DefaultValue);
			}
			if (!string.IsNullOrEmpty(column.AutoIncrement))
			{
				text.Append(' ').Append(column.AutoIncrement);
			}
			return text.ToString();
		}

		/// <summary>
		/// The DbType code of a SQL type name; 16 (string) when the name is not known.
		/// </summary>
		public static int GetDataTypeCode(string dataType)
		{
			if (string.IsNullOrEmpty(dataType))
			{
				return 16;
			}
			string type = dataType.Trim().ToUpperInvariant();
			int bracket = type.IndexOf('(');
			if (bracket >= 0)
			{
				type = type.Substring(0, bracket).Trim();
			}
			switch (type)
			{
				case "BINARY":
				case "VARBINARY":
				case "BLOB":
				case "BYTEA":
				case "IMAGE":
				case "LONGBLOB":
					return 1;
				case "TINYINT":
					return 2;
				case "BIT":
				case "BOOL":
				case "BOOLEAN":
					return 3;
				case "MONEY":
				case "SMALLMONEY":
					return 4;
				case "DATE":
					return 5;
				case "DATETIME":
				case "DATETIME2":
				case "TIMESTAMP":
				case "SMALLDATETIME":
					return 6;
				case "DECIMAL":
				case "NUMERIC":
				case "DEC":
				case "NUMBER":
					return 7;
				case "DOUBLE":
				case "DOUBLE PRECISION":
				case "FLOAT":
					return 8;
				case "UNIQUEIDENTIFIER":
				case "UUID":
				case "GUID":
					return 9;
				case "SMALLINT":
				case "INT2":
					return 10;
				case "INT":
				case "INTEGER":
				case "INT4":
				case "MEDIUMINT":
					return 11;
				case "BIGINT":
				case "INT8":
				case "LONG":
					return 12;
				case "REAL":
				case "SINGLE":
					return 15;
				case "TIME":
					return 17;
				case "DATETIMEOFFSET":
					return 27;
				default:
					return 16;
			}
		}
	}
}
