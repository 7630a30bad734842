using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using EvdeFen.Sql;

namespace DataAccess.SqlGeneration
{
	/// <summary>
	/// Shared pieces of the SQL generator: the entry point that picks the visitor for a command
	/// tree, and the conversions of columns and constants that the visitors have in common.
	/// </summary>
	internal static class ExpressionHelper
	{
		/// <summary>
		/// The list the values of an INSERT or UPDATE go to while such a tree is generated.
		/// </summary>
		[ThreadStatic]
		private static QueryParameterCollection generatedParameters;

		/// <summary>
		/// The SQL text of a command tree: a query becomes one SELECT; an insert or update whose
		/// tree reads values back becomes the statement and a SELECT, separated by ';'. The values
		/// set by an insert or update are added to parameters; a function tree names the stored
		/// procedure to call.
		/// </summary>
		public static string GenerateSql(DbProviderManifest manifest, DbCommandTree commandTree, QueryParameterCollection parameters,
			out CommandType commandType, string dialect, ref PatternMap<string, string> patterns)
		{
			commandType = CommandType.Text;
			string[] statements;
			if (commandTree is DbQueryCommandTree)
			{
				statements = new SqlQueryVisitor(manifest, ref patterns).BuildSql(((DbQueryCommandTree)commandTree).Query, dialect);
			}
			else if (commandTree is DbFunctionCommandTree)
			{
				EdmFunction function = ((DbFunctionCommandTree)commandTree).EdmFunction;
				commandType = CommandType.StoredProcedure;
				return function.StoreFunctionNameAttribute ?? function.Name;
			}
			else
			{
				SqlCommandGenerator generator = new SqlCommandGenerator(manifest);
				generatedParameters = parameters;
				try
				{
					if (commandTree is DbInsertCommandTree)
					{
						statements = generator.GenerateInsert((DbInsertCommandTree)commandTree, dialect, ref patterns);
					}
					else if (commandTree is DbUpdateCommandTree)
					{
						statements = generator.GenerateUpdate((DbUpdateCommandTree)commandTree, dialect, ref patterns);
					}
					else if (commandTree is DbDeleteCommandTree)
					{
						statements = generator.GenerateDelete((DbDeleteCommandTree)commandTree, dialect, ref patterns);
					}
					else
					{
						throw new NotSupportedException(MessageFormatter.Format("Command trees of type {0} are not supported.", new object[] { commandTree.GetType().Name }));
					}
				}
				finally
				{
					generatedParameters = null;
				}
			}
			return string.Join("; ", statements);
		}

		public static void ThrowNotSupported(DbExpression expression)
		{
			throw new NotSupportedException(MessageFormatter.Format("Expressions of kind {0} are not supported.", new object[] { expression.ExpressionKind }));
		}

		public static void ThrowUnsupported(DbExpression expression)
		{
			ThrowNotSupported(expression);
		}

		/// <summary>
		/// The column a property reads, qualified by the table bound to the variable the property's
		/// instance names (directly, or as a field of a join's row), else by the table bound to the
		/// instance's type; unqualified when no table is known for it.
		/// </summary>
		public static SqlColumn CreateColumn(DbPropertyExpression property, string alias, Dictionary<string, SqlTable> tables)
		{
			SqlTable table = null;
			if (tables != null && property.Instance != null)
			{
				string name = property.Instance is DbVariableReferenceExpression ? ((DbVariableReferenceExpression)property.Instance).VariableName
					: property.Instance is DbPropertyExpression ? ((DbPropertyExpression)property.Instance).Property.Name : null;
				if (name == null || !tables.TryGetValue(name, out table))
				{
					tables.TryGetValue(property.Instance.ResultType.EdmType.FullName, out table);
				}
			}
			if (string.IsNullOrEmpty(alias))
			{
				return new SqlGeneralColumn(table, property.Property.Name);
			}
			return new SqlGeneralColumn(table, property.Property.Name, alias);
		}

