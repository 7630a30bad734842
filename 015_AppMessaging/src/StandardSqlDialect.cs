/*
 * Standard SQL dialect that writes column definitions and table constraints using the
 * RebuildOptions given through SetRebuildOptions. BuildColumnDefinition classifies the data type
 * against fixed name lists and retries with the TypeMappings table when the type is unknown. It
 * then decides, per category, whether size and scale are written. BuildTableConstraint collects
 * key columns into one PRIMARY KEY clause and puts each unique column in its own UNIQUE clause.
 */
using EvdeFen.Sql;
using System;
using System.IO;


namespace App.Messaging
{
	internal class StandardSqlDialect : Dialect
	{
		/// <summary>
		/// Must be set before either build method runs, since both call QuoteIdentifierWithDot on
		/// it.
		/// </summary>
		private RebuildOptions rebuildOptions;
		public void SetRebuildOptions(RebuildOptions options)
		{
			this.rebuildOptions = options;
		}
		public override RebuildOptions GetRebuildOptions()
		{
			return this.rebuildOptions;
		}
		public override string BuildColumnDefinition(SqlColumnDefinition column)
		{
			string columnName = IdentifierFormatter.Format(column.ColumnName, this.rebuildOptions);
			columnName = this.rebuildOptions.QuoteIdentifierWithDot(columnName);
			string typeText = null;
			string dataType = column.DataType;
			string columnSize = column.ColumnSize;
			string scale = column.Scale;
			// A missing or non-numeric size counts as 0, which leaves the size out for character,
			// bit and blob types.
			int size = StringUtil.ToInt(columnSize, ((int)(0)));
			int category = StandardSqlDialect.GetTypeCategory(dataType);
			// Type names matched directly keep the caller's case, so "varchar" is written
			// lowercase. Mapped names come out as listed: "binary" maps to BLOB.
			if (category == StandardSqlDialect.UnknownType)
			{
				dataType = StandardSqlDialect.MapDataType(dataType);
				if (dataType != null)
				{
					category = StandardSqlDialect.GetTypeCategory(dataType);
				}
			}
			// Example: a column code of type varchar, size 20, not nullable and not a key, gives
			// the quoted name followed by varchar(20) NOT NULL.
			if (category == StandardSqlDialect.CharacterType)
			{
				if (size > 0)
				{
					typeText = StandardSqlDialect.FormatDataType(dataType, columnSize, null);
				}
				else
				{
					typeText = StandardSqlDialect.FormatDataType(dataType, null, null);
				}
			}
			else
			{
				if (category == StandardSqlDialect.IntegerType)
				{
					typeText = StandardSqlDialect.FormatDataType(dataType, null, null);
				}
				else
				{
					if (category == StandardSqlDialect.DecimalType)
					{
						// Decimal types pass size and scale as given, and FormatDataType leaves
						// out whichever is empty.
						typeText = StandardSqlDialect.FormatDataType(dataType, columnSize, scale);
					}
					else
					{
						if (category == StandardSqlDialect.BitType)
						{
							if (size > 0)
							{
								typeText = StandardSqlDialect.FormatDataType(dataType, columnSize, null);
							}
							else
							{
								typeText = StandardSqlDialect.FormatDataType(dataType, null, null);
							}
						}
						else
						{
							if (category == StandardSqlDialect.BlobType)
							{
								if (size > 0)
								{
									typeText = StandardSqlDialect.FormatDataType(dataType, columnSize, null);
								}
								else
								{
									typeText = StandardSqlDialect.FormatDataType(dataType, null, null);
								}
							}
							else
							{
								if (category == StandardSqlDialect.DateTimeType)
								{
									typeText = StandardSqlDialect.FormatDataType(dataType, null, null);
								}
								else
								{
									// The message uses the original DataType, not the mapped name.
									throw ErrorFactory2.Create("SQL Standard Dialect", "Unknown datatype: {0}.", new Object[]{column.DataType});
								}
							}
						}
					}
				}
			}
			string defaultClause = "";
			// The default text is appended as given, without quoting.
			if (!StringUtil.IsNullOrEmpty(column.DefaultValue))
			{
				defaultClause = "DEFAULT " + column.DefaultValue;
			}
			string nullClause = "";
			// Key columns never get NOT NULL here, whatever IsNullable says.
			if (!column.IsKey && !column.IsNullable)
			{
				nullClause = "NOT NULL";
			}
			TextBuilder builder = new TextBuilder();
			builder.Append(columnName);
			builder.Append(" ").Append(typeText);
			if (!StringUtil.IsNullOrEmpty(defaultClause))
			{
				builder.Append(" ").Append(defaultClause);
			}
			if (!StringUtil.IsNullOrEmpty(nullClause))
			{
				builder.Append(" ").Append(nullClause);
			}
			return builder.ToString();
		}
		public override string BuildTableConstraint(SqlCollection<SqlColumnDefinition> columns)
		{
			TextBuilder keys = new TextBuilder();
			TextBuilder uniques = new TextBuilder();
			// Key column id and unique column email give PRIMARY KEY(id), UNIQUE(email) with the
			// names quoted; two unique columns give two UNIQUE clauses.
			foreach (SqlColumnDefinition column in columns)
			{
				if (column.IsKey || column.IsUnique)
				{
					string name = IdentifierFormatter.Format(column.ColumnName, this.rebuildOptions);
					name = this.rebuildOptions.QuoteIdentifierWithDot(name);
					if (column.IsKey)
					{
						if (keys.Length > 0)
						{
							keys.Append(", ");
						}
						keys.Append(name);
					}
					if (column.IsUnique)
					{
						if (uniques.Length > 0)
						{
							uniques.Append(", ");
						}
						uniques.Append("UNIQUE(").Append(name).Append(")");
					}
				}
			}
			TextBuilder result = new TextBuilder();
			if (keys.Length > 0)
			{
				result.Append("PRIMARY KEY(").Append(keys.ToString()).Append(")");
			}
			if (uniques.Length > 0)
			{
				if (keys.Length > 0)
				{
					result.Append(", ");
				}
				result.Append(uniques.ToString());
			}
			// Returns null, not an empty string, when no column is a key or unique.
			if (result.Length <= 0)
			{
				return null;
			}
			return result.ToString();
		}
		private static int GetTypeCategory(string dataType)
		{
			if (StandardSqlDialect.ContainsType(StandardSqlDialect.CharacterTypes, dataType))
			{
				return StandardSqlDialect.CharacterType;
			}
			if (StandardSqlDialect.ContainsType(StandardSqlDialect.IntegerTypes, dataType))
			{
				return StandardSqlDialect.IntegerType;
			}
			if (StandardSqlDialect.ContainsType(StandardSqlDialect.DecimalTypes, dataType))
			{
				return StandardSqlDialect.DecimalType;
			}
			if (StandardSqlDialect.ContainsType(StandardSqlDialect.BitTypes, dataType))
			{
				return StandardSqlDialect.BitType;
			}
			if (StandardSqlDialect.ContainsType(StandardSqlDialect.BlobTypes, dataType))
			{
				return StandardSqlDialect.BlobType;
			}
			if (StandardSqlDialect.ContainsType(StandardSqlDialect.DateTimeTypes, dataType))
			{
				return StandardSqlDialect.DateTimeType;
			}
			return StandardSqlDialect.UnknownType;
		}
		/// <summary>
		/// Scans TypeMappings two entries at a time, comparing names ignoring case, so the array
		/// must keep an even length.
		/// </summary>
		private static string MapDataType(string dataType)
		{
			if (!StringUtil.IsNullOrEmpty(dataType))
			{
				for (int index = 0; index < StandardSqlDialect.TypeMappings.Length; index = index + 2)
				{
					if (StringUtil.EqualsIgnoreCase(dataType, StandardSqlDialect.TypeMappings[index]))
					{
						return StandardSqlDialect.TypeMappings[index + 1];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Scale is written only with a size: ("DECIMAL", "10", "2") gives DECIMAL(10, 2), and
		/// ("DECIMAL", null, "2") gives DECIMAL.
		/// </summary>
		private static string FormatDataType(string dataType, string size, string scale)
		{
			TextBuilder builder = new TextBuilder();
			builder.Append(dataType);
			if (!StringUtil.IsNullOrEmpty(size))
			{
				builder.Append("(").Append(size);
				if (!StringUtil.IsNullOrEmpty(scale))
				{
					builder.Append(", ").Append(scale);
				}
				builder.Append(")");
			}
			return builder.ToString();
		}
		/// <summary>
		/// A null list or a null type gives false.
		/// </summary>
		private static bool ContainsType(string[] types, string dataType)
		{
			if (types != null && dataType != null)
			{
				foreach (string type in types)
				{
					if (StringUtil.EqualsIgnoreCase(type, dataType))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Category codes are only compared with each other inside this class.
		/// </summary>
		private static readonly int UnknownType = -1;
		private static readonly int CharacterType = 1;
		private static readonly int IntegerType = 2;
		private static readonly int DecimalType = 3;
		private static readonly int BitType = 4;
		private static readonly int BlobType = 5;
		private static readonly int DateTimeType = 6;
		private static string[] CharacterTypes = new string[]{"CHAR", "CHARACTER", "VARCHAR", "CHARACTER VARYING", "CHAR VARYING", "NCHAR", "NATIONAL CHAR", "NATIONAL CHARACTER", "NCHAR VARYING", "NATIONAL CHAR VARYING", "NATIONAL CHARACTER VARYING"};
		private static string[] IntegerTypes = new string[]{"SMALLINT", "INT", "INTEGER", "REAL", "DOUBLE PRECISION", "BIGINT"};
		private static string[] DecimalTypes = new string[]{"FLOAT", "DEC", "DECIMAL", "NUMERIC"};
		private static string[] BitTypes = new string[]{"BIT", "BIT VARYING"};
		private static string[] BlobTypes = new string[]{"BLOB", "BINARY LARGE OBJECT"};
		private static string[] DateTimeTypes = new string[]{"DATE", "TIME", "TIMESTAMP"};
		/// <summary>
		/// Pairs of source name and target name, read as even and odd entries.
		/// </summary>
		private static string[] TypeMappings = new string[]{"VARCHAR", "VARCHAR", "BIT", "BIT", "BINARY", "BLOB", "BIGINT", "BIGINT", "INTEGER", "INTEGER", "SMALLINT", "SMALLINT", "FLOAT", "FLOAT", "DOUBLE", "DOUBLE PRECISION", "DECIMAL", "DECIMAL", "DATE", "DATE", "TIME", "TIME", "TIMESTAMP", "TIMESTAMP"};
	}
}
