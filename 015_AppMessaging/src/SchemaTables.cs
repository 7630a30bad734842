/*
 * Defines two DataTable subclasses that hold metadata: one describes the columns of a result, one
 * row per column, and the other lists procedure parameters. SchemaTable builds its fixed typed
 * columns in the constructor, keys rows on ColumnName and supplies default flag values. Its
 * lookups by name all go through Rows.Find on that key, and position lookups go through Rows.
 * ProcedureParameterTable only declares its columns, with no key or defaults.
 */
namespace App.Messaging {
    using System;
    using System.Data;

    internal class SchemaTable : DataTable {
        /// <summary>
        /// The two upper-case lookup names become real columns, added last in InitializeColumns.
        /// </summary>
        public static readonly string TableNameLookup = "TABLE_NAME";
        public static readonly string ColumnNameLookup = "COLUMN_NAME";
        public static readonly string TableNameColumn = "TableName";
        public static readonly string BaseServerNameColumn = "BaseServerName";
        public static readonly string BaseSchemaNameColumn = "BaseSchemaName";
        public static readonly string BaseCatalogNameColumn = "BaseCatalogName";
        public static readonly string BaseTableNameColumn = "BaseTableName";
        public static readonly string NameColumn = "ColumnName";
        public static readonly string BaseColumnNameColumn = "BaseColumnName";
        public static readonly string OrdinalColumn = "ColumnOrdinal";
        public static readonly string DataTypeColumn = "DataType";
        public static readonly string ProviderTypeColumn = "ProviderType";
        public static readonly string NonVersionedProviderTypeColumn = "NonVersionedProviderType";
        public static readonly string CompactDataTypeColumn = "CompactDataType";
        public static readonly string SizeColumn = "ColumnSize";
        public static readonly string DescriptionColumn = "Description";
        public static readonly string IsLongColumn = "IsLong";
        public static readonly string IsKeyColumn = "IsKey";
        public static readonly string IsUniqueColumn = "IsUnique";
        public static readonly string IsRowVersionColumn = "IsRowVersion";
        public static readonly string IsExpressionColumn = "IsExpression";
        public static readonly string IsHiddenColumn = "IsHidden";
        public static readonly string AllowDBNullColumn = "AllowDBNull";
        public static readonly string IsReadOnlyColumn = "IsReadOnly";
        public static readonly string IsAutoIncrementColumn = "IsAutoIncrement";

        internal int[] ColumnIndexes;

        /// <summary>
        /// Columns must exist before any row is added, so they are built here. A second call to
        /// InitializeColumns would throw, because the column collection rejects duplicate names.
        /// </summary>
        internal SchemaTable() {
            this.InitializeColumns();
        }

        /// <summary>
        /// Adds 25 columns, and their positions follow the order of the Add calls: ColumnName is
        /// column 0, ColumnOrdinal is column 1 and ColumnNameLookup is column 24.
        /// </summary>
        internal void InitializeColumns() {
            this.Columns.Add(new DataColumn(SchemaTable.NameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.OrdinalColumn, typeof(int)));
            this.Columns.Add(new DataColumn(SchemaTable.TableNameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.BaseServerNameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.BaseSchemaNameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.BaseCatalogNameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.BaseTableNameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.BaseColumnNameColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.IsAutoIncrementColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.SizeColumn, typeof(int)));
            this.Columns.Add(new DataColumn(SchemaTable.IsUniqueColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.IsLongColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.IsKeyColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.IsRowVersionColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.DataTypeColumn, typeof(Type)));
            this.Columns.Add(new DataColumn(SchemaTable.NonVersionedProviderTypeColumn, typeof(Type)));
            this.Columns.Add(new DataColumn(SchemaTable.AllowDBNullColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.ProviderTypeColumn, typeof(Type)));
            this.Columns.Add(new DataColumn(SchemaTable.IsExpressionColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.IsHiddenColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.IsReadOnlyColumn, typeof(bool)));
            this.Columns.Add(new DataColumn(SchemaTable.DescriptionColumn, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.CompactDataTypeColumn, typeof(int)));
            this.Columns.Add(new DataColumn(SchemaTable.TableNameLookup, typeof(String)));
            this.Columns.Add(new DataColumn(SchemaTable.ColumnNameLookup, typeof(String)));
            // Keying on ColumnName is what lets Rows.Find work. It also forces each name to be
            // unique and non-null, so adding a second row with the same name throws a
            // ConstraintException.
            this.PrimaryKey = new DataColumn[] { this.Columns[SchemaTable.NameColumn] };

            // Defaults fill values a new row leaves unset. For example, a row given only a name
            // and an ordinal gets ColumnSize 2000, AllowDBNull true, IsReadOnly true and false for
            // the other flags. DataType, ProviderType and the string columns other than the name
            // stay DBNull.
            this.Columns[SchemaTable.SizeColumn].DefaultValue = 2000;
            this.Columns[SchemaTable.IsKeyColumn].DefaultValue = false;
            this.Columns[SchemaTable.IsLongColumn].DefaultValue = false;
            this.Columns[SchemaTable.IsExpressionColumn].DefaultValue = false;
            this.Columns[SchemaTable.IsRowVersionColumn].DefaultValue = false;
            this.Columns[SchemaTable.IsHiddenColumn].DefaultValue = false;
            this.Columns[SchemaTable.IsUniqueColumn].DefaultValue = false;
            this.Columns[SchemaTable.AllowDBNullColumn].DefaultValue = true;
            this.Columns[SchemaTable.IsReadOnlyColumn].DefaultValue = true;
            this.Columns[SchemaTable.IsAutoIncrementColumn].DefaultValue = false;
        }

