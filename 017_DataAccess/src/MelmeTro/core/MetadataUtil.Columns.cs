using System;

namespace MelmeTro.core
{
    using EvdeFen.Sql;
    using MelmeTro.core.j2cs;

    public partial class MetadataUtil
    {
        /// <summary>
        /// The ticks a time of day counts from when it has no date: 015's empty-date base, the
        /// Unix epoch (SqlMetadataHelper.UnixEpochTicks).
        /// </summary>
        public static readonly long EMPTY_DATE_VALUE = App.Messaging.SqlMetadataHelper.UnixEpochTicks;

        /// <summary>
        /// One column of a fixed metadata table (the metadata query context's result columns):
        /// 015's SqlMetadataHelper.CreateColumnInfoFull under the name 017 calls, with the table
        /// name first.
        /// </summary>
        internal static ColumnInfo GetColumnDescriptor(String table, String catalog, String schema, String name, String length,
            int ordinal, String dataTypeName, bool isKey, bool isReadOnly, String nullable, String description, String ordinalText,
            String precision, bool isAutoIncrement, String autoIncrement, bool isGeneratedColumn)
        {
            return App.Messaging.SqlMetadataHelper.CreateColumnInfoFull(catalog, schema, table, name, length, ordinal, dataTypeName,
                isKey, isReadOnly, nullable, description, ordinalText, precision, isAutoIncrement, autoIncrement, isGeneratedColumn);
        }

        /// <summary>
        /// The same with the hidden flag, the aliased name and a column's own properties (015's
        /// SqlMetadataHelper.BuildColumnInfo).
        /// </summary>
        internal static ColumnInfo GetColumnDescriptor(String table, String catalog, String schema, String name, String length,
            int ordinal, String dataTypeName, bool isKey, bool isReadOnly, String nullable, String description, String ordinalText,
            String precision, bool isAutoIncrement, String autoIncrement, bool isGeneratedColumn, bool isHidden, String aliasedName,
            JavaHashtable properties)
        {
            return App.Messaging.SqlMetadataHelper.BuildColumnInfo(catalog, schema, table, name, length, ordinal, dataTypeName,
                isKey, isReadOnly, nullable, description, ordinalText, precision, isAutoIncrement, autoIncrement, isGeneratedColumn,
                isHidden, aliasedName, properties == null ? null : new App.Messaging.PropertyMap(properties));
        }

        /// <summary>
        /// The type code of a script type name (015's SqlMetadataHelper.MapTypeNameToCode).
        /// </summary>
        internal static int GetTypeCode(String typeName)
        {
            return App.Messaging.SqlMetadataHelper.MapTypeNameToCode(typeName);
        }

        /// <summary>
        /// How a binary type's values are written: 1 base64, 2 raw, 3 stream, 0 not binary (015's
        /// SqlMetadataHelper.GetBinaryTypeCode).
        /// </summary>
        internal static int GetBinaryDataFormat(String typeName)
        {
            return App.Messaging.SqlMetadataHelper.GetBinaryTypeCode(typeName);
        }

        /// <summary>
        /// Whether the type code takes a precision and scale (015's IsNumericTypeCode).
        /// </summary>
        internal static bool IsNumericType(int typeCode)
        {
            return App.Messaging.BaseDataAccess.IsNumericTypeCode(typeCode);
        }

        /// <summary>
        /// The provider's integer option for a connection that keeps no data configuration; null
        /// when the option is not set or not a number.
        /// </summary>
        private static int? GetConfigValue(IDataConnection connection, DbOptions option)
        {
            object value = connection.GetDbOption(option);
            if (value is int)
                return (int)value;
            int number;
            return value != null && int.TryParse(value.ToString(), out number) ? number : (int?)null;
        }

        /// <summary>
        /// Whether a name starting with the metadata prefix names one of the metadata tables (a
        /// suffixed name counts): 015's SqlMetadataHelper.IsSystemTableName under 017's name.
        /// </summary>
        internal static bool IsSystemTable(String table)
        {
            return App.Messaging.SqlMetadataHelper.IsSystemTableName(table);
        }

        /// <summary>
        /// The script's name of a column's data type code (string, int, datetime ...), which the
        /// column listing operations output: 015's SqlMetadataHelper.MapCodeToTypeName.
        /// </summary>
        internal static String GetTypeName(int dataType)
        {
            return App.Messaging.SqlMetadataHelper.MapCodeToTypeName(dataType);
        }
    }
}
