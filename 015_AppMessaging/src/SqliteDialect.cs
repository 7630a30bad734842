/*
 * Describes a database reached through the connection type named by ProviderTypeName, sharing one
 * static NativeSqliteDialect as its SQL dialect. Booleans are stored as integers: MapDbType turns
 * Boolean into Int32, ConvertValue turns true and false into 1 and 0, and BooleanLiteralModifier
 * rewrites matching literals before a statement is built. BuildStatementInternal is the main path.
 * It can rewrite DATEPART columns to strftime, checks and rewrites auto-increment columns in
 * CREATE TABLE, applies the boolean rewrite, then builds the SQL.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class SqliteDialect : ProviderBase
	{
		public const string ProviderTypeName = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";

		public SqliteDialect() : base()
		{
		}

		public override string GetDefaultProviderName()
		{
			return ProviderTypeName;
		}
		public override EvdeFen.Sql.Dialect GetDialect()
		{
			return GENERIC_DIALECT;
		}
		private static EvdeFen.Sql.Dialect GENERIC_DIALECT = new NativeSqliteDialect();
		public override DbType MapDbType(DbType dbType)
		{
			if (dbType == DbType.Boolean)
				return DbType.Int32;
			return dbType;
		}

		/// <summary>
		/// Null stays null, and Time values become their string form straight away. A bool becomes
		/// 1 or 0 and then goes through the base conversion like any other value.
		/// </summary>
		public override object ConvertValue(object obj, DbType type)
		{
			if (obj == null)
				return null;
			if (type == DbType.Time)
				return obj.ToString();
			if (type == DbType.Boolean && obj is bool)
				obj = ((bool)obj) ? 1 : 0;
			return base.ConvertValue(obj, type);
		}

		public override string TimeTypeName()
		{
			return "datetime";
		}

		public override string GetDateTypeName()
		{
			return "date";
		}

		public override string DateTimeTypeName()
		{
			return "datetime";
		}

		public override string DoubleTypeName()
		{
			return "double";
		}

		public override bool SupportsBatchInsert()
		{
			return false;
		}

		public override string GetDecimalTypeName(int precision, int scale)
		{
			return "decimal";
		}

		protected internal override int GetMaxPrecision()
		{
			return 31;
		}

		public override string Int64TypeName()
		{
			return "bigint"; // 64bit
		}

		public override string Int32TypeName()
		{
			return "integer"; // 32bit
		}

		public override string TinyIntTypeName()
		{
			return "tinyint";
		}

		public override string BooleanTypeName()
		{
			return "tinyint";
		}

		public override string MaxStringTypeName()
		{
			return "TEXT";
		}

		public override string GetStringTypeName(bool needMaxLen, int length)
		{
			return "nvarchar(" + length + ")";
		}
		public override string QuoteFormat()
		{
			return "[{0}]";
		}

		protected internal override ProviderBase CreateInstance()
		{
			return new SqliteDialect();
		}
		/// <summary>
		/// clearalias turns on the DATEPART rewrite of select columns; BuildSelect passes false.
		/// The statement is set on the builder at the start and again after the boolean rewrite, so
		/// the builder works from the statement as it stands after Modify.
		/// </summary>
		protected internal string BuildStatementInternal(SqlParser p, bool clearalias)
		{
			SqlBuilder builder = SqlBuilder.CreateBuilder(GetDialect());
			builder.SetBuildOptions(GetRebuildOptions());
			builder.SetStatement(p.GetStatement());

			SqlCollection<SqlColumn> columns = null;

			if (clearalias && p.GetSelect() != null)
			{
				columns = new SqlCollection<SqlColumn>();
				foreach (SqlColumn t in p.GetSelect().GetColumns())
				{
					if (t is SqlFormulaColumn)
						columns.Add((SqlColumn)(Visit((SqlFormulaColumn) t)));
					else
						columns.Add(t);
				}
			}

			if (p.GetCreateTable() != null)
			{
				SqlColumnDefinition autoIdColumn = null;
				int pkCount = 0;
				// Key columns are counted while each auto-increment column is checked. A column
				// counts as auto-increment only when its AutoIncrement text is neither null nor
				// empty.
				foreach (SqlColumnDefinition columnDefinition in p.GetCreateTable().GetColumnDefinitions())
				{
					if (columnDefinition.AutoIncrement != null && columnDefinition.AutoIncrement.Length > 0)
					{
						// if a column is AI, it must be key.
						if (!columnDefinition.IsKey)
							throw ErrorMessages3.CreateException(406);
						// at most one AI column is allowed.
						if (autoIdColumn != null)
							throw ErrorMessages3.CreateException(407);

						string t = columnDefinition.DataType;
						// AI column can be only int
						if (!StringHelper.EqualsIgnoreCase(t, "INTEGER") && !StringHelper.EqualsIgnoreCase(t, "INT"))
							throw ErrorMessages3.CreateException(408);
						autoIdColumn = columnDefinition;
					}
					if (columnDefinition.IsKey)
						pkCount++;
				}

				// The key moves into the column's own text: IsKey is cleared, AutoIncrement
				// becomes PRIMARY KEY AUTOINCREMENT, and the type is set to Int32TypeName, which
				// is integer. A key column id INT marked auto-increment therefore ends up as
				// integer PRIMARY KEY AUTOINCREMENT and is no longer flagged as a key.
				if (autoIdColumn != null)
				{
					if (pkCount > 1)
						throw ErrorMessages3.CreateException(409);  // pkCount must be 1 if the pk exists.
					autoIdColumn.IsKey = false;
					autoIdColumn.AutoIncrement = "PRIMARY KEY AUTOINCREMENT";
					autoIdColumn.DataType = Int32TypeName();
				}
			}

			SqliteDialect.BooleanLiteralModifier modifier = new SqliteDialect.BooleanLiteralModifier(this);
			modifier.Modify(p);

			builder.SetStatement(p.GetStatement());

			if (columns != null)
				builder.SetColumns(columns);

			return builder.Build();
		}

		public override string BuildSelect(SqlParser p)
		{
			return BuildStatementInternal(p, false);
		}

		/// <summary>
		/// Rewrites literal values, not parameters, while visiting a statement. A value is
		/// rewritten when the parent's mapped type for its type code equals ToDbTypeFromCode(11)
		/// and its own type code is 3. The value is then read as a bool, converted through the
		/// parent's ConvertValue, and re-emitted as a literal typed with the mapped type. Every
		/// other expression goes to the base visitor.
		/// </summary>
		internal sealed class BooleanLiteralModifier : SqlModifier
		{
			private SqliteDialect parent;

			public BooleanLiteralModifier(SqliteDialect parent)
			{
				this.parent = parent;
			}

			protected override SqlExpression Visit(SqlExpression e)
			{
				if (e is SqlValueExpression)
				{
					SqlValueExpression v = (SqlValueExpression)e;
					if (v.IsEvaluatable() && v.IsParameter() == false)
					{
						object obj = null;
						SqlValue value = v.Evaluate();
						DbType type = parent.MapDbType(ProviderHelper.ToDbTypeFromCode(value.GetDataType()));
						if (type == ProviderHelper.ToDbTypeFromCode(11) && value.GetDataType() == 3)
						{
							obj = value.GetValueAsBool(false);
							object aobj = parent.ConvertValue(obj, ProviderHelper.ToDbTypeFromCode(value.GetDataType()));
							return new SqlValueExpression(new SqlValue((int)type, aobj, null));
						}
					}
				}
				return base.Visit(e);
			}
		}
		public override string BuildRenameSql(string tableExpr, string tableName)
		{
			return BuildRenameTableSql(tableExpr, tableName);
		}

		internal static string BuildRenameTableSql(string tableExpr, string tableName)
		{
			TextBuilder sb = new TextBuilder();
			sb.Append("ALTER TABLE ");
			sb.Append(tableExpr);
			sb.Append(" RENAME TO ");
			sb.Append(tableName);
			return sb.ToString();
		}
		/// <summary>
		/// Names containing [ or ] cannot sit inside the bracket format. They are wrapped in double
		/// quotes instead, with embedded double quotes doubled, so a]b becomes "a]b" while ab
		/// becomes [ab].
		/// </summary>
		public override string FormatQuoted(string name)
		{
			if (!StringUtil.IsNullOrEmpty(name))
			{
				if (name.IndexOf('[') != -1 || name.IndexOf(']') != -1)
				{
					name = StringUtil.Replace(name, "\"", "\"\"");
					return '"' + name + '"';
				}
			}
			return string.Format(QuoteFormat(), name);
		}
		public override bool SupportsAutoIncrement()
		{
			return true;
		}

		public override bool SupportsNationalStrings()
		{
			return false;
		}

		public override bool SupportsDuplicateKeyUpdate()
		{
			return true;
		}

		public override bool SupportsSelectLimit()
		{
			return false;
		}

		public override bool SupportsTransactions()
		{
			return true;
		}
		private SqlFormulaColumn Visit(SqlFormulaColumn source)
		{
			if (source.GetColumnName().ToUpper().Equals("DATEPART"))
				return visitDatePart(source);
			return source;
		}

		/// <summary>
		/// Only a DATEPART with exactly two arguments is rewritten. The first argument, as
		/// lowercase text, picks a strftime pattern, and the second is the date expression.
		/// DATEPART(mm, col) becomes strftime with pattern %m and col, keeping the alias. An
		/// unrecognised interval leaves the column unchanged.
		/// </summary>
		private SqlFormulaColumn visitDatePart(SqlFormulaColumn source)
		{
			if (source.GetParameters().Size() != 2)
				return source;

			string interval = source.GetParameters().Get(0).ToString().ToLower();
			SqlExpression sourceexpr = source.GetParameters().Get(1);

			string pattern = "";
			if (interval.Equals("year") || interval.Equals("yy") || interval.Equals("yyyy"))
				pattern = "%Y";
			else if (interval.Equals("month") || interval.Equals("mm") || interval.Equals("m"))
				pattern = "%m";
			else if (interval.Equals("day") || interval.Equals("dd") || interval.Equals("d"))
				pattern = "%d";
			else if (interval.Equals("hour") || interval.Equals("hh"))
				pattern = "%H";
			else if (interval.Equals("minute") || interval.Equals("mi") || interval.Equals("n"))
				pattern = "%M";
			else if (interval.Equals("second") || interval.Equals("ss") || interval.Equals("s"))
				pattern = "%S";
			else if (interval.Equals("week") || interval.Equals("wk") || interval.Equals("ww"))
				pattern = "%W";
			else if (interval.Equals("weekday") || interval.Equals("dw"))
				pattern = "%w";

			if (pattern.Equals(""))
				return source;

			SqlCollection<SqlExpression> exprs = new SqlCollection<SqlExpression>();
			exprs.Add(new SqlValueExpression(SqlValueType.STRING, pattern));
			exprs.Add(sourceexpr);

			return new SqlFormulaColumn("strftime", source.GetAlias(), exprs);
		}

	}
}
