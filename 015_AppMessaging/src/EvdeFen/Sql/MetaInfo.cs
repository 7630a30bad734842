/*
 * Column description that extends ColumnInfo with a table alias and a column alias. The long
 * constructor passes every other value to the base constructor and stores only the two aliases.
 * CreateFrom builds a new instance from any ColumnInfo, keeping its catalog, schema, type, size,
 * flags, description and reference, and taking extra info from InfoUtilities.CloneExtraInfo. It
 * replaces the ordinal, table and column names and both aliases. Clone rebuilds this instance with
 * all its values, aliases included.
 */
using App.Messaging;

namespace EvdeFen.Sql
{
    /// <summary>
    /// Row情報列のうちの１カラムを表現する。
    /// </summary>
    public class MetaInfo : ColumnInfo
    {
        /// <summary>
        /// Readonly and set only by the constructor. A different alias needs a new instance, for
        /// example from CreateFrom.
        /// </summary>
        private readonly string _tableAlias;
        private readonly string _columnAlias;
        public MetaInfo(int ordinal,
            string catalogName,
            string schemaName,
            string tableName,
            string tableAlias,
            string columnName,
            string columnAlias,
            int dataType,
            int binaryDataType,
            int columnSize,
            int precision,
            int scale,
            bool isDbGenerated,
            bool isOwnedByDB,
            bool isHidden,
            bool isNullable,
            bool isReadonly,
            bool isKey,
            bool isAutoIncrement,
            string description,
            string reference,
            ItemList<string> extraInfo) : base(ordinal,
                catalogName,
                schemaName,
                tableName,
                columnName,
                dataType,
                binaryDataType,
                columnSize,
                precision,
                scale,
                isDbGenerated,
                isOwnedByDB,
                isHidden,
                isNullable,
                isReadonly,
                isKey,
                isAutoIncrement,
                description,
                reference,
                extraInfo)
        {
            // Aliases are stored as given, without checks, so null passes through to GetTableAlias
            // and GetColumnAlias.
            _tableAlias = tableAlias;
            _columnAlias = columnAlias;
        }

        /// <summary>
        /// 元の列情報を活かして、ordinal, tableName, tableAlias, columnName, columnAliasだけを上書きして返す。
        /// </summary>
        /// <param name="ordinal"></param>
        /// <param name="tableName"></param>
        /// <param name="tableAlias"></param>
        /// <param name="columnName"></param>
        /// <param name="columnAlias"></param>
        /// <param name="baseInfo"></param>
        /// <returns></returns>
        public static MetaInfo CreateFrom(int ordinal, string tableName, string tableAlias, string columnName, string columnAlias, ColumnInfo baseInfo)
        {
            // Only the five arguments replace values; everything else is read from baseInfo
            // through its getters. For example, CreateFrom(3, "orders", "o", "id", "order_id",
            // col) keeps the data type, scale and key flag of col.
            return new MetaInfo(ordinal,
                baseInfo.GetCatalogName(),
                baseInfo.GetSchemaName(),
                tableName,
                tableAlias,
                columnName,
                columnAlias,
                baseInfo.GetDataType(),
                baseInfo.GetBinaryDataType(),
                baseInfo.GetColumnSize(),
                baseInfo.GetPrecision(),
                baseInfo.GetScale(),
                baseInfo.GetIsDbGenerated(),
                baseInfo.GetIsOwnedByDB(),
                baseInfo.GetIsHidden(),
                baseInfo.GetIsNullable(),
                baseInfo.GetIsReadonly(),
                baseInfo.GetIsKey(),
                baseInfo.GetIsAutoIncrement(),
                baseInfo.GetDescription(),
                baseInfo.GetReference(),
                InfoUtilities.CloneExtraInfo(baseInfo));
        }

        /// <summary>
        /// Overrides the base accessor to return the alias stored at construction.
        /// </summary>
        public override string GetTableAlias()
        {
            return _tableAlias;
        }

        public override string GetColumnAlias()
        {
            return _columnAlias;
        }

        public ColumnInfo Clone()
        {
            // Most values are read from the base's protected fields, but the boolean flags come
            // through their getters. _extraInfo is passed as it is, not through
            // InfoUtilities.CloneExtraInfo as in CreateFrom.
            return new MetaInfo(_ordinal,
                _catalogName,
                _schemaName,
                _tableName,
                _tableAlias,
                _columnName,
                _columnAlias,
                _dataType,
                _binaryDataType,
                _columnSize,
                _precision,
                _scale,
                GetIsDbGenerated(),
                GetIsOwnedByDB(),
                GetIsHidden(),
                GetIsNullable(),
                GetIsReadonly(),
                GetIsKey(),
                GetIsAutoIncrement(),
                _description,
                _reference,
                _extraInfo);
        }
    }
}
