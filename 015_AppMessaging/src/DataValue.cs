/*
 * Holds one boxed primitive, classifies it into one of eleven DataType2 kinds, and compares, adds,
 * subtracts or converts values through a stateless operation object looked up in m_Operations,
 * with the left operand's kind picking the row and the right operand's or target kind picking the
 * column. NULL operands are settled before any lookup, and failures in comparison or conversion
 * are rethrown naming the types involved. Mixed numeric cells bring both sides to a common type,
 * Reversed cells handle the mirrored pair of their base cell, mostly by swapping operands and
 * negating the result, and string cells parse the text and hand it back through CacheConverted.
 * SetStringComparison rewrites the string-string cell for every value.
 */
using System;

namespace App.Messaging
{
  /// <summary>
  /// <B>DataValue</B> is an object that represents a generic data value.
  /// </summary>
  internal abstract class DataValue : IValue
  {
    /// <summary>
    /// The boxed value as stored, with a DateValue already unwrapped by the constructor; a null
    /// here is exactly what IsNull reports as NULL, and GetHashCode and CompareValues go through
    /// IsNull.
    /// </summary>
    private object m_data;
    /// <summary>
    /// Kept in step with m_data by SetValue. Its ordinal is the row or column index into
    /// m_Operations, so a non-null value of an unrecognised runtime type gets NullKind and falls
    /// into the all-ObjectOperation row even though IsNull returns false for it.
    /// </summary>
    private DataType2 m_internalDataType;

    /// <summary>
    /// Gets the format code of the value.
    /// </summary>
    public abstract int GetFormatCode();

    /// <summary>
    /// Creates the value for the given object.
    /// </summary>
    protected DataValue(object o)
    {
      // A DateValue is stored as its DateTime, so it is classified as DateKind and reaches the
      // date cells of the table; Replace does not perform this unwrapping.
      if (o is DateValue)
        o = ((DateValue)o).GetDateTime();
      SetValue(o);
    }

    /// <summary>
    /// Gets the data type name of the given value for messages.
    /// </summary>
    private static string GetDataType(IValue value)
    {
      // Maps a type code back to a readable name for error messages by testing the ordinal of each
      // kind in turn. NullKind has no entry here, so it falls through to the runtime type name
      // below.
      int index = value.GetTypeCode();
      if (index == DataType2.ByteKind.GetOrdinal())
        return "byte";
      if (index == DataType2.ShortKind.GetOrdinal())
        return "short";
      if (index == DataType2.IntegerKind.GetOrdinal())
        return "integer";
      if (index == DataType2.LongKind.GetOrdinal())
        return "long";
      if (index == DataType2.FloatKind.GetOrdinal())
        return "float";
      if (index == DataType2.DoubleKind.GetOrdinal())
        return "double";
      if (index == DataType2.StringKind.GetOrdinal())
        return "string";
      if (index == DataType2.BooleanKind.GetOrdinal())
        return "boolean";
      if (index == DataType2.DateKind.GetOrdinal())
        return "date";
      if (index == DataType2.DecimalKind.GetOrdinal())
        return "decimal";

      // Reached for NullKind, including non-null values of unrecognised types: a boxed Guid yields
      // "System.Guid". GetType is called on the raw value here, so it must not be null on this
      // path.
      return value.GetRawValue().GetType().ToString();
    }

    /// <summary>
    /// Sets the value internally.
    /// </summary>
    private void SetValue(object o)
    {
      // The kind is computed before the data is stored, and both fields are written only in this
      // method, so GetTypeCode always describes the object held in m_data.
      m_internalDataType = GetDataTypeFromValue(o);
      m_data = o;
    }

    /// <summary>
    /// Gets the internal data type of the value.
    /// </summary>
    public int GetTypeCode()
    {
      // Returns the DataType2 ordinal, Byte 0 through Null 10 in declaration order. The same
      // number indexes both axes of m_Operations.
      return m_internalDataType.GetOrdinal();
    }

    /// <summary>
    /// Gets the internally maintained value.
    /// </summary>
    public virtual object GetRawValue()
    {
      // Every table cell reads its operands only through this method, so the unboxing casts in the
      // cells rely on it returning an object of the kind GetTypeCode reports; an override that
      // breaks this makes those casts throw.
      return m_data;
    }

    /// <summary>
    /// Replaces the internal value.
    /// </summary>
    public virtual void Replace(object data)
    {
      // Reclassifies the new data through SetValue. Unlike the constructor, it does not unwrap a
      // DateValue, so a DateValue passed here is classified as it stands and ends up as NullKind.
      SetValue(data);
    }

    /// <summary>
    /// Keeps a converted form of the value. Does nothing by default.
    /// </summary>
    public virtual void CacheConverted(object data)
    {
    }

    /// <summary>
    /// Returns the hash code for this value.
    /// </summary>
    public override int GetHashCode()
    {
      // All NULL values share the hash -1; any other value returns the hash of the boxed object
      // itself, without the type-crossing rules that CompareValues applies.
      return IsNull() ? -1 : m_data.GetHashCode();
    }

    /// <summary>
    /// Equals check.
    /// </summary>
    public virtual bool Equals(IValue o)
    {
      // Equality follows CompareValues, so it crosses kinds the way the table does: an int 3
      // equals a long 3, a string "3" equals an int 3 through the parsing cells, and two NULLs are
      // equal. A pair that the table cannot compare throws instead of returning false.
      return CompareValues(o) == 0;
    }

    /// <summary>
    /// Returns true if the value is NULL.
    /// </summary>
    public virtual bool IsNull()
    {
      // Only m_data decides this, so a value of an unrecognised type that was classified as
      // NullKind still reports false.
      return m_data == null;
    }

    /// <summary>
    /// Compares this value to a given value. Returns 0 if they are equal, a negative number if this is less than the other or a positive number if this is greater than the other.
    /// </summary>
    public virtual int CompareValues(IValue o)
    {
      // NULL ordering is settled before the table lookup: two NULLs are equal, and a NULL sorts
      // below any non-NULL value, with the extreme results below marking those two cases.
      try
      {
        // A null reference for o is treated the same as a NULL value.
        if (o == null || o.IsNull())
        {
          if (IsNull())
            return 0;

          // This value is non-NULL and o is NULL, so this value sorts after o.
          return Int32.MaxValue;
        }

        // The result is negative here. Negating -Int32.MaxValue stays in range, which negating
        // Int32.MinValue would not.
        if (IsNull())
          return -Int32.MaxValue;

        // The row is this value's kind and the column is o's kind. For example, this = short 5 and
        // o = byte 3 pick ReversedByteShortOperation, whose Subtract yields -(3 - 5) = 2 and whose
        // inherited Compare turns that into 1. Only the sign carries meaning across cells, because
        // some cells return an unscaled difference.
        return m_Operations[GetTypeCode()][o.GetTypeCode()].Compare(this, o);
      }
      catch (Exception e)
      {
        // Any failure inside the cell, such as an unboxing cast, a parse error or a decimal
        // overflow, is rethrown with the original exception as the inner exception. The message
        // names o's type first and then this value's type.
        string dt = GetDataType(this);
        string dt2 = GetDataType(o);
        throw new Exception("Cannot compare data type of " + dt2 + " to " + dt + " [" + e.Message + "]", e);
      }
    }

    /// <summary>
    /// Gets the value that indicates what data type this data holds.
    /// </summary>
    static private DataType2 GetDataTypeFromValue(object value)
    {
      // Tests exact boxed runtime types. A boxed value has exactly one runtime type, so the order
      // of the tests does not change the outcome.
      if (value == null)
        return DataType2.NullKind;
      if (value is Int64)
        return DataType2.LongKind;
      if (value is Int32)
        return DataType2.IntegerKind;
      if (value is Double)
        return DataType2.DoubleKind;
      if (value is Single)
        return DataType2.FloatKind;
      if (value is Boolean)
        return DataType2.BooleanKind;
      if (value is String)
        return DataType2.StringKind;
      if (value is DateTime)
        return DataType2.DateKind;
      if (value is Int16)
        return DataType2.ShortKind;
      if (value is Byte)
        return DataType2.ByteKind;
      if (value is Decimal)
        return DataType2.DecimalKind;

      // Non-null values of any type not listed above, such as a DateValue or an unsigned integer,
      // also get NullKind, so they use the null row and column of m_Operations.
      return DataType2.NullKind;
    }

    /// <summary>
    /// Adds the two values.
    /// </summary>
    public static IValue Add(IValue x, IValue y)
    {
      // The table runs only when both sides are non-NULL, and x and y themselves must be non-null
      // references because IsNull is called on them. The result takes whatever type the cell
      // produces: byte + byte goes through C# int promotion, so 200 + 100 becomes an integer 300,
      // while short + short is cast back to Int16.
      if (!x.IsNull() && !y.IsNull())
      {
        // A cell whose Add returns null, as ObjectOperation does for dates, boolean pairs and
        // unrecognised types, yields the same NULL RankedValue as the branch below.
        return new RankedValue(m_Operations[x.GetTypeCode()][y.GetTypeCode()].Add(x, y));
      }

      return new RankedValue((object)null);
    }