        /// <summary>
        /// Returns the stored ColumnOrdinal value, not the row's position, or -1 when no row has
        /// that name. Find follows the table's CaseSensitive setting, which is false by default, so
        /// "Id" and "ID" match the same row.
        /// </summary>
        public int GetOrdinal(string name) {
            DataRow row = this.Rows.Find(name);

            if (row == null) {
                return -1;
            }

            // Unboxing to Int32 throws if the row's ordinal was left DBNull, since that column has
            // no default.
            return (Int32)row[SchemaTable.OrdinalColumn];
        }

        /// <summary>
        /// Uses the same keyed lookup as GetOrdinal, but a missing name throws
        /// IndexOutOfRangeException with the name as its message instead of returning a sentinel.
        /// </summary>
        public DataRow GetRowByName(string name) {
            DataRow row = this.Rows.Find(name);

            if (row == null) {
                throw new IndexOutOfRangeException(name);
            }

            return row;
        }

        /// <summary>
        /// The index is the row's position in Rows, which matches ColumnOrdinal only if rows were
        /// added in ordinal order.
        /// </summary>
        public DataRow GetRowAt(int index) {
            if (index < 0 || index >= this.Rows.Count) {
                throw new IndexOutOfRangeException();
            }

            return this.Rows[index];
        }

        /// <summary>
        /// Builds on GetOrdinal, so a row whose stored ordinal is negative reports false even
        /// though the name exists. For example, a stored ordinal of -1 gives false.
        /// </summary>
        public bool ContainsName(string name) {
            return GetOrdinal(name) >= 0;
        }
    }

    /// <summary>
    /// Seven columns with no primary key and no defaults, so rows cannot be found with Rows.Find
    /// and duplicate parameter names are accepted.
    /// </summary>
    internal sealed class ProcedureParameterTable : System.Data.DataTable {
        public const string ProcedureNameColumn = "ProcedureName";
        public const string ParameterNameColumn = "ParameterName";
        public const string ParameterOrdinalColumn = "Ordinal";
        public const string ModeColumn = "Mode";
        public const string ParameterDataTypeColumn = "DataType";
        public const string ParameterProviderTypeColumn = "ProviderType";
        public const string ParameterDescriptionColumn = "Description";

        public ProcedureParameterTable() {
            Columns.Add(new DataColumn(ProcedureNameColumn, typeof(string)));
            Columns.Add(new DataColumn(ParameterNameColumn, typeof(string)));
            Columns.Add(new DataColumn(ParameterOrdinalColumn, typeof(int)));
            Columns.Add(new DataColumn(ModeColumn, typeof(string)));
            Columns.Add(new DataColumn(ParameterDataTypeColumn, typeof(Type)));
            Columns.Add(new DataColumn(ParameterProviderTypeColumn, typeof(Type)));
            Columns.Add(new DataColumn(ParameterDescriptionColumn, typeof(string)));
        }
    }
}
