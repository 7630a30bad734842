using System;

namespace EvdeFen.Sql
{
	/// <summary>
	/// CROSS APPLY function(args) WITH (column definitions) AS alias, chained to the next CROSS
	/// APPLY. Its rows are read through a pseudo table named by the alias.
	/// </summary>
	public class SqlCrossApply : ISqlCloneable
	{
		private SqlFormulaColumn _function;
		private SqlCollection<SqlColumnDefinition> _columnDefinitions;
		private string _alias;
		private SqlCrossApply _next;
		private object _settings;

		public SqlCrossApply(SqlFormulaColumn function, SqlCollection<SqlColumnDefinition> columnDefinitions, string alias, SqlCrossApply next)
		{
			_function = function;
			_columnDefinitions = columnDefinitions ?? new SqlCollection<SqlColumnDefinition>();
			_alias = alias;
			_next = next;
		}

		public SqlFormulaColumn GetTableValuedFunction()
		{
			return _function;
		}

		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions()
		{
			return _columnDefinitions;
		}

		public string GetAlias()
		{
			return _alias;
		}

		public SqlCrossApply GetCrossApply()
		{
			return _next;
		}

		public void SetCrossApply(SqlCrossApply next)
		{
			_next = next;
		}

		public SqlTable GetPseudoTable()
		{
			SqlTable table = new SqlTable(_alias, _alias);
			table.SetPseudoTable(true);
			return table;
		}

		public object GetSettings()
		{
			return _settings;
		}

		public void SetSettings(object settings)
		{
			_settings = settings;
		}

		/// <summary>
		/// The WITH definition a column refers to, matched by name ignoring case; null when none.
		/// </summary>
		public SqlColumnDefinition GetColumnDef(SqlColumn column)
		{
			if (column == null)
			{
				return null;
			}
			foreach (SqlColumnDefinition definition in _columnDefinitions)
			{
				if (string.Equals(definition.ColumnName, column.GetColumnName(), StringComparison.OrdinalIgnoreCase))
				{
					return definition;
				}
			}
			return null;
		}

		public SqlColumnDefinition GetColumnDef(string columnName)
		{
			foreach (SqlColumnDefinition definition in _columnDefinitions)
			{
				if (string.Equals(definition.ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
				{
					return definition;
				}
			}
			return null;
		}

		/// <summary>
		/// Whether the column is one of the WITH definitions. A column qualified by a table must
		/// name this apply's alias; with strict set, an unqualified column does not match.
		/// </summary>
		public bool DeclaresColumn(SqlColumn column, bool strict)
		{
			if (column == null)
			{
				return false;
			}
			SqlTable table = column.GetTable();
			if (table != null)
			{
				if (!string.Equals(table.GetAlias(), _alias, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}
			else if (strict)
			{
				return false;
			}
			return GetColumnDef(column) != null;
		}

		public object Clone()
		{
			SqlCrossApply copy = new SqlCrossApply(_function == null ? null : (SqlFormulaColumn)_function.Clone(),
				(SqlCollection<SqlColumnDefinition>)_columnDefinitions.Clone(), _alias,
				_next == null ? null : (SqlCrossApply)_next.Clone());
			copy._settings = _settings;
			return copy;
		}
	}
}