    /// <summary>
    /// Subtracts the two values.
    /// </summary>
    public static IValue Subtract(IValue x, IValue y)
    {
      // Follows the same NULL rule as Add. For cells that inherit ObjectOperation.Subtract, the
      // returned difference is a CompareTo result, so subtracting two dates gives an integer whose
      // sign orders them, not a TimeSpan; a boolean paired with a number throws a cast error.
      if (!x.IsNull() && !y.IsNull())
      {
        return new RankedValue(m_Operations[x.GetTypeCode()][y.GetTypeCode()].Subtract(x, y));
      }

      return new RankedValue((object)null);
    }

    /// <summary>
    /// Divides a value by a number and returns it like a double or decimal (or null).
    /// </summary>
    public static IValue Divide(IValue x, long y)
    {
      // A null reference, a NULL value or a zero divisor all yield ScalarValue.NullValue before
      // any division is attempted.
      if (x == null || x.IsNull() || y == 0L)
        return ScalarValue.NullValue;

      // Integer and float inputs are divided as double so that the fraction is kept: int 7 divided
      // by 2 gives the double 3.5, and float 1.5 divided by 2 gives the double 0.75.
      object o = x.GetRawValue();
      if (o is Single)
        return new RankedValue((object)(((Single)o) / ((double)y)));
      if (o is Double)
        return new RankedValue((object)(((double)o) / y));
      if (o is Int16)
        return new RankedValue((object)(((Int16)o) / ((double)y)));
      if (o is Int32)
        return new RankedValue((object)(((Int32)o) / ((double)y)));
      if (o is Int64)
        return new RankedValue((object)(((Int64)o) / ((double)y)));
      if (o is byte)
        return new RankedValue((object)(((byte)o) / ((double)y)));
      // A decimal stays decimal: 7m divided by 2 gives 3.5m.
      if (o is Decimal)
        return new RankedValue((object)(((Decimal)o) / ((Decimal)y)));

      // String, boolean, date and unrecognised values cannot be divided, so they yield the NULL
      // value.
      return ScalarValue.NullValue;
    }

    /// <summary>
    /// Converts a type code into the corresponding constant value.
    /// </summary>
    public static IValue GetConstantForCode(int i)
    {
      // The codes matched here are a separate numbering from the DataType2 ordinals; for example,
      // code 6 returns the date constant although StringKind's ordinal is 6. Each case returns a
      // shared instance from Constants, and the boolean case returns true.
      switch (i)
      {
        case 2:
          return Constants.ZeroByte;
        case 16:
          return Constants.EmptyString;
        case 11:
          return Constants.ZeroInteger;
        case 12:
          return Constants.ZeroLong;
        case 10:
          return Constants.ZeroShort;
        case 3:
          return Constants.TrueValue;
        case 15:
          return Constants.ZeroFloat;
        case 8:
          return Constants.ZeroDouble;
        case 7:
          return Constants.ZeroDecimal;
        // Three codes share the same date constant, which was fixed when Constants was first
        // initialised, so callers get that moment rather than the time of the call.
        case 6:
          return Constants.CurrentDate;
        case 5:
          return Constants.CurrentDate;
        case 17:
          return Constants.CurrentDate;
        default:
          // Any code not listed above, including a negative one, yields the shared NULL constant.
          return Constants.NullValue;
      }
    }

    /// <summary>
    /// Converts the value to the given data type.
    /// </summary>
    public static IValue Convert(IValue x, int type, int scale)
    {
      // The row is the source kind and the column is the target kind. Widening cells such as int
      // to long or byte to decimal build a new RankedValue of the target type, cells from string
      // to a number parse the text, and most other cells, including every narrowing, return x
      // unchanged, so the result need not have the target kind.
      try
      {
        // A null reference or a NULL value comes back as it is, whatever the target type.
        if (x == null || x.IsNull())
          return x;

        // scale reaches every cell, but only the string-to-date cell reads it, using it as the
        // format code: Convert(text, 8, 17) parses with code 17. A type outside 0 to 10 makes the
        // array index throw, and that exception is rewrapped below like any other.
        return m_Operations[x.GetTypeCode()][type].Convert(x, scale);
      }
      catch (Exception e)
      {
        string dt = GetDataType(x);
        // Only the source type is named in this message; the inner exception carries the cell's
        // own error.
        throw new Exception("Cannot convert value of type " + dt + " [" + e.Message + "]", e);
      }
    }

    /// <summary>
    /// Sets whether string values are compared padded with trailing spaces.
    /// </summary>
    public static void SetStringComparison(bool b)
    {
      // Replaces one cell of the static table, so the choice applies process-wide to every later
      // string-string comparison, addition and conversion. Cells that pair a string with any other
      // kind are unaffected.
      m_Operations[DataType2.StringKind.GetOrdinal()][DataType2.StringKind.GetOrdinal()] =
        b ? (TypeOperation)PaddedStringOperation.Default29 : (TypeOperation)StringOperation.Default28;
    }

    // The table of data-type-vs-data-type operations.
    private static TypeOperation[][] m_Operations =
    {
      new TypeOperation[]{ ByteOperation.Default, ByteShortOperation.Default, ByteIntegerOperation.Default, ByteLongOperation.Default, ByteFloatOperation.Default,
                           ByteDoubleOperation.Default, ByteParsingOperation.Default6, ByteBooleanOperation.Default, ObjectOperation.Default, ReversedDecimalByteOperation.Default4, ObjectOperation.Default },            // byte

      new TypeOperation[]{ ReversedByteShortOperation.Default44, ShortOperation.Default, ShortIntegerOperation.Default, ShortLongOperation.Default, ShortFloatOperation.Default,
                           ShortDoubleOperation.Default, ShortParsingOperation.Default16, ShortBooleanOperation.Default, ObjectOperation.Default, ReversedDecimalShortOperation.Default33, ObjectOperation.Default },             // short

      new TypeOperation[]{ ReversedByteIntegerOperation.Default41, IntegerShortOperation.Default, IntegerOperation.Default, IntegerLongOperation.Default, IntegerFloatOperation.Default,
                           IntegerDoubleOperation.Default, IntegerParsingOperation.Default14, IntegerBooleanOperation.Default, ObjectOperation.Default, ReversedDecimalIntegerOperation.Default43, ObjectOperation.Default },            // int

      new TypeOperation[]{ ReversedByteLongOperation.Default9, LongShortOperation.Default, LongIntegerOperation.Default, LongOperation.Default, LongFloatOperation.Default,
                           LongDoubleOperation.Default, LongParsingOperation.Default11, LongBooleanOperation.Default, ObjectOperation.Default, ReversedDecimalLongOperation.Default40, ObjectOperation.Default },            // long

      new TypeOperation[]{ ReversedByteFloatOperation.Default8, FloatShortOperation.Default, FloatIntegerOperation.Default, FloatLongOperation.Default, FloatOperation.Default,
                           FloatDoubleOperation.Default, FloatParsingOperation.Default10, FloatBooleanOperation.Default, ObjectOperation.Default, ReversedDecimalFloatOperation.Default31, ObjectOperation.Default },            // float

      new TypeOperation[]{ ReversedByteDoubleOperation.Default5, DoubleShortOperation.Default, DoubleIntegerOperation.Default, DoubleLongOperation.Default, DoubleFloatOperation.Default,
                           DoubleOperation.Default, DoubleParsingOperation.Default13, DoubleBooleanOperation.Default, ObjectOperation.Default, ReversedDecimalDoubleOperation.Default39, ObjectOperation.Default },            // double

      new TypeOperation[]{ ReversedByteParsingOperation.Default7, ReversedShortParsingOperation.Default17, ReversedIntegerParsingOperation.Default15, ReversedLongParsingOperation.Default18, ReversedFloatParsingOperation.Default12,
                           ReversedDoubleParsingOperation.Default19, StringOperation.Default28, StringBooleanOperation.Default, DateOperation.Default24, ReversedDecimalParsingOperation.Default35, ObjectOperation.Default },		// string

      new TypeOperation[]{ ReversedByteBooleanOperation.Default2, ReversedShortBooleanOperation.Default22, ReversedIntegerBooleanOperation.Default20, ReversedLongBooleanOperation.Default21, ReversedFloatBooleanOperation.Default23,
                           ReversedDoubleBooleanOperation.Default27, ReversedStringBooleanOperation.Default26, ObjectOperation.Default, ObjectOperation.Default, ReversedDecimalBooleanOperation.Default36, ObjectOperation.Default },       // boolean

      new TypeOperation[]{ ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default,
                           ObjectOperation.Default, ReversedDateOperation.Default25, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default },      // date

      new TypeOperation[]{ DecimalByteOperation.Default3, DecimalShortOperation.Default32, DecimalIntegerOperation.Default42, DecimalLongOperation.Default37, DecimalFloatOperation.Default30,
                           DecimalDoubleOperation.Default38, DecimalParsingOperation.Default34, DecimalBooleanOperation.Default, ObjectOperation.Default, DecimalOperation.Default, ObjectOperation.Default },      // decimal

      new TypeOperation[]{ ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default,
                           ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default, ObjectOperation.Default }      // null
    };

    #region INTERNAL CLASSES

