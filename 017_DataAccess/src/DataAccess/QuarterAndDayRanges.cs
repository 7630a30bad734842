/*
 * Builds pairs of SQL DATETIME values that bound date ranges measured from a newly constructed
 * MIRORELDateTime: the previous, current and next quarter, 90 days back or ahead, and a variable
 * day count forward or back. Each range class overrides GetName, GetRangeStart and GetRangeEnd of
 * DateFormula. Each bound is computed on its own: a fresh date value is shifted by months or days,
 * then rebuilt at midnight. The connection's server type converter turns it into text for a
 * SqlValueExpression. Three static helpers carry out a socket poll, an integer parse or a resource
 * load only when two integer arguments combine to a fixed constant.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
  /// <summary>
  /// Bounds the quarter before the one holding the base date: the start is the first day of that
  /// earlier quarter, and the end is the first day of the current quarter, both at midnight.
  /// </summary>
  internal sealed class QuarterStartRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public QuarterStartRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return "LAST_QUARTER"; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // (month - 1) % 3 is how many months have passed since the quarter began (0, 1 or 2), and
      // adding 3 reaches back one more full quarter. For May, 4 % 3 = 1 and 1 + 3 = 4, which lands
      // on January. For February, 1 + 3 = 4, which lands on October of the year before.
      startTime.AddMonths(-1 * ((startTime.GetMonth() - 1) % 3 + 3));
      // Year and month are read after the shift, so a move back across New Year keeps the right
      // year. Day 1 and 00:00:00 snap the value to the first instant of that month.
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), 1, 0, 0, 0);

      // The text form comes from the connection's server type converter, so the literal has
      // whatever format that converter produces for its server.
      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // Only the months elapsed in the current quarter are removed, which gives that quarter's
      // first month. For May this is April 1, the same instant QuarterBoundsRange uses as its
      // start, so the two ranges meet there.
      startTime.AddMonths(-1 * ((startTime.GetMonth() - 1) % 3));
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), 1, 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }
  }

  /// <summary>
  /// Bounds the quarter holding the base date, from its first day to the first day of the following
  /// quarter.
  /// </summary>
  internal sealed class QuarterBoundsRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public QuarterBoundsRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return "THIS_QUARTER"; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      startTime.AddMonths(-1 * ((startTime.GetMonth() - 1) % 3));
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), 1, 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // Three minus the elapsed months gives the months left until the next quarter begins. For
      // May, 3 - 1 = 2, giving July 1. For November, 3 - 1 = 2, giving January 1, and the year
      // comes from the GetYear read that follows the shift.
      startTime.AddMonths(3 - ((startTime.GetMonth() - 1) % 3));
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), 1, 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Returns text converted by Convert.ToInt32 only when value XOR key, minus 19, is zero;
    /// otherwise value is returned unchanged. The cast to string throws InvalidCastException for a
    /// non-string argument, and text that isn't an integer makes Convert throw FormatException.
    /// </summary>
    internal static int ParseIntegerText<T0>(T0 text, int value, short key) where T0 : class
    {
      if (((value ^ key) - 19) == 0)
        return Convert.ToInt32((string)(object)text);
      return value;
    }

    /// <summary>
    /// Calls Socket.Poll only when key XOR check equals 36. Otherwise it returns true without
    /// touching the socket, so a skipped poll looks the same to callers as a ready socket.
    /// </summary>
    internal static bool PollSocket<T0>(T0 socket, int microSeconds, SelectMode mode, int key, char check) where T0 : Socket
    {
      if (((key ^ check) - 36) == 0)
        return socket.Poll(microSeconds, mode);
      return true;
    }

    /// <summary>
    /// Holds five references and has no logic; each field stays null until a caller assigns it.
    /// </summary>
    internal sealed class RequestState
    {
      internal ResultSetBase2 ConnectionSettings;
      internal DataSourceRegistry TraceSettings;
      internal IDaemonLogger Logger;
      internal string Path;
      internal MIRORELInfoContext InfoContext;

      internal RequestState() { }
    }
  }

  /// <summary>
  /// Bounds the quarter after the current one: it starts where QuarterBoundsRange ends and runs
  /// three months further.
  /// </summary>
  internal sealed class NextQuarterRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public NextQuarterRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return "NEXT_QUARTER"; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      startTime.AddMonths(3 - ((startTime.GetMonth() - 1) % 3));
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), 1, 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // Six minus the elapsed months reaches one quarter past the next quarter's start. For May, 6
      // - 1 = 5, giving October 1. For December, 6 - 2 = 4, giving April 1 of the next year.
      startTime.AddMonths(6 - ((startTime.GetMonth() - 1) % 3));
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), 1, 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }
  }

  /// <summary>
  /// Runs from 90 calendar days before the base day to the base day, with both bounds at midnight,
  /// so the time of day never enters the range.
  /// </summary>
  internal sealed class Last90DaysRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public Last90DaysRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return StringResolver.DecodeString(1L, null, 994174503, 5) as string; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // The shift is counted in days, not months, so the start's day of month changes with the
      // base date.
      startTime.AddDays(-90);
      // The day is kept this time and only hours, minutes and seconds are set to zero.
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // No shift is applied; the end is the base day truncated to midnight, which is also where
      // Next90DaysRange and DaysOffsetRange start.
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }
  }

  /// <summary>
  /// Mirrors Last90DaysRange forward: from the base day at midnight to midnight 90 days later.
  /// </summary>
  internal sealed class Next90DaysRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public Next90DaysRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return StringResolver.DecodeString(6L, null, 994174546, 3) as string; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      startTime.AddDays(90);
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }
  }

  /// <summary>
  /// Runs from the base day at midnight to a day count ahead, where the count is the inherited
  /// ColumnIndex value.
  /// </summary>
  internal sealed class DaysOffsetRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public DaysOffsetRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return StringResolver.DecodeString(5L, null, 994174536, 8) as string; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // With ColumnIndex 7, the end is midnight seven days ahead. With 0, start and end are the
      // same instant. A negative value puts the end before the start.
      startTime.AddDays(ColumnIndex);
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }
  }

  /// <summary>
  /// Runs from ColumnIndex days before the base day up to the base day, both at midnight.
  /// </summary>
  internal sealed class DaysAgoRange : DateFormula
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conn"></param>
    public DaysAgoRange(EvdeFenConnection conn) : base(conn) { }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override string GetName() { return StringResolver.DecodeString(11L, null, 994174582, 0) as string; }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeStart()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      // The count is negated, so with ColumnIndex 30 the start is midnight 30 days back, and a
      // negative ColumnIndex moves the start into the future.
      startTime.AddDays(-1 * ColumnIndex);
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Overrides the base
    /// </summary>
    /// <returns></returns>
    public override SqlValueExpression GetRangeEnd()
    {
      MIRORELDateTime startTime = new MIRORELDateTime();
      startTime = new MIRORELDateTime(startTime.GetYear(), startTime.GetMonth(), startTime.GetDay(), 0, 0, 0);

      SqlValueExpression val = new SqlValueExpression(SqlValueType.DATETIME,
        Connection.GetServerTypeConverter().ConvertToString(startTime));
      return val;
    }

    /// <summary>
    /// Reads a manifest resource stream only when key XOR check equals 96 and returns null
    /// otherwise. GetManifestResourceStream also returns null for a name that isn't found, so
    /// callers must check for null in both cases.
    /// </summary>
    internal static Stream LoadEmbeddedResource<T0, T1>(T1 assembly, T0 name, short key, char check) where T0 : class where T1 : Assembly
    {
      if (((key ^ check) - 96) == 0)
        return assembly.GetManifestResourceStream((string)(object)name);
      return null;
    }
  }
}