		public static SqlExpression ConvertDbPropertyExpression(DbPropertyExpression property, string alias, Dictionary<string, SqlTable> tables)
		{
			return CreateColumn(property, alias, tables);
		}

		/// <summary>
		/// The constant as a literal of its type.
		/// </summary>
		public static SqlValueExpression CreateValueExpression(DbConstantExpression constant)
		{
			return new SqlValueExpression(new SqlValue((int)DbTypeOf(constant.ResultType), constant.Value));
		}

		public static SqlExpression ConvertDbConstantExpression(DbConstantExpression constant)
		{
			return CreateValueExpression(constant);
		}

		public static SqlExpression ConvertDbConstantArgument(DbConstantExpression constant)
		{
			return CreateValueExpression(constant);
		}

		/// <summary>
		/// A constant of a select list, as a constant column.
		/// </summary>
		public static SqlColumn CreateConstantColumn(DbConstantExpression constant)
		{
			return new SqlConstantColumn(CreateValueExpression(constant));
		}

		/// <summary>
		/// A value set by an insert or update: added to the generated parameters as p0, p1, ... and
		/// referenced as @p0, @p1, ...
		/// </summary>
		public static SqlExpression AddParameter(DbConstantExpression constant)
		{
			string name = "p" + generatedParameters.Count();
			generatedParameters.Add(new QueryParameter(name, (int)DbTypeOf(constant.ResultType), QueryParameter.DIR_IN, constant.Value));
			return new SqlValueExpression("@" + name);
		}

		/// <summary>
		/// The new columns in their order, a new column that names the alias of one collected already
		/// (a key or aggregate of a group by, a column of an inner projection) being that column under
		/// the new column's alias, which an enclosing projection or sort names; the collected columns
		/// that no new one names follow.
		/// </summary>
		public static SqlCollection<SqlColumn> MergeColumns(SqlCollection<SqlColumn> current, List<SqlColumn> added)
		{
			SqlCollection<SqlColumn> merged = new SqlCollection<SqlColumn>();
			SqlCollection<SqlColumn> rest = new SqlCollection<SqlColumn>(current);
			foreach (SqlColumn column in added)
			{
				SqlColumn known = column;
				foreach (SqlColumn existing in current)
				{
					if (string.Equals(existing.GetAlias(), column.GetColumnName(), StringComparison.OrdinalIgnoreCase))
					{
						known = (SqlColumn)existing.Clone();
						known.SetAlias(column.GetAlias());
						rest.Remove(existing);
					}
				}
				merged.Add(known);
			}
			merged.AddAll(rest);
			return merged;
		}

		private static DbType DbTypeOf(TypeUsage type)
		{
			PrimitiveTypeKind kind;
			if (!MetadataHelper.TryGetPrimitiveTypeKind(type, out kind))
			{
				return DbType.Object;
			}
			switch (kind)
			{
				case PrimitiveTypeKind.Binary:
					return DbType.Binary;
				case PrimitiveTypeKind.Boolean:
					return DbType.Boolean;
				case PrimitiveTypeKind.Byte:
					return DbType.Byte;
				case PrimitiveTypeKind.SByte:
					return DbType.SByte;
				case PrimitiveTypeKind.Int16:
					return DbType.Int16;
				case PrimitiveTypeKind.Int32:
					return DbType.Int32;
				case PrimitiveTypeKind.Int64:
					return DbType.Int64;
				case PrimitiveTypeKind.Single:
					return DbType.Single;
				case PrimitiveTypeKind.Double:
					return DbType.Double;
				case PrimitiveTypeKind.Decimal:
					return DbType.Decimal;
				case PrimitiveTypeKind.DateTime:
					return DbType.DateTime;
				case PrimitiveTypeKind.DateTimeOffset:
					return DbType.DateTimeOffset;
				case PrimitiveTypeKind.Time:
					return DbType.Time;
				case PrimitiveTypeKind.Guid:
					return DbType.Guid;
				case PrimitiveTypeKind.String:
					return DbType.String;
				default:
					return DbType.Object;
			}
		}
	}
}