    /// <summary>
    /// Base class with the methods available for operating on data.
    /// </summary>
    private abstract class TypeOperation
    {
      /// <summary>
      /// Each cell handles one ordered pair of kinds, with x always of the row kind and y of the
      /// column kind, and Convert turns x toward the column kind. Rows and columns run in DataType2
      /// declaration order (byte, short, int, long, float, double, string, boolean, date, decimal,
      /// null), so reordering those fields misaligns every cell. No subclass keeps instance state,
      /// so one static instance per class is shared by all the cells that use it.
      /// </summary>
      public abstract object Add(IValue x, IValue y);
      public abstract object Subtract(IValue x, IValue y);
      /// <summary>
      /// Most numeric cells derive Compare from their own Subtract through a virtual call, so a
      /// subclass that overrides Subtract changes its comparison as well.
      /// </summary>
      public abstract int Compare(IValue x, IValue y);
      public abstract IValue Convert(IValue x, int scale);
    }

    /// <summary>
    /// OP. ANY-ANY
    /// </summary>
    private class ObjectOperation : TypeOperation
    {
      /// <summary>
      /// Fallback cell for pairs without arithmetic. Add yields null, which DataValue.Add wraps as
      /// a NULL result.
      /// </summary>
      public override object Add(IValue x, IValue y)
      {
        return null;
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Subtract serves as a comparison here, and both raw values must be non-null because
        // GetType is called on them.
        object a = x.GetRawValue();
        object b = y.GetRawValue();
        // The two raw types must be the same or one must derive from the other. A DateTime against
        // a Guid throws, while two Guids or two booleans pass.
        if (!a.GetType().IsAssignableFrom(b.GetType()) && !b.GetType().IsAssignableFrom(a.GetType()))
        {
          string dt = DataValue.GetDataType(x);
          string dt2 = DataValue.GetDataType(y);
          throw new Exception("Impossible to cast type of " + dt + " to " + dt2 + " for value '" + a.ToString() + "'");
        }

        // Comparable values return their CompareTo result, so the difference between two dates is
        // only an integer whose sign orders them.
        if (a is IComparable && b is IComparable)
          return ((IComparable)a).CompareTo(b);

        // Values that do not implement IComparable are ordered by the difference of their hash
        // codes, so equal hashes count as equal.
        return a.GetHashCode() - b.GetHashCode();
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes whatever Subtract returned as an int, so any subclass that overrides Subtract
        // without overriding Compare must return a boxed int.
        return (int)Subtract(x, y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // These kinds have no conversion between them, so the value comes back unchanged.
        return x;
      }

      /// <summary>
      /// One shared instance fills most cells that involve a date or the null kind, as well as the
      /// boolean-boolean cell.
      /// </summary>
      public static ObjectOperation Default = new ObjectOperation();
    }

    #region STRING OPERATIONS

    /// <summary>
    /// OP. STRING-DATE
    /// </summary>
    private class DateOperation : ObjectOperation
    {
      /// <summary>
      /// Reads x as text and hands it to the settings object from
      /// ParameterContext.GetSettings(true), which must return a DateValue or the cast throws. A
      /// code of 17 is passed through, and any other code is passed on as 6.
      /// </summary>
      protected DateTime ParseDate(IValue x, int code)
      {
        string s = System.Convert.ToString(x.GetRawValue());
        return ((DateValue)ParameterContext.GetSettings(true).ConvertValue(s, code == 17 ? 17 : 6, 0)).GetDateTime();
      }

      public override int Compare(IValue x, IValue y)
      {
        // x is the string and y the date: the date's format code decides which of the two codes
        // the parse of the text uses.
        DateTime dx = ParseDate(x, y.GetFormatCode());
        DateTime dy = (DateTime)y.GetRawValue();

        // The parsed DateTime is passed to the string side through CacheConverted, whose base
        // version ignores it.
        x.CacheConverted(dx);
        return dx.CompareTo(dy);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Reached through DataValue.Convert from string to date, where scale carries the format
        // code; 17 selects that code and any other value selects 6.
        return new RankedValue((object)ParseDate(x, scale));
      }

      public static DateOperation Default24 = new DateOperation();
    }

    /// <summary>
    /// OP. INVERSE OF STRING-DATE
    /// </summary>
    private sealed class ReversedDateOperation : DateOperation
    {
      /// <summary>
      /// Mirror of DateOperation for a date on the left and a string on the right. The string is
      /// parsed with the date's format code and compared in the original order, so no negation is
      /// needed.
      /// </summary>
      public override int Compare(IValue x, IValue y)
      {
        DateTime dx = (DateTime)x.GetRawValue();
        DateTime dy = ParseDate(y, x.GetFormatCode());
        y.CacheConverted(dy);

        return dx.CompareTo(dy);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a date to string leaves the DateTime unchanged.
        return x;
      }

      public static ReversedDateOperation Default25 = new ReversedDateOperation();
    }

    /// <summary>
    /// OP. STRING-STRING
    /// </summary>
    private sealed class StringOperation : ObjectOperation
    {
      /// <summary>
      /// Concatenation is the only string Add. A string paired with a number goes through the
      /// parsing cells instead, so "1" + "2" gives "12" while "1" + int 2 gives int 3 through
      /// ReversedIntegerParsingOperation.
      /// </summary>
      public override object Add(IValue x, IValue y)
      {
        return (string)x.GetRawValue() + (string)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // This is the default string-string cell until SetStringComparison(true) swaps in
        // PaddedStringOperation. Subtract is inherited from ObjectOperation, so subtracting two
        // strings gives string.CompareTo's result rather than this ordering.
        return IdentifierComparison.CompareIgnoreCase((string)x.GetRawValue(), (string)y.GetRawValue());
      }

      public override IValue Convert(IValue x, int scale)
      {
        // String-to-string conversion lower-cases the text with the current culture's rules, so
        // "AbC" becomes "abc".
        return new RankedValue((object)System.Convert.ToString(x.GetRawValue()).ToLower());
      }

      public static StringOperation Default28 = new StringOperation();
    }

    /// <summary>
    /// OP. STRING-STRING, padding the shorter value with trailing spaces
    /// </summary>
    private sealed class PaddedStringOperation : ObjectOperation
    {
      /// <summary>
      /// Builds a format item such as {0,-4}; the negative alignment left-aligns Value and pads it
      /// with spaces to Len characters, so ("ab", 4) gives "ab  ". A Value that is already Len long
      /// or longer is returned as it is.
      /// </summary>
      private static string MakeEmptyString(String Value, int Len)
      {
        return string.Format("{0," + "-" + Len + "}", Value);
      }

      public override object Add(IValue x, IValue y)
      {
        return (string)x.GetRawValue() + (string)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        string s = (string)x.GetRawValue();
        string o = (string)y.GetRawValue();
        // Only the shorter side is padded, up to the longer side's length. For "ab" against "ab
        // ", ld = 2 - 4 = -2, so s becomes "ab  " and the two strings passed on are identical.
        // Equal lengths skip padding.
        int ld = s.Length - o.Length;    // length difference
        if (ld > 0)
          o = MakeEmptyString(o, s.Length);
        else if (ld < 0)
          s = MakeEmptyString(s, o.Length);

        return IdentifierComparison.CompareIgnoreCase(s, o);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Unlike StringOperation.Convert, the lower-cased text also passes through
        // StringUtil.TrimEnd.
        return new RankedValue((object)StringUtil.TrimEnd(
          System.Convert.ToString(x.GetRawValue()).ToLower()));
      }

      public static PaddedStringOperation Default29 = new PaddedStringOperation();
    }

    #endregion

    #region UNSUPPORTED OPERATIONS

    /// <summary>
    /// Base for operations that cannot add or subtract.
    /// </summary>
    private abstract class UnsupportedOperation : TypeOperation
    {
      /// <summary>
      /// Names x's type and then y's in the message and quotes x's raw text, so x's raw value must
      /// be non-null here.
      /// </summary>
      private void ThrowCastError(IValue x, IValue y)
      {
        string dt = DataValue.GetDataType(x);
        string dt2 = DataValue.GetDataType(y);
        throw new Exception("Cannot cast data type of " + dt + " to " + dt2 + " for value '" + x.GetRawValue().ToString() + "'");
      }

      public override object Add(IValue x, IValue y)
      {
        ThrowCastError(x, y);
        // Never reached, because ThrowCastError always throws; the return only satisfies the
        // compiler.
        return null;
      }

      public override object Subtract(IValue x, IValue y)
      {
        ThrowCastError(x, y);
        // Never reached either, for the same reason.
        return null;
      }
    }

    #endregion

    #region BOOLEAN OPERATIONS

    /// <summary>
    /// OP. BYTE-BOOLEAN
    /// </summary>
    private class ByteBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // The boolean is mapped to 1 or 0 and subtracted without normalising. Byte arithmetic
        // promotes to int, so byte 5 against true gives 4, and byte 0 against true gives -1.
        Byte a = (Byte)x.GetRawValue();
        Byte b = ((bool)y.GetRawValue()) ? (Byte)1 : (Byte)0;
        return a - b;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Any non-zero byte converts to true, whereas the short, int, long, float, double and
        // decimal cells treat only a value equal to 1 as true: byte 2 gives true, but short 2
        // gives false.
        return new RankedValue((object)((Byte)x.GetRawValue() != 0));
      }

