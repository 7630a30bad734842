/*
 * Base IDataTypeExtension whose virtual members do nothing: no supported types, null names, no
 * conversions and null results, so subclasses override only what they handle.
 */
using System;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	public abstract class GeneralDataTypeExtension : IDataTypeExtension {

		public virtual int[] GetSupportedDataTypes()
		{
			return new int[] { };
		}

		public virtual string GetDataTypeName(ColumnInfo info)
		{
			return null;
		}

		public virtual bool CanConvertTo(ColumnInfo info, int dataType)
		{
			return false;
		}

		public virtual object ConvertTo(Object orgValue, ColumnInfo info, int dataType)
		{
			return null;
		}
	}

}
