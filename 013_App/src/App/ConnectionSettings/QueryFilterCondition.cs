/*
 * Holds one filter condition: a field name, a value, a comparison type and an optional column,
 * plus a tag and an SQL table. The parameterised constructor sets all but the tag and table, and
 * the rest is plain get and set access. Callers store these conditions in maps whose key can
 * differ from the field name, such as shop_id against shopid.
 */
namespace App.ConnectionSettings  {
    using EvdeFen.Sql;
    
    internal class QueryFilterCondition {
        
        private EvdeFen.Sql.ColumnInfo column = null;
        
        private string fieldName = null;
        
        private string fieldValue = null;
        
        /// <summary>
        /// Stays ComparisonType.NONE when the empty constructor is used and SetComparison is never
        /// called.
        /// </summary>
        private ComparisonType comparison = EvdeFen.Sql.ComparisonType.NONE;
        
        private string tag = null;
        
        private EvdeFen.Sql.SqlTable sqlTable = null;
        
        public QueryFilterCondition() {
        }
        
        /// <summary>
        /// The arguments come as name, value, comparison, column. Callers here pass null for the
        /// column, and PagedRequestBase skips conditions whose GetColumn is null when copying
        /// mirrored values.
        /// </summary>
        public QueryFilterCondition(string name, string value, ComparisonType comparisonType, EvdeFen.Sql.ColumnInfo columnInfo) {
            this.fieldName = name;
            this.comparison = comparisonType;
            this.fieldValue = value;
            this.column = columnInfo;
        }
        
        public EvdeFen.Sql.ColumnInfo GetColumn() {
            return this.column;
        }
        
        public void SetColumn(EvdeFen.Sql.ColumnInfo a) {
            this.column = a;
        }
        
        public string GetFieldName() {
            return this.fieldName;
        }
        
        public void SetFieldName(string a) {
            this.fieldName = a;
        }
        
        public ComparisonType GetComparison() {
            return this.comparison;
        }
        
        public void SetComparison(ComparisonType a) {
            this.comparison = a;
        }
        
        public string GetFieldValue() {
            return this.fieldValue;
        }
        
        public void SetFieldValue(string a) {
            this.fieldValue = a;
        }
        
        public string GetTag() {
            return this.tag;
        }
        
        public EvdeFen.Sql.SqlTable GetSqlTable() {
            return this.sqlTable;
        }
        
        public void SetSqlTable(EvdeFen.Sql.SqlTable a) {
            this.sqlTable = a;
        }
    }
}
