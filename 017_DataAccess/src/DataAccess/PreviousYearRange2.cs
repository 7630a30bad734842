namespace DataAccess {

/// <summary>
/// Date range over the last ColumnIndex whole years (015's LastNYearsPeriod): from January 1 of
/// the year ColumnIndex years back to January 1 of the current year.
/// </summary>
internal sealed class PreviousYearRange2:DateFormula {
    // The keyword is a hidden string, as its siblings' are; the table entry stays unfilled.
    private static readonly string Keyword;

    public PreviousYearRange2(MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        return Keyword;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        date.AddYears(-1 * ColumnIndex);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), 1, 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), 1, 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
}
}
