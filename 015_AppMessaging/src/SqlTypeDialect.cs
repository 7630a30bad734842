/*
 * Describes a SQL dialect: fixed type names for generic column types, and capability answers read
 * from a RebuildOptions object supplied at construction. CreateInstance builds a new dialect from
 * the same protocol and the same RebuildOptions reference, so both instances see any later change
 * to those options.
 */
using System.Data.Common;
using System.Text;
using EvdeFen.Sql;

namespace App.Messaging {
  internal sealed class SqlTypeDialect : ProviderBase {
    private string protocol;
    private RebuildOptions rebuildOptions;
    public SqlTypeDialect(string protocol, RebuildOptions rebuildOptions) {
      this.protocol = protocol;
      this.rebuildOptions = rebuildOptions;
    }
    
    public override string GetDefaultProviderName() {
        return this.protocol;
    }
    
    public override string TinyIntTypeName() {
        return "SMALLINT";
    }
    
    public override string BooleanTypeName() {
        return "BIT";
    }
    
    public override string Int32TypeName() {
        return "INTEGER";
    }
    
    public override string Int64TypeName() {
        return "BIGINT";
    }
    
    public override string DoubleTypeName() {
        return "DOUBLE";
    }
    
    protected override internal int GetMaxPrecision() {
        return 31;
    }
    
    public override string TimeTypeName() {
        return "TIME";
    }
    
    public override string DateTimeTypeName() {
        return "DATE";
    }
    
    public override string MaxStringTypeName() {
        return "VARCHAR";
    }
    
    public override string GetStringTypeName(bool fixedLengthStorage, int length) {
        // Always returns "VARCHAR"; both arguments are ignored.
        return "VARCHAR";
    }
    
    /// <summary>
    /// Each of these capability answers is read from a RebuildOptions getter; for example, this one
    /// returns GetUseLimit().
    /// </summary>
    public override bool SupportsAutoIncrement() {
        return this.rebuildOptions.GetUseLimit();
    }
    
    public override bool SupportsNationalStrings() {
        return this.rebuildOptions.GetUseTop();
    }
    
    public override bool SupportsDuplicateKeyUpdate() {
        return this.rebuildOptions.GetUseOffset();
    }
    
    public override bool RequiresRowIdColumn() {
        return this.rebuildOptions.GetStoresUpperCaseIdentifiers();
    }
    
    public override bool SupportsDefaultValues() {
        return this.rebuildOptions.GetStoresLowercaseIdentifiers();
    }
    
    public override RebuildOptions GetRebuildOptions() {
        return this.rebuildOptions;
    }
    
    /// <summary>
    /// Builds "ALTER TABLE &lt;old&gt; RENAME TO &lt;new&gt;", with each name passed through the
    /// rebuild options' QuoteIdentifier.
    /// </summary>
    public override string BuildRenameSql(string oldName, string newName) {
      StringBuilder sb = new StringBuilder();
      RebuildOptions op = GetRebuildOptions();
      sb.Append("ALTER TABLE ");
      sb.Append(op.QuoteIdentifier(oldName));
      sb.Append(" RENAME TO ");
      sb.Append(op.QuoteIdentifier(newName));
      return sb.ToString();
    }
    
    protected override internal ProviderBase CreateInstance() {
        // The new instance holds the same protocol and the same RebuildOptions object as this one.
        return new SqlTypeDialect(this.protocol, this.rebuildOptions);
    }
  }
}
