/*
 * Seven DateFormula subclasses that turn a calendar offset into a pair of SQL DATETIME boundaries.
 * Each one builds a default MIRORELDateTime, shifts it by days, months or years, often scaled by
 * ColumnIndex, and rebuilds it at midnight on a boundary day. The result is formatted by the
 * connection's server type converter and wrapped in a SqlValueExpression. Each class's static
 * constructor calls QueryNormalizer2.RegisterResourceResolver before the type is first used.
 * Display names come from StringResolver.DecodeString.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace DataAccess {

/// <summary>
/// Week-based range whose start and end both fall on the same weekday position, with the end
/// further out by 7 days per ColumnIndex.
/// </summary>
internal sealed class WeekEndRange2:DateFormula {
    public WeekEndRange2(MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        // The "as string" cast yields null if DecodeString returns something other than a string.
        string name = StringResolver.DecodeString(2L, null, 994174561, 5) as string;
        return name;
    }
    
    /// <summary>
    /// The boundary is read back from date after AddDays, so the shift must act on date itself.
    /// </summary>
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // If GetDayOfWeek returns 3, this adds 4 days.
        date.AddDays(7 - date.GetDayOfWeek());
        // Rebuilding from year, month and day drops the time of day, so the boundary is midnight.
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
        // The date is formatted by the connection's converter, so the SQL text matches what that
        // server expects.
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // Same shift as the start plus whole weeks: with GetDayOfWeek 3 and ColumnIndex 2, this
        // adds 4 + 14 = 18 days.
        date.AddDays(7 - date.GetDayOfWeek() + 7 * ColumnIndex);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    /// <summary>
    /// Runs once, before the first instance or static member of this type is used.
    /// </summary>
    static WeekEndRange2() {
        QueryNormalizer2.RegisterResourceResolver();
    }
    
    /// <summary>
    /// Sets the control's Padding; the key and salt arguments play no part in the result.
    /// </summary>
    internal static void ApplyPadding<T>(T control, global::System.Windows.Forms.Padding padding, short key, char salt) where T: System.Windows.Forms.Control {
        control.Padding = padding;
    }
}

/// <summary>
/// Range that ends at the current week boundary and reaches back ColumnIndex further weeks.
/// </summary>
internal sealed class WeekStartRange:DateFormula {
    public WeekStartRange(MelmeTro.core.EvdeFenConnection connection) : base (connection) {
    }
    
    public override string GetName() {
        return StringResolver.DecodeString(13L, null, 994174631, 1) as string;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // With GetDayOfWeek 3 and ColumnIndex 1, this moves back 3 + 7 = 10 days.
        date.AddDays(-1 * (date.GetDayOfWeek() + 7 * ColumnIndex));
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    /// <summary>
    /// Moves back only by the day-of-week count, so the end is the week boundary the start counts
    /// back from.
    /// </summary>
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        date.AddDays(-1 * date.GetDayOfWeek());
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), date.GetDay(), 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    static WeekStartRange() {
        QueryNormalizer2.RegisterResourceResolver();
    }
}

/// <summary>
/// Month range that starts on the first of the next month and spans 1 + ColumnIndex months in
/// total.
/// </summary>
internal sealed class NextMonthRange:DateFormula {
    public NextMonthRange(global::MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        return StringResolver.DecodeString(10L, null, 994174685, 8) as string;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        date.AddMonths(1);
        // Day is forced to 1, so the start is midnight on the first of the shifted month.
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // With ColumnIndex 2, this moves 3 months ahead, and the end is the first of that month.
        date.AddMonths(1 + ColumnIndex);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    static NextMonthRange() {
        QueryNormalizer2.RegisterResourceResolver();
    }
    
    /// <summary>
    /// Reads version information for the file path given as path; a non-string argument becomes
    /// null through the "as" cast.
    /// </summary>
    internal static global::System.Diagnostics.FileVersionInfo GetFileVersion<T>(T path, char salt, short key) where T: class {
        return global::System.Diagnostics.FileVersionInfo.GetVersionInfo(path as string);
    }
}

/// <summary>
/// Range that ends on the first of the current month and starts ColumnIndex months earlier.
/// </summary>
internal sealed class PreviousMonthRange:DateFormula {
    public PreviousMonthRange(MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        return StringResolver.DecodeString(2L, null, 994174657, 4) as string;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // With ColumnIndex 2, the start is the first of the month two months back.
        date.AddMonths(-1 * ColumnIndex);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    /// <summary>
    /// No shift is applied, so the end is midnight on the first of the current month.
    /// </summary>
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    static PreviousMonthRange() {
        QueryNormalizer2.RegisterResourceResolver();
    }
}

/// <summary>
/// Quarter range built on three-month blocks starting at months 1, 4, 7 and 10.
/// </summary>
internal sealed class QuarterRange:DateFormula {
    public QuarterRange(MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        string name = StringResolver.DecodeString(8L, null, 994174711, 2) as string;
        return name;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // (month - 1) % 3 is the position inside the quarter; for month 5 it is 1, so 2 months are
        // added and the start is July 1.
        date.AddMonths(3 - (date.GetMonth() - 1) % 3);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // Adds 3 months per ColumnIndex on top: for month 5 and ColumnIndex 1, 5 months are added,
        // giving October 1.
        date.AddMonths(3 - (date.GetMonth() - 1) % 3 + 3 * ColumnIndex);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    static QuarterRange() {
        QueryNormalizer2.RegisterResourceResolver();
    }
}

/// <summary>
/// Range that ends at the first month of the current quarter and reaches back ColumnIndex whole
/// quarters.
/// </summary>
internal sealed class PreviousQuarterRange:DateFormula {
    public PreviousQuarterRange(MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        return StringResolver.DecodeString(2L, null, 994174703, 8) as string;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // For month 5 and ColumnIndex 2, this moves back 1 + 6 = 7 months, so the start is October
        // 1 of the year before.
        date.AddMonths(-1 * ((date.GetMonth() - 1) % 3 + 3 * ColumnIndex));
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // Moving back by the position in the quarter lands on its first month: month 5 goes back 1
        // to April.
        date.AddMonths(-1 * ((date.GetMonth() - 1) % 3));
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), date.GetMonth(), 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    static PreviousQuarterRange() {
        QueryNormalizer2.RegisterResourceResolver();
    }
    
    /// <summary>
    /// Converts a seconds count to a TimeSpan; salt and key play no part in the result.
    /// </summary>
    internal static global::System.TimeSpan SecondsToTimeSpan(double seconds, char salt, int key) {
        return System.TimeSpan.FromSeconds(seconds);
    }
}

/// <summary>
/// Year range that starts on January 1 of the next year and ends 1 + ColumnIndex years ahead of the
/// current one.
/// </summary>
internal sealed class YearRange:DateFormula {
    public YearRange(MelmeTro.core.EvdeFenConnection connection) : base(connection) {
    }
    
    public override string GetName() {
        return StringResolver.DecodeString(14L, null, 994174737, 0) as string;
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeStart() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // Only the year matters after this, because month and day are reset to January 1 below.
        date.AddYears(1);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), 1, 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    public override global::EvdeFen.Sql.SqlValueExpression GetRangeEnd() {
        global::MelmeTro.core.MIRORELDateTime date = new global::MelmeTro.core.MIRORELDateTime();
        // With ColumnIndex 2, the end is January 1 three years after the current year.
        date.AddYears(1 + ColumnIndex);
        date = new global::MelmeTro.core.MIRORELDateTime(date.GetYear(), 1, 1, 0, 0, 0);
        return new global::EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.DATETIME, this.Connection.GetServerTypeConverter().ConvertToString(date));
    }
    
    static YearRange() {
        QueryNormalizer2.RegisterResourceResolver();
    }
    
    #pragma warning disable 169
    /// <summary>
    /// Auto layout lets the runtime arrange these fields in memory, so their order has no fixed
    /// meaning for interop.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct ConverterOptions {
        internal string Name;
        internal bool IsEnabled;
        internal global::MelmeTro.core.CoreTypeConverter Converter;
    }
    #pragma warning restore 169
}
}
