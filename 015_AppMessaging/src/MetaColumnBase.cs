namespace App.Messaging
{
    abstract class MetaColumnBase : BinaryNode, ExpressionNode, IColumnMeta
    {
        public MetaColumnBase(string i, ExpressionNode p) : base(i, p)
        {
        }

        /// <summary>
        /// A missing table alias becomes an empty string so the table name and alias are never
        /// null.
        /// </summary>
        override protected EvdeFen.Sql.ColumnInfo GetColumnInfo2(int i, int j)
        {
            // by default an empty string
            string val_ = GetTableAlias();
            if (val_ == null)
            {
                val_ = "";
            }
            return new EvdeFen.Sql.MetaInfo(
                i,        // ordinal
                "",              // catalog name
                "",              // schema name
                val_, // table name
                val_, // name alias
                GetName2(),     // column name
                this.GetColumnAlias(),
                3,        // column type id
                0,        // nativeType
                1,  // precision
                0,         // scale
                0,       // displaySize
                false,   // isAutoIncrement
                false,    // isCaseSensitive
                false,   // isCurrency
                true,    // isDefinitelyWritable
                true,       // isNullable
                false,   // isReadOnly
                false,   // isSigned
                null, null, null);
        }
    }
}
