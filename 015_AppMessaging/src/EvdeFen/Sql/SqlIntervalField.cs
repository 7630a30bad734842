/*
 * Pairs an interval field type with its parameter values. Clone allocates a new array and clones
 * each value, so the copy shares no values with the source.
 */
namespace EvdeFen.Sql
{
    public sealed class SqlIntervalField : ISqlCloneable
    {
		private SqlIntervalFieldTypes _fieldType;

		private SqlValue[] _paras;

		public SqlIntervalField(SqlIntervalFieldTypes fieldType, SqlValue[] paras)
		{
			this._fieldType = fieldType;
			this._paras = paras;
		}

		public SqlIntervalFieldTypes GetFieldType()
		{
			return _fieldType;
		}

		/// <summary>
		/// Returns the stored array itself, so changes made by a caller are seen by this field.
		/// </summary>
		public SqlValue[] GetParas()
		{
			return _paras;
		}

		public object Clone()
		{
			SqlValue[] array = new SqlValue[_paras.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = (SqlValue)_paras[i].Clone();
			}
			return new SqlIntervalField(_fieldType, array);
		}
    }
}
