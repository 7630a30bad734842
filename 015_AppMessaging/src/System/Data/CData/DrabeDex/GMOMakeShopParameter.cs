using System;
using System.Data;
using System.Data.Common;
using App.Messaging;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// Represents a parameter to a provider command.
  /// </summary>
  public class GMOMakeShopParameter : ParameterBase, ICloneable {
    #region Constructors

    /// <summary>
    /// Construct a new provider parameter instance.
    /// </summary>
    public GMOMakeShopParameter() {
      // Every constructor chains here so the type starts unset before name, type or value are
      // applied.
      ResetDbType();
    }

    /// <summary>
    /// Construct a new provider command instance using the passed name and database type.
    /// </summary>
    public GMOMakeShopParameter(String name, DbType dbType) : this() {
      ParameterName = name;
      DbType = dbType;
    }

    /// <summary>
    /// Construct a new provider command instance using the passed name and value.
    /// </summary>
    public GMOMakeShopParameter(String name, object value) : this() {
      ParameterName = name;
      Value = value;
    }

    /// <summary>
    /// Separate int overload so an int literal picks this constructor instead of the DbType one,
    /// since an int converts implicitly neither way ambiguously otherwise.
    /// </summary>
    public GMOMakeShopParameter(String name, int value) : this() {
      ParameterName = name;
      Value = value;
    }

    /// <summary>
    /// Construct a new provider command instance using the passed name.
    /// </summary>
    public GMOMakeShopParameter(String name, object value, DbType dbType) : this() {
      ParameterName = name;
      DbType = dbType;
      // For Binary the size is taken from the byte array length, 0 for null; a non-array value
      // throws InvalidCastException.
      if (DbType.Binary == dbType) {
        Size = (null == value) ? 0 : ((byte[])value).Length;
      }
      // Value is assigned after DbType so the explicit type is already set when the value arrives.
      Value = value;
    }

    /// <summary>
    /// Construct a new provider command instance using the passed name, source column, and database type.
    /// </summary>
    public GMOMakeShopParameter(String name, DbType dbType, int size) : this(name, dbType) {
      Size = size;
    }

    /// <summary>
    /// Construct a new provider command instance using the passed name, source column, database type, size, and direction.
    /// </summary>
    public GMOMakeShopParameter(String name, DbType dbType, int size, String sourceColumn) : this(name, dbType) {
      Size = size;
      SourceColumn = sourceColumn;
    }

    /// <summary>
    /// Construct a new provider command instance using the passed name, source column, and database type.
    /// </summary>
    public GMOMakeShopParameter(String name, DbType dbType, string sourceColumn) : this(name, dbType) {
      SourceColumn = sourceColumn;
    }
    #endregion

    #region Methods

    public static bool IsParam(String name) {
      // True only for names with the at-sign prefix.
      return ParameterBase.HasAtPrefix(name);
    }

    public virtual GMOMakeShopParameter Clone() {
      // The copy carries name, value, type with its explicit flag, and direction; size,
      // nullability, source column and source version are not copied.
      GMOMakeShopParameter copy = new GMOMakeShopParameter(ParameterName, Value);
      // The explicit flag is kept so the clone does not re-infer its type from the value.
      copy.SetDbTypeExplicit(DbType, this.DbTypeExplicit);
      copy.Direction = this.Direction;
      return copy;
    }

    object ICloneable.Clone() {
      return (object)Clone();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets/sets the type of the parameter.
    /// </summary>
    override public System.Data.DbType DbType {
      get { return GetDbType(); }
      set { SetDbType(value); }
    }

    /// <summary>
    /// Gets/sets a value indicating whether the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.
    /// </summary>
    override public System.Data.ParameterDirection Direction {
      get { return base.GetDirection(); }
      set { SetDirection(value); }
    }

    override public bool IsNullable {
      get { return GetNullableFlag(); }
      set { SetNullableFlag(value); }
    }

    /// <summary>
    /// Gets/sets the name of the parameter.
    /// </summary>
    override public String ParameterName {
      get { return GetParameterName(); }
      set { SetParameterName(value); }
    }

    /// <summary>
    /// Gets/sets the maximum size of the data within the column.
    /// </summary>
    override public int Size {
      get { return GetSize(); }
      set { SetSize(value); }
    }

    /// <summary>
    /// Gets/sets the source column.
    /// </summary>
    override public String SourceColumn {
      get { return GetSourceColumn(); }
      set { SetSourceColumn(value); }
    }

    override public bool SourceColumnNullMapping {
      get { return this.IsSourceColumnNullable(); }
      set { SetSourceColumnNullable(value); }
    }

    override public System.Data.DataRowVersion SourceVersion {
      get { return GetSourceVersion(); }
      set { SetSourceVersion(value); }
    }

    /// <summary>
    /// Gets/sets the value of the column.
    /// </summary>
    override public Object Value {
      get { return GetParameterValue(); }
      set { AssignValue(value); }
    }
    #endregion
  }
}