      public static ByteBooleanOperation Default = new ByteBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-BOOLEAN
    /// </summary>
    private sealed class ReversedByteBooleanOperation : ByteBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Here x is the boolean and y the byte, so the operands go back into
        // ByteBooleanOperation's order and the result is negated: true against byte 5 gives -(5 -
        // 1) = -4.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to byte is returned unchanged, still a boolean.
        return x;
      }

      public static ReversedByteBooleanOperation Default2 = new ReversedByteBooleanOperation();
    }

    /// <summary>
    /// OP. SHORT-BOOLEAN
    /// </summary>
    private class ShortBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Short minus 0 or 1 is computed as int, so short -32768 against true gives -32769 without
        // wrapping.
        Int16 a = (Int16)x.GetRawValue();
        Int16 b = ((bool)y.GetRawValue()) ? (Int16)1 : (Int16)0;
        return a - b;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Only exactly 1 is true; 0, 2 and -1 all convert to false.
        return new RankedValue((object)((Int16)x.GetRawValue() == 1));
      }

      public static ShortBooleanOperation Default = new ShortBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF SHORT-BOOLEAN
    /// </summary>
    private sealed class ReversedShortBooleanOperation : ShortBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Swaps back to the short-first order and negates the result, so true against short 0
        // gives -(0 - 1) = 1.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to short is returned unchanged.
        return x;
      }

      public static ReversedShortBooleanOperation Default22 = new ReversedShortBooleanOperation();
    }

    /// <summary>
    /// OP. INT-BOOLEAN
    /// </summary>
    private class IntegerBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        Int32 a = (Int32)x.GetRawValue();
        // Int32 subtraction of the mapped boolean: int 0 against true gives -1, and int 7 against
        // false gives 7.
        Int32 b = ((bool)y.GetRawValue()) ? 1 : 0;
        return a - b;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Only exactly 1 converts to true.
        return new RankedValue((object)((Int32)x.GetRawValue() == 1));
      }

      public static IntegerBooleanOperation Default = new IntegerBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF INT-BOOLEAN
    /// </summary>
    private sealed class ReversedIntegerBooleanOperation : IntegerBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Swaps back to the int-first order and negates, so false against int 7 gives -7.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to int is returned unchanged.
        return x;
      }

      public static ReversedIntegerBooleanOperation Default20 = new ReversedIntegerBooleanOperation();
    }

    /// <summary>
    /// OP. LONG-BOOLEAN
    /// </summary>
    private class LongBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        Int64 a = (Int64)x.GetRawValue();
        // The boolean is mapped to 1L or 0L before subtracting from the long.
        Int64 b = ((bool)y.GetRawValue()) ? 1L : 0L;
        return (int)(a - b);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Compared against 1L, so only a value of 1 is true.
        return new RankedValue((object)((Int64)x.GetRawValue() == 1L));
      }

      public static LongBooleanOperation Default = new LongBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF LONG-BOOLEAN
    /// </summary>
    private sealed class ReversedLongBooleanOperation : LongBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Swaps back to the long-first order and negates the result.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to long is returned unchanged.
        return x;
      }

      public static ReversedLongBooleanOperation Default21 = new ReversedLongBooleanOperation();
    }

    /// <summary>
    /// OP. FLOAT-BOOLEAN
    /// </summary>
    private class FloatBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        Single a = (Single)x.GetRawValue();
        Single b = ((bool)y.GetRawValue()) ? 1f : 0f;
        // Single.CompareTo already yields a sign and orders NaN below every number, so NaN against
        // false compares as less.
        return a.CompareTo(b);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Requires exact equality with 1f, so 0.9999999f converts to false.
        return new RankedValue((object)((Single)x.GetRawValue() == 1f));
      }

      public static FloatBooleanOperation Default = new FloatBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF FLOAT-BOOLEAN
    /// </summary>
    private sealed class ReversedFloatBooleanOperation : FloatBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Swaps back to the float-first order and negates the result.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to float is returned unchanged.
        return x;
      }

      public static ReversedFloatBooleanOperation Default23 = new ReversedFloatBooleanOperation();
    }

    /// <summary>
    /// OP. DOUBLE-BOOLEAN
    /// </summary>
    private class DoubleBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        Double a = (Double)x.GetRawValue();
        Double b = ((bool)y.GetRawValue()) ? 1d : 0d;
        // Double.CompareTo orders the value against 1 or 0, so 0.5 against true is less and NaN
        // sorts below both.
        return a.CompareTo(b);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Only 1.0 is true; 1.5 converts to false.
        return new RankedValue((object)((Double)x.GetRawValue() == 1d));
      }

      public static DoubleBooleanOperation Default = new DoubleBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DOUBLE-BOOLEAN
    /// </summary>
    private sealed class ReversedDoubleBooleanOperation : DoubleBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Swaps back to the double-first order and negates the result.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to double is returned unchanged.
        return x;
      }

      public static ReversedDoubleBooleanOperation Default27 = new ReversedDoubleBooleanOperation();
    }

    /// <summary>
    /// OP. STRING-BOOLEAN
    /// </summary>
    private class StringBooleanOperation : UnsupportedOperation
    {
      /// <summary>
      /// Converts into a DotNet boolean.
      /// </summary>
      private bool Convert2Boolean(IValue x, IValue y)
      {
        // x must hold a string. The text is matched with IdentifierComparison.EqualsIgnoreCase
        // against "true" and "1" for true, and against "false" and "0" for false.
        string data = (string)x.GetRawValue();

        bool b = IdentifierComparison.EqualsIgnoreCase(data, "true") || IdentifierComparison.EqualsIgnoreCase(data, "1");
        // Any other text, such as "yes", reaches UnsupportedOperation.Subtract, whose cast error
        // names x's and y's types and quotes the text.
        if (!b && !IdentifierComparison.EqualsIgnoreCase(data, "false") && !IdentifierComparison.EqualsIgnoreCase(data, "0"))
          base.Subtract(x, y);  // as it is not true/false, then simply subtract to throw an exception.

        return b;
      }

      public override int Compare(IValue x, IValue y)
      {
        // x is the string and y the boolean. Text that does not parse throws here, before y is
        // read.
        bool bx = Convert2Boolean(x, y);

        bool by = (bool)y.GetRawValue();

        x.CacheConverted(bx);

        // Boolean hash codes are 1 for true and 0 for false, so the difference is -1, 0 or 1 with
        // false ordered before true: "1" against false gives 1.
        return bx.GetHashCode() - by.GetHashCode();
      }

      public override IValue Convert(IValue x, int scale)
      {
        // The string is passed as both operands, so a failed parse reports a string-to-string cast
        // in its message.
        return new RankedValue((object)Convert2Boolean(x, x));
      }

      public static StringBooleanOperation Default = new StringBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF STRING-BOOLEAN
    /// </summary>
    private sealed class ReversedStringBooleanOperation : StringBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // x is the boolean and y the string. StringBooleanOperation.Compare runs with the operands
        // swapped and its result is negated, so the cached boolean lands on the string y.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to string is returned unchanged.
        return x;
      }

      public static ReversedStringBooleanOperation Default26 = new ReversedStringBooleanOperation();
    }

    /// <summary>
    /// OP. DECIMAL-BOOLEAN
    /// </summary>
    private class DecimalBooleanOperation : UnsupportedOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        decimal a = (decimal)x.GetRawValue();
        decimal b = ((bool)y.GetRawValue()) ? new decimal(1) : new decimal(0);
        // decimal.CompareTo orders the decimal against 1 or 0, so 0.5 against true is less.
        return a.CompareTo(b);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Any value equal to 1 is true, and decimal comparison ignores scale, so 1.00 also
        // converts to true.
        return new RankedValue((object)(decimal.Compare((decimal)x.GetRawValue(), decimal.One) == 0));
      }

      public static DecimalBooleanOperation Default = new DecimalBooleanOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-BOOLEAN
    /// </summary>
    private sealed class ReversedDecimalBooleanOperation : DecimalBooleanOperation
    {
      public override int Compare(IValue x, IValue y)
      {
        // Swaps back to the decimal-first order and negates the result.
        return -base.Compare(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A boolean converted to decimal is returned unchanged.
        return x;
      }

      public static ReversedDecimalBooleanOperation Default36 = new ReversedDecimalBooleanOperation();
    }

    #endregion

    #region BYTE OPERATIONS

    /// <summary>
    /// OP. BYTE-BYTE
    /// </summary>
    private class ByteOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // byte + byte is computed as int in C#, so the sum is a boxed Int32 and 200 + 100 gives
        // 300 instead of wrapping.
        return ((Byte)x.GetRawValue()) + ((Byte)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Also computed as int, so 3 - 5 gives -2 instead of wrapping to a byte.
        return ((Byte)x.GetRawValue()) - ((Byte)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int32 from Subtract and reduces it to -1, 0 or 1. ByteParsingOperation
        // inherits this method, and its Subtract also returns an int.
        Int32 i = (Int32)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static ByteOperation Default = new ByteOperation();
    }

    /// <summary>
    /// OP. BYTE-SHORT
    /// </summary>
    private class ByteShortOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // byte and short both promote to int, so the sum is a boxed Int32.
        return ((Byte)x.GetRawValue()) + ((Int16)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Byte)x.GetRawValue()) - ((Int16)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Reads the Int32 that byte minus short produces, or the negated Int32 from the reversed
        // subclass.
        Int32 i = (Int32)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the byte to a short, so byte 200 becomes short 200.
        return new RankedValue((object)(Int16)((Byte)x.GetRawValue()));
      }

      public static ByteShortOperation Default = new ByteShortOperation();
    }

    /// <summary>
    /// OP. BYTE-INT
    /// </summary>
    private class ByteIntegerOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // byte + int is computed as int.
        return ((Byte)x.GetRawValue()) + ((Int32)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Byte)x.GetRawValue()) - ((Int32)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int32 difference; the reversed subclass's Subtract also returns an Int32.
        Int32 i = (Int32)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the byte to an int.
        return new RankedValue((object)(Int32)((Byte)x.GetRawValue()));
      }

      public static ByteIntegerOperation Default = new ByteIntegerOperation();
    }

    /// <summary>
    /// OP. BYTE-LONG
    /// </summary>
    private class ByteLongOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // byte + long is computed as long.
        return ((Byte)x.GetRawValue()) + ((Int64)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Byte)x.GetRawValue()) - ((Int64)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The Int64 unboxing matches the long that byte minus long produces.
        Int64 i = (Int64)Subtract(x, y);
        if (i != 0L)
        {
          if (i <= 0L)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the byte to a long.
        return new RankedValue((object)(Int64)((Byte)x.GetRawValue()));
      }

      public static ByteLongOperation Default = new ByteLongOperation();
    }

    /// <summary>
    /// OP. BYTE-FLOAT
    /// </summary>
    private class ByteFloatOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // byte + float is computed as float.
        return ((Byte)x.GetRawValue()) + ((Single)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Byte)x.GetRawValue()) - ((Single)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign; a NaN difference fails the > 0 test and
        // counts as -1.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the byte to a float, exactly for all 256 byte values.
        return new RankedValue((object)(float)((Byte)x.GetRawValue()));
      }

      public static ByteFloatOperation Default = new ByteFloatOperation();
    }

    /// <summary>
    /// OP. BYTE-DOUBLE
    /// </summary>
    private class ByteDoubleOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // byte + double is computed as double.
        return ((Byte)x.GetRawValue()) + ((double)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Byte)x.GetRawValue()) - ((double)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign, and NaN counts as -1 as in the float cell.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the byte to a double.
        return new RankedValue((object)(double)((Byte)x.GetRawValue()));
      }

      public static ByteDoubleOperation Default = new ByteDoubleOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-SHORT
    /// </summary>
    private sealed class ReversedByteShortOperation : ByteShortOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The row is short and the column byte; Add swaps back to ByteShortOperation's order,
        // which gives the same sum.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // x - y is computed as -(y - x): short 5 and byte 3 give -(3 - 5) = 2. The Compare
        // inherited from the base calls this override, so it returns 1.
        return -(Int32)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A short converted to byte is not narrowed; x comes back as the short it was.
        return x;
      }

      public static ReversedByteShortOperation Default44 = new ReversedByteShortOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-INT
    /// </summary>
    private sealed class ReversedByteIntegerOperation : ByteIntegerOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The row is int and the column byte; the sum is the same with the operands swapped back.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates byte minus int to get int minus byte, keeping the Int32 that the inherited
        // Compare unboxes.
        return -(Int32)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // An int converted to byte is not narrowed, so int 1000 stays int 1000.
        return x;
      }

      public static ReversedByteIntegerOperation Default41 = new ReversedByteIntegerOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-LONG
    /// </summary>
    private sealed class ReversedByteLongOperation : ByteLongOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The row is long and the column byte; the operands are swapped back for the byte-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the Int64 difference, keeping the type that the inherited Compare unboxes.
        return -(Int64)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A long converted to byte is returned unchanged.
        return x;
      }

      public static ReversedByteLongOperation Default9 = new ReversedByteLongOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-FLOAT
    /// </summary>
    private sealed class ReversedByteFloatOperation : ByteFloatOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The row is float and the column byte; the operands are swapped back for the base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the float difference so that the inherited Compare sees float minus byte.
        return -(Single)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A float converted to byte is returned unchanged, fraction included.
        return x;
      }

      public static ReversedByteFloatOperation Default8 = new ReversedByteFloatOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-DOUBLE
    /// </summary>
    private sealed class ReversedByteDoubleOperation : ByteDoubleOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The row is double and the column byte; the operands are swapped back for the base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the double difference so that the inherited Compare sees double minus byte.
        return -(double)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A double converted to byte is returned unchanged.
        return x;
      }

      public static ReversedByteDoubleOperation Default5 = new ReversedByteDoubleOperation();
    }

    /// <summary>
    /// OP. BYTE-STRING
    /// </summary>
    private class ByteParsingOperation : ByteOperation
    {
      /// <summary>
      /// Converts a cell value into a byte.
      /// </summary>
      protected byte ParseByte(IValue x)
      {
        try
        {
          // Byte.Parse applies the current culture to the raw value's text; "256" or "-1" is out
          // of range and throws.
          byte i = Byte.Parse(x.GetRawValue().ToString());
          // The parsed byte is cached on the string side only when parsing succeeds.
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          // The original exception is replaced by one that carries only its message, without the
          // inner exception or the raw text.
          throw new Exception("Parsing error " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // x is the byte and y the string: byte 10 + "5" gives int 15.
        return ((Byte)x.GetRawValue()) + ParseByte(y);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // The difference is an int, which the inherited ByteOperation.Compare unboxes.
        return ((Byte)x.GetRawValue()) - ParseByte(y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A byte converted to string is returned unchanged.
        return x;
      }

      public static ByteParsingOperation Default6 = new ByteParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF BYTE-STRING
    /// </summary>
    private sealed class ReversedByteParsingOperation : ByteParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the byte; the operands are swapped back so that the string is
        // parsed as the right-hand side.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // "7" minus byte 10 is computed as -(10 - 7) = -3.
        return -(Int32)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to byte parses it, so "12" becomes byte 12; unparsable text throws,
        // and DataValue.Convert rewraps the error.
        return new RankedValue((object)ParseByte(x));
      }

      public static ReversedByteParsingOperation Default7 = new ReversedByteParsingOperation();
    }

    #endregion

    #region SHORT OPERATIONS

    /// <summary>
    /// OP. SHORT-SHORT
    /// </summary>
    private class ShortOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The int sum is cast back to Int16, so in an unchecked context 30000 + 10000 wraps to
        // -25536.
        return (Int16)((Int16)x.GetRawValue() + (Int16)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Also cast back to Int16, the type that Compare unboxes.
        return (Int16)((Int16)x.GetRawValue() - (Int16)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int16 returned by Subtract, or by the parsing subclasses, which also cast
        // their results to Int16.
        Int16 i = (Int16)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static ShortOperation Default = new ShortOperation();
    }

    /// <summary>
    /// OP. SHORT-INT
    /// </summary>
    private sealed class ShortIntegerOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // short + int is computed as int.
        return (Int16)x.GetRawValue() + (Int32)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int16)x.GetRawValue() - (Int32)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int32 difference.
        Int32 i = (Int32)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the short to an int.
        return new RankedValue((object)(Int32)((Int16)x.GetRawValue()));
      }

      public static ShortIntegerOperation Default = new ShortIntegerOperation();
    }

    /// <summary>
    /// OP. SHORT-LONG
    /// </summary>
    private sealed class ShortLongOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // short + long is computed as long.
        return (Int16)x.GetRawValue() + (Int64)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int16)x.GetRawValue() - (Int64)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int64 difference.
        Int64 i = (Int64)Subtract(x, y);
        if (i != 0L)
        {
          if (i <= 0L)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the short to a long.
        return new RankedValue((object)(Int64)((Int16)x.GetRawValue()));
      }

      public static ShortLongOperation Default = new ShortLongOperation();
    }

    /// <summary>
    /// OP. SHORT-FLOAT
    /// </summary>
    private sealed class ShortFloatOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // short + float is computed as float.
        return (Int16)x.GetRawValue() + (Single)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int16)x.GetRawValue() - (Single)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign, and NaN counts as -1.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the short to a float, exactly for every short value.
        return new RankedValue((object)(float)((Int16)x.GetRawValue()));
      }

      public static ShortFloatOperation Default = new ShortFloatOperation();
    }

    /// <summary>
    /// OP. SHORT-DOUBLE
    /// </summary>
    private sealed class ShortDoubleOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // short + double is computed as double.
        return (Int16)x.GetRawValue() + (double)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int16)x.GetRawValue() - (double)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the short to a double.
        return new RankedValue((object)(double)((Int16)x.GetRawValue()));
      }

      public static ShortDoubleOperation Default = new ShortDoubleOperation();
    }

    /// <summary>
    /// OP. SHORT-STRING
    /// </summary>
    private class ShortParsingOperation : ShortOperation
    {
      /// <summary>
      /// Converts a cell value into a short.
      /// </summary>
      protected Int16 ParseShort(IValue x)
      {
        try
        {
          // Int16.Parse with current-culture rules; "70000" overflows Int16 and throws.
          Int16 i = Int16.Parse(x.GetRawValue().ToString());
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          // The rethrown message quotes the raw value, but the inner exception is dropped.
          throw new Exception("Error parsing '" + x.GetRawValue() + "' as short: " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // The parsed short is added and the sum is cast back to Int16, wrapping in the same way as
        // ShortOperation.
        return (Int16)(((Int16)x.GetRawValue()) + ParseShort(y));
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int16)(((Int16)x.GetRawValue()) - ParseShort(y));
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A short converted to string is returned unchanged.
        return x;
      }

      public static ShortParsingOperation Default16 = new ShortParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF SHORT-STRING
    /// </summary>
    private sealed class ReversedShortParsingOperation : ShortParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the short; the operands are swapped back for the short-first base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // The negation is computed as int, so the result is cast to Int16 again to keep the boxed
        // type that ShortOperation.Compare unboxes.
        return (Int16)(-(Int16)base.Subtract(y, x));
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to short parses it, so "-12" becomes short -12.
        return new RankedValue((object)ParseShort(x));
      }

      public static ReversedShortParsingOperation Default17 = new ReversedShortParsingOperation();
    }

    #endregion

    #region INT OPERATIONS

    /// <summary>
    /// OP. INT-INT
    /// </summary>
    private class IntegerOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // Int32 addition; in an unchecked context it wraps past Int32.MaxValue.
        return ((Int32)x.GetRawValue()) + ((Int32)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int32)x.GetRawValue()) - ((Int32)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int32 from Subtract, which the parsing subclasses also return.
        Int32 i = (Int32)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static IntegerOperation Default = new IntegerOperation();
    }

    /// <summary>
    /// OP. INT-SHORT
    /// </summary>
    private sealed class IntegerShortOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // int + short is computed as int.
        return ((Int32)x.GetRawValue()) + ((Int16)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int32)x.GetRawValue()) - ((Int16)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int32 difference.
        Int32 i = (Int32)Subtract(x, y);
        if (i != 0)
        {
          if (i <= 0)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // An int converted to short is not narrowed; x comes back unchanged.
        return x;
      }

      public static IntegerShortOperation Default = new IntegerShortOperation();
    }

    /// <summary>
    /// OP. INT-LONG
    /// </summary>
    private sealed class IntegerLongOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // int + long is computed as long.
        return ((Int32)x.GetRawValue()) + ((Int64)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int32)x.GetRawValue()) - ((Int64)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int64 difference.
        Int64 i = (Int64)Subtract(x, y);
        if (i != 0L)
        {
          if (i <= 0L)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the int to a long, exactly.
        return new RankedValue((object)(Int64)((Int32)x.GetRawValue()));
      }

      public static IntegerLongOperation Default = new IntegerLongOperation();
    }

    /// <summary>
    /// OP. INT-FLOAT
    /// </summary>
    private sealed class IntegerFloatOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // int + float is computed as float, so large ints lose precision in the sum.
        return ((Int32)x.GetRawValue()) + ((Single)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int32)x.GetRawValue()) - ((Single)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign, and NaN counts as -1.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Beyond 2^24 the conversion rounds: int 16777217 becomes 16777216f.
        return new RankedValue((object)(float)((Int32)x.GetRawValue()));
      }

      public static IntegerFloatOperation Default = new IntegerFloatOperation();
    }

    /// <summary>
    /// OP. INT-DOUBLE
    /// </summary>
    private sealed class IntegerDoubleOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // int + double is computed as double.
        return ((Int32)x.GetRawValue()) + ((double)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int32)x.GetRawValue()) - ((double)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the int to a double, exactly for every int.
        return new RankedValue((object)(double)((Int32)x.GetRawValue()));
      }

      public static IntegerDoubleOperation Default = new IntegerDoubleOperation();
    }

    /// <summary>
    /// OP. INT-STRING
    /// </summary>
    private class IntegerParsingOperation : IntegerOperation
    {
      /// <summary>
      /// Converts a cell value into an integer.
      /// </summary>
      protected Int32 ParseInteger(IValue x)
      {
        try
        {
          // Int32.Parse with current-culture rules; " 42 " parses because the default style allows
          // surrounding white space, while "4.2" throws.
          Int32 i = Int32.Parse(x.GetRawValue().ToString());
          // The parsed int is cached on the string side only after a successful parse.
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          throw new Exception("Error parsing '" + x.GetRawValue() + "' as integer: " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // x is the int and y the string: int 2 + "40" gives 42.
        return ((Int32)x.GetRawValue()) + ParseInteger(y);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Returns the Int32 difference that IntegerOperation.Compare unboxes.
        return ((Int32)x.GetRawValue()) - ParseInteger(y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // An int converted to string is returned unchanged.
        return x;
      }

      public static IntegerParsingOperation Default14 = new IntegerParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF INT-STRING
    /// </summary>
    private sealed class ReversedIntegerParsingOperation : IntegerParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the int; the operands are swapped back so the string is parsed as
        // the right-hand side.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // "5" minus int 8 is computed as -(8 - 5) = -3.
        return -(Int32)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to int parses it; text that does not parse throws.
        return new RankedValue((object)ParseInteger(x));
      }

      public static ReversedIntegerParsingOperation Default15 = new ReversedIntegerParsingOperation();
    }

    #endregion

    #region LONG OPERATIONS

    /// <summary>
    /// OP. LONG-LONG
    /// </summary>
    private class LongOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // Int64 addition; in an unchecked context it wraps past Int64.MaxValue.
        return (Int64)x.GetRawValue() + (Int64)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int64)x.GetRawValue() - (Int64)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int64 from Subtract, which the parsing subclasses also return.
        Int64 i = (Int64)Subtract(x, y);
        if (i != 0L)
        {
          if (i <= 0L)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static LongOperation Default = new LongOperation();
    }

    /// <summary>
    /// OP. LONG-SHORT
    /// </summary>
    private sealed class LongShortOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // long + short is computed as long.
        return (Int64)x.GetRawValue() + (Int16)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int64)x.GetRawValue() - (Int16)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int64 difference.
        Int64 i = (Int64)Subtract(x, y);
        if (i != 0L)
        {
          if (i <= 0L)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A long converted to short is returned unchanged.
        return x;
      }

      public static LongShortOperation Default = new LongShortOperation();
    }

    /// <summary>
    /// OP. LONG-INT
    /// </summary>
    private sealed class LongIntegerOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // long + int is computed as long.
        return (Int64)x.GetRawValue() + (Int32)y.GetRawValue();
      }

      public override object Subtract(IValue x, IValue y)
      {
        return (Int64)x.GetRawValue() - (Int32)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // Unboxes the Int64 difference.
        Int64 i = (Int64)Subtract(x, y);
        if (i != 0L)
        {
          if (i <= 0L)
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A long converted to int is not narrowed; x comes back unchanged.
        return x;
      }

      public static LongIntegerOperation Default = new LongIntegerOperation();
    }

    /// <summary>
    /// OP. LONG-FLOAT
    /// </summary>
    private sealed class LongFloatOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // long + float is computed as float.
        return ((Int64)x.GetRawValue()) + ((Single)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int64)x.GetRawValue()) - ((Single)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign, and NaN counts as -1.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converts the long to float, which keeps only about seven significant digits.
        return new RankedValue((object)(float)((Int64)x.GetRawValue()));
      }

      public static LongFloatOperation Default = new LongFloatOperation();
    }

    /// <summary>
    /// OP. LONG-DOUBLE
    /// </summary>
    private sealed class LongDoubleOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // long + double is computed as double.
        return ((Int64)x.GetRawValue()) + ((double)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Int64)x.GetRawValue()) - ((double)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converts the long to double; values beyond 2^53 are rounded.
        return new RankedValue((object)(double)((Int64)x.GetRawValue()));
      }

      public static LongDoubleOperation Default = new LongDoubleOperation();
    }

    /// <summary>
    /// OP. LONG-STRING
    /// </summary>
    private class LongParsingOperation : LongOperation
    {
      /// <summary>
      /// Converts a cell value into a long.
      /// </summary>
      protected Int64 ParseLong(IValue x)
      {
        try
        {
          // Int64.Parse with current-culture rules; the long is cached on the string side once
          // parsing succeeds.
          Int64 i = Int64.Parse(x.GetRawValue().ToString());
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          // The rethrown message quotes the raw value but drops the inner exception.
          throw new Exception("Error parsing '" + x.GetRawValue() + "' as long: " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // x is the long and y the string; the parsed value is added as a long.
        return ((Int64)x.GetRawValue()) + ParseLong(y);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Returns the Int64 difference that LongOperation.Compare unboxes.
        return ((Int64)x.GetRawValue()) - ParseLong(y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A long converted to string is returned unchanged.
        return x;
      }

      public static LongParsingOperation Default11 = new LongParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF LONG-STRING
    /// </summary>
    private sealed class ReversedLongParsingOperation : LongParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the long; the operands are swapped back for the long-first base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the Int64 difference to get string minus long.
        return -(Int64)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to long parses it.
        return new RankedValue((object)ParseLong(x));
      }

      public static ReversedLongParsingOperation Default18 = new ReversedLongParsingOperation();
    }

    #endregion

    #region FLOAT OPERATIONS

    /// <summary>
    /// OP. FLOAT-FLOAT
    /// </summary>
    private class FloatOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // Single addition; overflowing the range yields infinity rather than an exception.
        return ((Single)x.GetRawValue()) + ((Single)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Returns a float, which Compare unboxes.
        return (Single)x.GetRawValue() - (Single)y.GetRawValue();
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign; NaN fails the > 0 test and counts as -1.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static FloatOperation Default = new FloatOperation();
    }

    /// <summary>
    /// OP. FLOAT-SHORT
    /// </summary>
    private sealed class FloatShortOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // float + short is computed as float.
        return ((Single)x.GetRawValue()) + ((Int16)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Single)x.GetRawValue()) - ((Int16)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A float converted to short is returned unchanged, fraction included.
        return x;
      }

      public static FloatShortOperation Default = new FloatShortOperation();
    }

    /// <summary>
    /// OP. FLOAT-INT
    /// </summary>
    private sealed class FloatIntegerOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // float + int is computed as float.
        return ((Single)x.GetRawValue()) + ((Int32)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Single)x.GetRawValue()) - ((Int32)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A float converted to int is not truncated; x comes back unchanged.
        return x;
      }

      public static FloatIntegerOperation Default = new FloatIntegerOperation();
    }

    /// <summary>
    /// OP. FLOAT-LONG
    /// </summary>
    private sealed class FloatLongOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // float + long is computed as float.
        return ((Single)x.GetRawValue()) + ((Int64)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Single)x.GetRawValue()) - ((Int64)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The float difference is reduced to a sign.
        float i = (float)Subtract(x, y);
        if (i != 0f)
        {
          if (!(i > 0f))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A float converted to long is returned unchanged.
        return x;
      }

      public static FloatLongOperation Default = new FloatLongOperation();
    }

    /// <summary>
    /// OP. FLOAT-DOUBLE
    /// </summary>
    private sealed class FloatDoubleOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // float + double is computed as double.
        return ((Single)x.GetRawValue()) + ((double)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((Single)x.GetRawValue()) - ((double)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the float to a double with its binary value intact, so 0.1f becomes about
        // 0.10000000149.
        return new RankedValue((object)(double)((Single)x.GetRawValue()));
      }

      public static FloatDoubleOperation Default = new FloatDoubleOperation();
    }

    /// <summary>
    /// OP. FLOAT-STRING
    /// </summary>
    private class FloatParsingOperation : FloatOperation
    {
      /// <summary>
      /// Converts a cell value into a float.
      /// </summary>
      protected float ParseFloat(IValue x)
      {
        try
        {
          // Single.Parse with current-culture rules, so the accepted decimal separator depends on
          // the culture.
          float i = Single.Parse(x.GetRawValue().ToString());
          // The parsed float is cached on the string side only after success.
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          throw new Exception("Error parsing '" + x.GetRawValue() + "' as float: " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // x is the float and y the string; the parsed value is added as a float.
        return ((Single)x.GetRawValue()) + ParseFloat(y);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Returns the float difference that FloatOperation.Compare unboxes.
        return ((Single)x.GetRawValue()) - ParseFloat(y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A float converted to string is returned unchanged.
        return x;
      }

      public static FloatParsingOperation Default10 = new FloatParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF FLOAT-STRING
    /// </summary>
    private sealed class ReversedFloatParsingOperation : FloatParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the float; the operands are swapped back for the float-first base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the float difference to get string minus float.
        return -(Single)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to float parses it.
        return new RankedValue((object)ParseFloat(x));
      }

      public static ReversedFloatParsingOperation Default12 = new ReversedFloatParsingOperation();
    }

    #endregion

    #region DOUBLE OPERATIONS

    /// <summary>
    /// OP. DOUBLE-DOUBLE
    /// </summary>
    private class DoubleOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // Double addition; overflowing the range yields infinity, not an exception.
        return ((double)x.GetRawValue()) + ((double)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((double)x.GetRawValue()) - ((double)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign; NaN counts as -1.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static DoubleOperation Default = new DoubleOperation();
    }

    /// <summary>
    /// OP. DOUBLE-SHORT
    /// </summary>
    private sealed class DoubleShortOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // double + short is computed as double.
        return ((double)x.GetRawValue()) + ((Int16)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((double)x.GetRawValue()) - ((Int16)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A double converted to short is returned unchanged.
        return x;
      }

      public static DoubleShortOperation Default = new DoubleShortOperation();
    }

    /// <summary>
    /// OP. DOUBLE-INT
    /// </summary>
    private sealed class DoubleIntegerOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // double + int is computed as double.
        return ((double)x.GetRawValue()) + ((Int32)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((double)x.GetRawValue()) - ((Int32)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A double converted to int is returned unchanged.
        return x;
      }

      public static DoubleIntegerOperation Default = new DoubleIntegerOperation();
    }

    /// <summary>
    /// OP. DOUBLE-LONG
    /// </summary>
    private sealed class DoubleLongOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // double + long is computed as double, which rounds longs beyond 2^53.
        return ((double)x.GetRawValue()) + ((Int64)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((double)x.GetRawValue()) - ((Int64)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A double converted to long is returned unchanged.
        return x;
      }

      public static DoubleLongOperation Default = new DoubleLongOperation();
    }

    /// <summary>
    /// OP. DOUBLE-FLOAT
    /// </summary>
    private sealed class DoubleFloatOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // double + float is computed as double.
        return ((double)x.GetRawValue()) + ((Single)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((double)x.GetRawValue()) - ((Single)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // The double difference is reduced to a sign.
        double i = (double)Subtract(x, y);
        if (i != 0d)
        {
          if (!(i > 0d))
            return -1;
          return 1;
        }
        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A double converted to float is not narrowed; x comes back unchanged.
        return x;
      }

      public static DoubleFloatOperation Default = new DoubleFloatOperation();
    }

    /// <summary>
    /// OP. DOUBLE-STRING
    /// </summary>
    private class DoubleParsingOperation : DoubleOperation
    {
      /// <summary>
      /// Converts a cell value into a double.
      /// </summary>
      protected double ParseDouble(IValue x)
      {
        try
        {
          // Double.Parse with current-culture rules; the parsed value is cached on the string side
          // on success.
          double i = Double.Parse(x.GetRawValue().ToString());
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          // The rethrown message quotes the raw value but drops the inner exception.
          throw new Exception("Error parsing '" + x.GetRawValue() + "' as double: " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // x is the double and y the string; the parsed value is added as a double.
        return ((double)x.GetRawValue()) + ParseDouble(y);
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((double)x.GetRawValue()) - ParseDouble(y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A double converted to string is returned unchanged.
        return x;
      }

      public static DoubleParsingOperation Default13 = new DoubleParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DOUBLE-STRING
    /// </summary>
    private sealed class ReversedDoubleParsingOperation : DoubleParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the double; the operands are swapped back for the double-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the double difference to get string minus double.
        return -(double)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to double parses it.
        return new RankedValue((object)ParseDouble(x));
      }

      public static ReversedDoubleParsingOperation Default19 = new ReversedDoubleParsingOperation();
    }

    #endregion

    #region DECIMAL OPERATIONS

    /// <summary>
    /// OP. DECIMAL-DECIMAL
    /// </summary>
    private class DecimalOperation : TypeOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // Decimal arithmetic is always checked, so a sum beyond decimal's range throws
        // OverflowException even in an unchecked context.
        return ((decimal)x.GetRawValue()) + ((decimal)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - ((decimal)y.GetRawValue());
      }

      public override int Compare(IValue x, IValue y)
      {
        // Every decimal cell below inherits this Compare and reaches it through its own Subtract;
        // an overflow there surfaces as CompareValues' "Cannot compare" error.
        decimal i = (decimal)Subtract(x, y);
        if (i > decimal.Zero)
          return 1;
        if (i < decimal.Zero)
          return -1;

        return 0;
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Same kind, so there is no conversion to do.
        return x;
      }

      public static DecimalOperation Default = new DecimalOperation();
    }

    /// <summary>
    /// OP. DECIMAL-LONG
    /// </summary>
    private class DecimalLongOperation : DecimalOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // new decimal(Int64) is exact, so long 3 becomes 3m before adding.
        return ((decimal)x.GetRawValue()) + new decimal((Int64)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - new decimal((Int64)y.GetRawValue());
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to long is not narrowed; x comes back unchanged.
        return x;
      }

      public static DecimalLongOperation Default37 = new DecimalLongOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-LONG
    /// </summary>
    private sealed class ReversedDecimalLongOperation : DecimalLongOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the long and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // long 5 minus 2.5m is computed as -(2.5m - 5) = 2.5m.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // The conversion from long to decimal is exact, so 5L becomes 5m.
        return new RankedValue((object)new decimal((Int64)x.GetRawValue()));
      }

      public static ReversedDecimalLongOperation Default40 = new ReversedDecimalLongOperation();
    }

    /// <summary>
    /// OP. DECIMAL-SHORT
    /// </summary>
    private class DecimalShortOperation : DecimalOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The short goes through new decimal(int), exactly: short -7 becomes -7m.
        return ((decimal)x.GetRawValue()) + new decimal((int)((Int16)y.GetRawValue()));
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - new decimal((int)((Int16)y.GetRawValue()));
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to short is returned unchanged.
        return x;
      }

      public static DecimalShortOperation Default32 = new DecimalShortOperation();
    }

    /// <summary>
    /// OP. DECIMAL-INT
    /// </summary>
    private class DecimalIntegerOperation : DecimalOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // new decimal(Int32) is exact.
        return ((decimal)x.GetRawValue()) + new decimal((Int32)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - new decimal((Int32)y.GetRawValue());
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to int is returned unchanged.
        return x;
      }

      public static DecimalIntegerOperation Default42 = new DecimalIntegerOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-SHORT
    /// </summary>
    private sealed class ReversedDecimalShortOperation : DecimalShortOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the short and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the decimal difference to get short minus decimal.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the short to a decimal, exactly.
        return new RankedValue((object)new decimal((int)((Int16)x.GetRawValue())));
      }

      public static ReversedDecimalShortOperation Default33 = new ReversedDecimalShortOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-INT
    /// </summary>
    private sealed class ReversedDecimalIntegerOperation : DecimalIntegerOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the int and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the decimal difference to get int minus decimal.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the int to a decimal, exactly.
        return new RankedValue((object)new decimal((Int32)x.GetRawValue()));
      }

      public static ReversedDecimalIntegerOperation Default43 = new ReversedDecimalIntegerOperation();
    }

    /// <summary>
    /// OP. DECIMAL-FLOAT
    /// </summary>
    private class DecimalFloatOperation : DecimalOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // new decimal(float) rounds to about seven significant digits and throws OverflowException
        // for NaN, infinities or magnitudes beyond decimal's range.
        return ((decimal)x.GetRawValue()) + new decimal((float)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - new decimal((float)y.GetRawValue());
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to float is returned unchanged.
        return x;
      }

      public static DecimalFloatOperation Default30 = new DecimalFloatOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-FLOAT
    /// </summary>
    private sealed class ReversedDecimalFloatOperation : DecimalFloatOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the float and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the decimal difference to get float minus decimal.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converts the float to decimal, with the same rounding and overflow rules as the forward
        // cell.
        return new RankedValue((object)new decimal((float)x.GetRawValue()));
      }

      public static ReversedDecimalFloatOperation Default31 = new ReversedDecimalFloatOperation();
    }

    /// <summary>
    /// OP. DECIMAL-DOUBLE
    /// </summary>
    private class DecimalDoubleOperation : DecimalOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // new decimal(double) keeps at most 15 significant digits, and a value such as 1e30 throws
        // OverflowException, which CompareValues rewraps.
        return ((decimal)x.GetRawValue()) + new decimal((double)y.GetRawValue());
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - new decimal((double)y.GetRawValue());
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to double is returned unchanged.
        return x;
      }

      public static DecimalDoubleOperation Default38 = new DecimalDoubleOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-DOUBLE
    /// </summary>
    private sealed class ReversedDecimalDoubleOperation : DecimalDoubleOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the double and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the decimal difference to get double minus decimal.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converts the double to decimal, and throws for NaN, infinities or values out of range.
        return new RankedValue((object)new decimal((double)x.GetRawValue()));
      }

      public static ReversedDecimalDoubleOperation Default39 = new ReversedDecimalDoubleOperation();
    }

    /// <summary>
    /// OP. DECIMAL-STRING
    /// </summary>
    private class DecimalParsingOperation : DecimalOperation
    {
      /// <summary>
      /// Converts a cell value into a decimal.
      /// </summary>
      protected decimal ParseDecimal(IValue x)
      {
        try
        {
          // Decimal.Parse with current-culture rules, so whether "1,5" or "1.5" parses as one and
          // a half depends on the culture's separators.
          decimal i = Decimal.Parse(x.GetRawValue().ToString());
          x.CacheConverted(i);
          return i;
        }
        catch (Exception e)
        {
          // Only the inner message survives the rethrow, without the raw text.
          throw new Exception("Parsing error " + e.Message);
        }
      }

      public override object Add(IValue x, IValue y)
      {
        // x is the decimal and y the string; the parsed value is added as a decimal.
        return ((decimal)x.GetRawValue()) + ParseDecimal(y);
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - ParseDecimal(y);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to string is returned unchanged.
        return x;
      }

      public static DecimalParsingOperation Default34 = new DecimalParsingOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-STRING
    /// </summary>
    private sealed class ReversedDecimalParsingOperation : DecimalParsingOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the string and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the decimal difference to get string minus decimal.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Converting a string to decimal parses it.
        return new RankedValue((object)ParseDecimal(x));
      }

      public static ReversedDecimalParsingOperation Default35 = new ReversedDecimalParsingOperation();
    }

    /// <summary>
    /// OP. DECIMAL-BYTE
    /// </summary>
    private class DecimalByteOperation : DecimalOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // The byte goes through new decimal(int), exactly.
        return ((decimal)x.GetRawValue()) + new decimal((int)((Byte)y.GetRawValue()));
      }

      public override object Subtract(IValue x, IValue y)
      {
        return ((decimal)x.GetRawValue()) - new decimal((int)((Byte)y.GetRawValue()));
      }

      public override IValue Convert(IValue x, int scale)
      {
        // A decimal converted to byte is returned unchanged.
        return x;
      }

      public static DecimalByteOperation Default3 = new DecimalByteOperation();
    }

    /// <summary>
    /// OP. INVERSE OF DECIMAL-BYTE
    /// </summary>
    private sealed class ReversedDecimalByteOperation : DecimalByteOperation
    {
      public override object Add(IValue x, IValue y)
      {
        // x is the byte and y the decimal; the operands are swapped back for the decimal-first
        // base.
        return base.Add(y, x);
      }

      public override object Subtract(IValue x, IValue y)
      {
        // Negates the decimal difference, so byte 3 minus 1.5m gives -(1.5m - 3) = 1.5m.
        return -(decimal)base.Subtract(y, x);
      }

      public override IValue Convert(IValue x, int scale)
      {
        // Widens the byte to a decimal, exactly.
        return new RankedValue((object)new decimal((int)((Byte)x.GetRawValue())));
      }

      public static ReversedDecimalByteOperation Default4 = new ReversedDecimalByteOperation();
    }

    #endregion

    /// <summary>
    /// DataType class.
    /// </summary>
    public sealed class DataType2 : IComparable<DataType2>
    {
      /// <summary>
      /// Each ordinal is taken from the shared counter mi at construction. The static fields below
      /// are initialised in declaration order, giving ByteKind 0 through NullKind 10. These
      /// ordinals index m_Operations and are matched in GetDataType, so inserting or reordering a
      /// kind misaligns every row and column.
      /// </summary>
      int m_index;

      /// <summary>
      /// The constructor is private, so the eleven kinds below are the only instances.
      /// </summary>
      private DataType2()
      {
        m_index = mi++;
      }

      public int GetOrdinal()
      {
        return m_index;
      }

      public int CompareTo(DataType2 other)
      {
        // Subtracting ordinals in the range 0 to 10 cannot overflow, and the result orders the
        // kinds by declaration.
        return m_index - other.m_index;
      }

      /// <summary>
      /// Declared before the kinds, so it is 0 when ByteKind is constructed; each constructor call
      /// takes the current value and advances it.
      /// </summary>
      static int mi = 0;
      public static DataType2 ByteKind = new DataType2();
      public static DataType2 ShortKind = new DataType2();
      public static DataType2 IntegerKind = new DataType2();
      public static DataType2 LongKind = new DataType2();
      public static DataType2 FloatKind = new DataType2();
      public static DataType2 DoubleKind = new DataType2();
      public static DataType2 StringKind = new DataType2();
      public static DataType2 BooleanKind = new DataType2();
      public static DataType2 DateKind = new DataType2();
      public static DataType2 DecimalKind = new DataType2();
      public static DataType2 NullKind = new DataType2();
    }

    #endregion

    #region CONSTS

    /// <summary>
    /// Some constant values for general props.
    /// </summary>
    private sealed class Constants
    {
      /// <summary>
      /// Each field is created once, when Constants is first used, and GetConstantForCode hands the
      /// same object to every caller.
      /// </summary>
      public static IValue ZeroByte = new RankedValue((object)(byte)0);
      public static IValue ZeroShort = new RankedValue((object)(Int16)0);
      /// <summary>
      /// (object)0 boxes an Int32, which classifies as IntegerKind.
      /// </summary>
      public static IValue ZeroInteger = new RankedValue((object)0);
      public static IValue ZeroLong = new RankedValue((object)0L);
      public static IValue ZeroFloat = new RankedValue((object)0f);
      public static IValue ZeroDouble = new RankedValue((object)0d);
      public static IValue EmptyString = new RankedValue((object)String.Empty);
      public static IValue TrueValue = new RankedValue((object)true);
      /// <summary>
      /// DateTime.Now is read only once, at initialisation, so this date is the moment Constants
      /// was first used, not the time of each call.
      /// </summary>
      public static IValue CurrentDate = new RankedValue((object)DateTime.Now);
      public static IValue ZeroDecimal = new RankedValue((object)Decimal.Zero);
      /// <summary>
      /// Built the same way as the NULL results of Add and Subtract.
      /// </summary>
      public static IValue NullValue = new RankedValue((object)null);
    }

    #endregion
  }
}
