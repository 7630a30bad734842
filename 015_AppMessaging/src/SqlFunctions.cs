/*
 * Scalar functions for a SQL-style expression evaluator, with one SqlFunctionBase subclass per
 * function name, covering JSON array aggregates, relative dates, and string, math and formatting
 * functions. Each constructor passes a function name and three numbers to the base class, and each
 * Evaluate calls CheckArgumentCount before reading args. Arguments are read through the shared
 * SqlFunctionBase.Converter, and many functions return null as soon as IsNullValue reports a null
 * argument. JSON_MIN and JSON_SUM both take their inputs from SumFunction2.ReadJsonValues, while
 * SOUNDEX and SYSDATETIME pass their work to SoundexFunction2 and CurrentTimestampFunction. LOCATE
 * keeps one static StringSearcher that every instance and call shares.
 */
namespace App.Messaging
{
  using System;
  internal class MinFunction2 : SqlFunctionBase
  {
    public MinFunction2() : base("JSON_MIN", 8, 1, 2)
  {
  }
    /// <summary>
    /// Smallest number selected by JSON_MIN(json [, path]). Entries that StringUtil.IsNullOrEmpty rejects are
    /// skipped, and null is returned when nothing is left to compare.
    /// </summary>
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // Both arguments are turned into text because ReadJsonValues takes a string array: the JSON
      // document, then the optional path.
      string[] texts = new string[args.Length];
      for(int i = 0; i < args.Length; i++)
      {
        object v = args[i];
        texts[i] = SqlFunctionBase.Converter.ToStringValue(v, null);
      }
      ObjectList3 values = SumFunction2.ReadJsonValues(texts);
      // Kept as a boxed object so that null can mean no number has been seen yet. The first value
      // is stored as it is, and later values replace it only when they are smaller.
      object min = null;
      foreach(string val in values)
      {
        if(!StringUtil.IsNullOrEmpty(val))
        {
          try
          {
            // Any exception from the conversion is replaced by a "not a numeric" error that names
            // the value, so one bad array element fails the whole call.
            double d = SqlFunctionBase.Converter.ToDouble(val, 0);
            if(min == null)
            {
              min = d;
            }
            else if(d < (double)min)
            {
              min = d;
            }
          }
          catch(System.Exception)
          {
            // Entries that are null because ReadJsonValues found no node at the element path are
            // skipped by the IsNullOrEmpty check above, not reported here.
            throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The value {0} is not a numeric.", new object[]{val}));
          }
        }
      }
      return min;
    }
  }
  internal class SumFunction2 : SqlFunctionBase
  {
    public SumFunction2() : base("JSON_SUM", 8, 1, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      // JSON_SUM(json [, path]) adds up the array elements that ReadJsonValues selects.
      CheckArgumentCount(args);
      string[] texts = new string[args.Length];
      for(int i = 0; i < args.Length; i++)
      {
        object v = args[i];
        texts[i] = SqlFunctionBase.Converter.ToStringValue(v, null);
      }
      ObjectList3 values = ReadJsonValues(texts);
      // sum stays null until a non-null entry is added, so an empty document or a selection where
      // every node is missing gives null rather than 0.
      object sum = null;
      double s = 0;
      foreach(object val in values)
      {
        if(val != null)
        {
          // ReadJsonValues adds only strings or null, so this cast holds for every entry that
          // reaches it.
          string tempVal = (string)(val);
          try
          {
            // Parsing uses StringUtil.ParseDouble, not the Converter that JSON_MIN uses. Any
            // failure becomes a "not a numeric" error that names the text.
            s += StringUtil.ParseDouble(tempVal, 0);
          }
          catch(System.Exception)
          {
            throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The value {0} is not a numeric.", new object[]{tempVal}));
          }
          sum = s;
        }
      }
      return sum;
    }
    /// <summary>
    /// Returns the text of the selected children of one JSON node, in child order. The node is
    /// picked by the path before a bracket pair, the brackets choose which children are selected,
    /// and the text after them picks a node inside each child. A selected child whose node is
    /// missing adds null, so the list keeps one entry per selected index. Empty JSON text gives an
    /// empty list.
    /// </summary>
    public static ObjectList3 ReadJsonValues(string[] args)
    {
      try
      {
        string jsonText = args[0];
        if(StringUtil.IsNullOrEmpty(jsonText))
        {
          return new ObjectList3();
        }
        // With no second argument the path is empty. It then has no bracket pair, so every child
        // of the "/json/" root is selected.
        string jsonPath = "";
        if(args.Length >= 2)
        {
          jsonPath = args[1];
        }
        // Paths that do not start with "/" (including "$." paths) count children from 0, and paths
        // that start with "/" count from 1. This flag sets both the reader's mode and the index
        // arithmetic further down.
        bool relativePath = false;
        if(!jsonPath.StartsWith("/"))
        {
          relativePath = true;
        }
        if(jsonPath.StartsWith("$"))
        {
          jsonPath = StringHelper.Substring(jsonPath, 1);
        }
        TextBuilder JPath = new TextBuilder();
        TextBuilder JArrayPath = new TextBuilder();
        string expr = "";
        // Worked case: "$.items[1..3].price" loses the "$", the prefix ".items" becomes "items",
        // JPath becomes "/json/items/", JArrayPath becomes "/price", and expr becomes "1..3".
        JPath.Append("/json/");
        int ileft = jsonPath.IndexOf("[");
        int iright = jsonPath.IndexOf("]");
        // Only the first "[" and first "]" are used. Without both, the path text is not appended
        // at all, and expr stays empty.
        if(ileft != -1 && iright != -1)
        {
          // Dots become slashes and leading slashes are dropped, so ".a.b" becomes "a/b". The
          // appended "/" then separates it from the "[index]" added during lookup.
          string jpath = StringHelper.Substring(jsonPath, 0, ileft).Replace('.', '/').TrimStart('/');
          JPath.Append(jpath);
          if(!jpath.EndsWith("/") && jpath.Length > 0)
          {
            JPath.Append("/");
          }
          // The text after "]" gets the same dot-to-slash conversion, and a leading "/" is added
          // when missing, so "[0]name" and "[0].name" both look up "/name" in each element.
          string jApath = StringHelper.Substring(jsonPath, iright + 1).Replace('.', '/');
          if(!jApath.StartsWith("/") && jApath.Length > 0)
          {
            JArrayPath.Append("/");
          }
          JArrayPath.Append(jApath);
          expr = StringHelper.Substring(jsonPath, ileft + 1, iright);
        }
        // The selection is one of three modes: a range "a..b", all children ("x" in any case, or
        // an empty expression), or one index.
        bool allSelected = false;
        bool selectedRange = false;
        int start = -1;
        int end = -1;
        try
        {
          if(expr.Length > 0)
          {
            int i = expr.IndexOf("..");
            if(i > -1)
            {
              selectedRange = true;
              start = StringUtil.ParseInt(StringHelper.Substring(expr, 0, i), -1);
              // An end of -1 is treated as open-ended by the selection test below, so every index
              // from start upward is taken.
              end = StringUtil.ParseInt(StringHelper.Substring(expr, i + 2), -1);
            }
            else if(StringHelper.EqualsIgnoreCase(expr, "x"))
            {
              allSelected = true;
            }
            else
            {
              // A lone index that parses to -1 can never equal a child index, which starts at 0,
              // so nothing is selected.
              start = StringUtil.ParseInt(expr, -1);
            }
          }
          else
          {
            allSelected = true;
          }
        }
        catch(MirorelException ex)
        {
          // Parse failures are reported with the path text. The outer catch then wraps this
          // exception once more with its message.
          throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid path :{0}, {1}.", new object[]{jsonPath, MailException.GetMessage(ex)}));
        }
        JsonReader m = new JsonReader(null, new object());
        m.SetDecodeStrings(true);
        m.ParseTree(jsonText);
        // Set after ParseTree and before any FindNode call. The zero-based or one-based numbering
        // must agree with the index computed for each child below, or lookups would be off by one.
        m.SetZeroBasedPaths(relativePath);
        ObjectList3 values = new ObjectList3();
        JsonNode iter = m.FindNode(JPath.ToString());
        if(iter != null)
        {
          int size = iter.GetChildCount();
          for(int i = 0; i < size; i++)
          {
            // Example: with three children and a one-based "/" path, the indices tried are 1, 2
            // and 3. With a relative path they are 0, 1 and 2.
            int index = (relativePath)?(i + 0):(i + 1);
            bool addValue = false;
            if(selectedRange)
            {
              if(index >= start && (index <= end || end == -1))
              {
                addValue = true;
              }
            }
            else if(allSelected)
            {
              addValue = true;
            }
            else if(index == start)
            {
              addValue = true;
            }
            if(addValue)
            {
              string strValue = null;
              // The element path is JPath + "[index]" + JArrayPath, for example
              // "/json/items/[1]/price" in the worked case above.
              JsonNode value = m.FindNode(JPath.ToString() + "[" + index + "]" + JArrayPath.ToString());
              if(value != null)
              {
                strValue = value.GetJsonValue();
              }
              values.Add(strValue);
            }
          }
        }
        return values;
      }
      catch(System.Exception e)
      {
        // Every failure, including ones already wrapped above, comes out as a "Function" exception
        // that carries only the message text.
        throw ErrorMessages.CreateException("Function", MailException.GetMessage(e));
      }
    }
  }
  internal class LastMonthFunction : SqlFunctionBase
  {
    public LastMonthFunction() : base("LAST_MONTH", 6, 0, 0)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // The time of day is dropped by building a date from year, month and day only. The date is
      // then shifted in place, since the return value of AddMonths is not used.
      DateValue now = DateValue.Now();
      DateValue today = new DateValue(now.GetYear(), now.GetMonth(), now.GetDay());
      today.AddMonths(-1);
      return today;
    }
  }
  internal class LastWeekFunction : SqlFunctionBase
  {
    public LastWeekFunction() : base("LAST_WEEK", 6, 0, 0)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // Gives today at the start of the day, moved back 7 days.
      DateValue now = DateValue.Now();
      DateValue lastWeek = new DateValue(now.GetYear(), now.GetMonth(), now.GetDay());
      lastWeek.AddDays(- 7);
      return lastWeek;
    }
  }
  internal class LastYearFunction : SqlFunctionBase
  {
    public LastYearFunction() : base("LAST_YEAR", 6, 0, 0)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // Gives today at the start of the day, moved back one year.
      DateValue now = DateValue.Now();
      DateValue lastYear = new DateValue(now.GetYear(), now.GetMonth(), now.GetDay());
      lastYear.AddYears(- 1);
      return lastYear;
    }
  }
  internal class AddMonthsFunction : SqlFunctionBase
  {
    /// <summary>
    /// LDMONTH(date [, months]): the last day of the month that date falls in after the optional
    /// month shift. If the date does not convert, the current moment is used.
    /// </summary>
    public AddMonthsFunction() : base("LDMONTH", 6, 1, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      DateValue date = SqlFunctionBase.Converter.ToDateValue(args[0], DateValue.Now());
      if(args.Length >= 2)
      {
        int i = SqlFunctionBase.Converter.ToInt32(args[1], 0);
        date.AddMonths(i);
      }
      // The day is replaced by GetDaysInMonth, and the time of day is dropped. For example, a date
      // in month 5 shifted by 1 gives day 30 of month 6.
      return new DateValue(date.GetYear(), date.GetMonth(), date.GetDaysInMonth());
    }
  }
  internal class AddQuartersFunction : SqlFunctionBase
  {
    /// <summary>
    /// LDQUARTER(date [, quarters]): the last day of the calendar quarter, after an optional shift
    /// of whole quarters.
    /// </summary>
    public AddQuartersFunction() : base("LDQUARTER", 6, 1, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      DateValue date = SqlFunctionBase.Converter.ToDateValue(args[0], DateValue.Now());
      if(args.Length >= 2)
      {
        int i = SqlFunctionBase.Converter.ToInt32(args[1], 0);
        date.AddMonths(i * 3);
      }
      // Moves to the third month of the same quarter: month 4 gives (3 % 3) = 0, so it moves +2 to
      // month 6; month 5 moves +1; month 6 moves +0.
      date.AddMonths(2 - (date.GetMonth() - 1) % 3);
      return new DateValue(date.GetYear(), date.GetMonth(), date.GetDaysInMonth());
    }
  }
  internal class WeekStartFunction : SqlFunctionBase
  {
    /// <summary>
    /// LDWEEK(date [, weeks]): the day whose GetDayOfWeek is 6 in the same week, then the optional
    /// shift of whole weeks.
    /// </summary>
    public WeekStartFunction() : base("LDWEEK", 6, 1, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      DateValue date = SqlFunctionBase.Converter.ToDateValue(args[0], DateValue.Now());
      // Moves forward by 6 minus GetDayOfWeek days. A date with day of week 2 moves 4 days, and
      // one already at 6 does not move.
      date.AddDays(7 - (date.GetDayOfWeek() + 1));
      if(args.Length >= 2)
      {
        date.AddDays(7 * SqlFunctionBase.Converter.ToInt32(args[1], 0));
      }
      // Rebuilding from year, month and day drops the time of day.
      return new DateValue(date.GetYear(), date.GetMonth(), date.GetDay());
    }
  }
  internal class LeftFunction : SqlFunctionBase
  {
    public LeftFunction() : base("LEFT", 16, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // A null text gives null before the count is read. A count of 0 gives an empty string.
      if(IsNullValue(args[0]))
      {
        return null;
      }
      string v = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      int i = - 1;
      i = SqlFunctionBase.Converter.ToInt32(args[1], 0);
      if(i < 0)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The count value requires a positive number."));
      }
      // The count is clamped to the text length, so LEFT("abc", 10) returns "abc".
      // StringHelper.Substring is called here with start and end positions.
      return StringHelper.Substring(v, 0, System.Math.Min(v.Length, i));
    }
  }
  internal class LengthFunction : SqlFunctionBase
  {
    public LengthFunction() : base("LEN", 11, 1, 1)
  {
  }
    /// <summary>
    /// Text that StringUtil.IsNullOrEmpty rejects counts as 0 rather than null.
    /// </summary>
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      string v = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      if(StringUtil.IsNullOrEmpty(v))
      {
        return 0;
      }
      // The result is the number of UTF-16 code units in the string, not bytes or grapheme
      // clusters.
      return v.Length;
    }
  }
  internal class LocateFunction : SqlFunctionBase
  {
    public LocateFunction() : base("LOCATE", 11, 2, 3)
  {
  }
    /// <summary>
    /// Static, so one instance serves every LocateFunction and every call.
    /// </summary>
    private static StringSearcher searcher = new StringSearcher();
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]) || IsNullValue(args[1]))
      {
        return null;
      }
      string value = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      string text = SqlFunctionBase.Converter.ToStringValue(args[1], null);
      string output;
      if(args.Length == 2)
      {
        // The second argument is passed first, with the first argument inside the array.
        output = searcher.el(text, new string[]{value});
      }
      else
      {
        // The one-based SQL start position becomes zero-based and is passed as text.
        int start = SqlFunctionBase.Converter.ToInt32(args[2], 0) - 1;
        output = searcher.el(text, new string[]{value, "" + start});
      }
      // The zero-based output is turned back into a one-based position. Output that converts to
      // -1, or fails to convert, gives 0.
      return SqlFunctionBase.Converter.ToInt32(output, - 1) + 1;
    }
  }
  internal class LogFunction : SqlFunctionBase
  {
    public LogFunction() : base("LOG", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      double num = SqlFunctionBase.Converter.ToDouble(args[0], 1);
      double eNumber = 2.7182818284590451;
      // Dividing by Log(e) leaves the natural logarithm, up to floating-point rounding. Zero gives
      // negative infinity and negative numbers give NaN, as Math.Log does.
      return System.Math.Log(num) / System.Math.Log(eNumber);
    }
  }
  internal class Log10Function : SqlFunctionBase
  {
    public Log10Function() : base("LOG10", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      return System.Math.Log10(SqlFunctionBase.Converter.ToDouble(args[0], 1));
    }
  }
  internal class LowerFunction : SqlFunctionBase
  {
    public LowerFunction() : base("LOWER", 16, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // string.ToLower() follows the current culture's casing rules.
      return SqlFunctionBase.Converter.ToStringValue(args[0], "").ToLower();
    }
  }
  internal class TrimLeftFunction : SqlFunctionBase
  {
    public TrimLeftFunction() : base("LTRIM", 16, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // Unlike most functions here, there is no IsNullValue check, so a null argument goes
      // straight to the Converter and StringUtil.TrimStart.
      return StringUtil.TrimStart(SqlFunctionBase.Converter.ToStringValue(args[0], null));
    }
  }
  internal class MinuteFunction : SqlFunctionBase
  {
    public MinuteFunction() : base("MINUTE", 11, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // If the argument does not convert, a default DateValue is used, so the minute comes from
      // that default.
      return SqlFunctionBase.Converter.ToDateValue(args[0], new DateValue()).GetMinute();
    }
  }
  internal class ModFunction : SqlFunctionBase
  {
    public ModFunction() : base("MOD", 11, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]) || IsNullValue(args[1]))
      {
        return null;
      }
      // Only a boxed double picks floating-point modulo. Float, decimal and other types go through
      // the integer branch. Example: MOD(7.5, 2) gives 1.5.
      if(args[0] is double || args[1] is double)
      {
        double lval = SqlFunctionBase.Converter.ToDouble(args[0], 0);
        double rval = SqlFunctionBase.Converter.ToDouble(args[1], 0);
        return lval % rval;
      }
      else
      {
        int lval = SqlFunctionBase.Converter.ToInt32(args[0], 0);
        int rval = SqlFunctionBase.Converter.ToInt32(args[1], 0);
        // C# integer remainder takes the sign of the dividend, so MOD(-7, 3) gives -1. A zero
        // divisor throws DivideByZeroException here, while the double branch gives NaN.
        return lval % rval;
      }
    }
  }
  internal class MonthFunction : SqlFunctionBase
  {
    public MonthFunction() : base("MONTH", 11, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      return SqlFunctionBase.Converter.ToDateValue(args[0], new DateValue()).GetMonth();
    }
  }
  internal class CharFromCodeFunction : SqlFunctionBase
  {
    public CharFromCodeFunction() : base("NCHAR", 16, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        // A null argument gives a one-character string holding U+0000, not null.
        return "\0";
      }
      int v = SqlFunctionBase.Converter.ToInt32(args[0], - 1);
      // Values outside the UTF-16 code unit range 0 to 65535, including the -1 default for a
      // failed conversion, give null.
      if(v < 0 || v > 65535)
      {
        return null;
      }
      return "" + (char)v;
    }
  }
  internal class NegateFunction : SqlFunctionBase
  {
    public NegateFunction() : base("NEGATE", - 99, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // Each supported numeric type is tested in turn. Types not listed, such as byte or string,
      // fall through to the error at the end.
      if(args[0] is short)
      {
        short s = (short)args[0];
        // C# promotes short arithmetic to int, so negating a short returns a boxed int.
        return 0 - s;
      }
      else if(args[0] is int)
      {
        int v = (int)args[0];
        return 0 - v;
      }
      else if(args[0] is long)
      {
        long v = (long)args[0];
        return 0 - v;
      }
      else if(args[0] is double)
      {
        double v = (double)args[0];
        return 0 - v;
      }
      else if(args[0] is float)
      {
        float v = (float)args[0];
        return 0 - v;
      }
      else if(args[0] is decimal)
      {
        decimal v = (decimal)args[0];
        return 0 - v;
      }
      else
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Invalid dataTypes for Function NEGATE."));
      }
    }
  }
  internal class ByteLengthFunction : SqlFunctionBase
  {
    public ByteLengthFunction() : base("OCTET_LENGTH", 11, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      string str = SqlFunctionBase.Converter.ToStringValue(args[0], "");
      try
      {
        // Counts the bytes in UTF-8: "abc" gives 3 and "é" gives 2.
        return System.Text.Encoding.UTF8.GetByteCount(str);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("It doesn't support to convert the '{0}' to '{1}'.", new object[]{args[0].GetType().ToString(), "BINARY"}));
      }
    }
  }
  internal class PatternIndexFunction : SqlFunctionBase
  {
    public PatternIndexFunction() : base("PATINDEX", 11, 1, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // A null or empty pattern gives null. The pattern text is then converted a second time
      // below.
      if(IsNullValue(args[0]) || SqlFunctionBase.Converter.ToStringValue(args[0], null).Length <= 0)
      {
        return null;
      }
      string expr = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      bool beginWith = false;
      bool endWith = false;
      // Only a '%' at the very start or end is a wildcard. A pattern with neither returns 0
      // without searching, and a '%' in the middle is matched literally.
      if(expr.StartsWith("%"))
      {
        beginWith = true;
      }
      if(expr.EndsWith("%"))
      {
        endWith = true;
      }
      if(beginWith & endWith)
      {
        // The text between the wildcards is regex-escaped. A leading '%' alone anchors the match
        // to the end with "$", and a trailing '%' alone anchors it to the start with "^".
        expr = System.Text.RegularExpressions.Regex.Escape(StringHelper.Substring(expr, 1, expr.Length - 1));
      }
      else if(beginWith && !endWith)
      {
        expr = System.Text.RegularExpressions.Regex.Escape(StringHelper.Substring(expr, 1)) + "$";
      }
      else if(!beginWith & endWith)
      {
        expr = "^" + System.Text.RegularExpressions.Regex.Escape(StringHelper.Substring(expr, 0, expr.Length - 1));
      }
      else
      {
        return 0;
      }
      TextBuilder convertExpr = new TextBuilder();
      // "_" becomes ".", matching exactly one character. All other characters are matched literally.
      for(int i = 0; i < expr.Length; i++)
      {
        char c = expr[i];
        if(c == '_')
        {
          convertExpr.Append(".");
        }
        else
        {
          convertExpr.Append(c);
        }
      }
      expr = convertExpr.ToString();
      // Singleline lets '.' from '_' match a newline as well. Example: PATINDEX("%b_d%", "abcd")
      // escapes "b_d", turns it into "b.d", matches at index 1 and returns 2.
      System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(expr, System.Text.RegularExpressions.RegexOptions.Singleline);
      System.Text.RegularExpressions.Match m = pattern.Match(SqlFunctionBase.Converter.ToStringValue(args[1], null));
      if(m.Success)
      {
        // Regex indexes are zero-based, so 1 is added for a one-based SQL position. No match gives
        // 0.
        return m.Index + 1;
      }
      return 0;
    }
  }
  internal class PiFunction : SqlFunctionBase
  {
    public PiFunction() : base("PI", 8, 0, 0)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // The literal has the same double value as System.Math.PI.
      return 3.1415926535897931;
    }
  }
  internal class PowerFunction : SqlFunctionBase
  {
    public PowerFunction() : base("POWER", 8, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]) || IsNullValue(args[1]))
      {
        return null;
      }
      double b1 = SqlFunctionBase.Converter.ToDouble(args[0], 0);
      double b2 = SqlFunctionBase.Converter.ToDouble(args[1], 0);
      // Both values are converted to double, so POWER(2, 3) returns 8.0 as a double.
      return System.Math.Pow(b1, b2);
    }
  }
  internal class QuarterFunction : SqlFunctionBase
  {
    public QuarterFunction() : base("QUARTER", 11, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      int m = SqlFunctionBase.Converter.ToDateValue(args[0], new DateValue()).GetMonth();
      // Months 1 to 3 give 1, 4 to 6 give 2, 7 to 9 give 3 and 10 to 12 give 4. Any other month
      // value throws.
      if(m > 0)
      {
        if(m <= 3)
        {
          return 1;
        }
        else if(m <= 6)
        {
          return 2;
        }
        else if(m <= 9)
        {
          return 3;
        }
        else if(m <= 12)
        {
          return 4;
        }
        else
        {
          throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Month is not a valid value."));
        }
      }
      else
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Month is not a valid value."));
      }
    }
  }
  internal class QuoteNameFunction : SqlFunctionBase
  {
    public QuoteNameFunction() : base("QUOTENAME", 16, 1, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // Names that are null, empty or longer than 128 characters give null.
      if(IsNullValue(args[0]) || SqlFunctionBase.Converter.ToStringValue(args[0], null).Length <= 0 || SqlFunctionBase.Converter.ToStringValue(args[0], null).Length > 128)
      {
        return null;
      }
      string str = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      char delimiter;
      // With no second argument, or an empty one, ']' is used. Only the first character of a
      // longer delimiter argument counts.
      if(args.Length <= 1 || IsNullValue(args[1]) || SqlFunctionBase.Converter.ToStringValue(args[1], null).Length <= 0)
      {
        delimiter = ']';
      }
      else
      {
        delimiter = SqlFunctionBase.Converter.ToStringValue(args[1], null)[0];
      }
      // '[' and ']' both produce square brackets. Any other character is placed on both sides, so
      // '(' gives "(name(".
      if(delimiter == '[')
      {
        delimiter = ']';
      }
      TextBuilder c = new TextBuilder();
      if(delimiter == ']')
      {
        c.Append('[');
      }
      else
      {
        c.Append(delimiter);
      }
      for(int i = 0; i < str.Length; i++)
      {
        char _c = str[i];
        // Only the closing delimiter is doubled inside the name: "a]b" gives "[a]]b]", and "it's"
        // with "'" gives "'it''s'".
        if(_c == delimiter)
        {
          c.Append(_c).Append(_c);
        }
        else
        {
          c.Append(_c);
        }
      }
      c.Append(delimiter);
      return c.ToString();
    }
  }
  internal class RadiansFunction : SqlFunctionBase
  {
    public RadiansFunction() : base("RADIANS", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // Degrees times π/180, so 180 gives π.
      return SqlFunctionBase.Converter.ToDouble(args[0], 0) * (System.Math.PI / 180);
    }
  }
  internal class RandomFunction : SqlFunctionBase
  {
    public RandomFunction() : base("RAND", 8, 0, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // RAND() seeds from the clock, and RAND(seed) seeds from the argument. A new System.Random
      // is created each call, so the same seed always returns the same value.
      if(args.Length == 0)
      {
        return NextRandom();
      }
      int seed = SqlFunctionBase.Converter.ToInt32(args[0], 0);
      return RandomFromSeed(seed);
    }
    private double NextRandom()
    {
      // The millisecond clock is cast to int in RandomFromSeed, so calls in the same millisecond
      // get the same seed and the same result.
      return RandomFromSeed(Clock.CurrentTimeMillis());
    }
    private double RandomFromSeed(long sd)
    {
      System.Random rnd = new System.Random((int)sd);
      return rnd.NextDouble();
    }
  }
  internal class ReplaceFunction : SqlFunctionBase
  {
    public ReplaceFunction() : base("REPLACE", 16, 3, 3)
  {
  }
    /// <summary>
    /// REPLACE(text, search, replacement): any null argument, or text that StringUtil.IsNullOrEmpty rejects,
    /// gives null. An empty search string returns the replacement itself.
    /// </summary>
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]) || IsNullValue(args[1]) || IsNullValue(args[2]))
      {
        return null;
      }
      string str = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      if(StringUtil.IsNullOrEmpty(str))
      {
        return null;
      }
      string replace = SqlFunctionBase.Converter.ToStringValue(args[1], null);
      // An empty search string skips the replace step and returns the replacement text.
      if(replace == "")
      {
        return SqlFunctionBase.Converter.ToStringValue(args[2], null);
      }
      str = StringUtil.Replace(str, replace, SqlFunctionBase.Converter.ToStringValue(args[2], null));
      return str;
    }
  }
  internal class RepeatFunction : SqlFunctionBase
  {
    public RepeatFunction() : base("REPLICATE", 16, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // A null text gives an empty string, but a count below 1 gives null.
      if(IsNullValue(args[0]))
      {
        return "";
      }
      int count = 0;
      count = SqlFunctionBase.Converter.ToInt32(args[1], 0);
      if(count < 1)
      {
        return null;
      }
      TextBuilder c = new TextBuilder();
      string str = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      // Appends the text count times: REPLICATE("ab", 3) gives "ababab".
      for(; count > 0; count--)
      {
        c.Append(str);
      }
      return c.ToString();
    }
  }
  internal class ReverseFunction : SqlFunctionBase
  {
    public ReverseFunction() : base("REVERSE", 16, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      TextBuilder str = new TextBuilder(SqlFunctionBase.Converter.ToStringValue(args[0], null));
      return str.Reverse().ToString();
    }
  }
  internal class RightFunction : SqlFunctionBase
  {
    public RightFunction() : base("RIGHT", 16, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      string v = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      int i = - 1;
      i = SqlFunctionBase.Converter.ToInt32(args[1], 0);
      // A negative count throws, while 0 gives an empty string.
      if(i < 0)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must provide a positive number for the characters to count."));
      }
      // Takes from length minus count up to the end, clamped at 0: RIGHT("hello", 3) takes
      // positions 2 to 5, giving "llo", and a count above the length gives the whole text.
      return StringHelper.Substring(v, System.Math.Max(0, v.Length - i), v.Length);
    }
  }
  internal class RoundFunction : SqlFunctionBase
  {
    public RoundFunction() : base("ROUND", 8, 1, 3)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // The number of digits after '.' in the argument's text form is counted first, for example 3
      // for "2.675".
      string text = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      int positionOfPoint = text.IndexOf('.');
      int decimals = 0;
      if(positionOfPoint > - 1)
      {
        decimals = StringHelper.Substring(text, positionOfPoint + 1).Length;
      }
      // Two steps follow. The number is first rounded to its own decimal count, then rounded or
      // truncated to the requested length.
      double number = SqlFunctionBase.Converter.ToDouble(args[0], 0);
      int length = 0;
      if(args.Length > 1)
      {
        length = SqlFunctionBase.Converter.ToInt32(args[1], 0);
      }
      bool isAbs = false;
      // A nonzero third argument truncates toward zero instead of rounding.
      if(args.Length > 2 && SqlFunctionBase.Converter.ToInt32(args[2], 0) != 0)
      {
        isAbs = true;
      }
      double round_Decimal = RoundTo(decimals, number);
      if(isAbs)
      {
        round_Decimal = Truncate(length, round_Decimal);
      }
      else
      {
        round_Decimal = RoundTo(length, round_Decimal);
      }
      return round_Decimal;
    }
    /// <summary>
    /// A positive length rounds to that many decimals. A negative length rounds to tens, hundreds
    /// and so on: 1234.567 with -2 gives round(12.34567) × 100 = 1200.
    /// </summary>
    private double RoundTo(int length, double number)
    {
      if(length == 0)
      {
        return RoundHalfAwayFromZero(number);
      }
      else if(length > 0)
      {
        double dl = System.Math.Pow(10, length);
        return RoundHalfAwayFromZero(number * dl) / dl;
      }
      else
      {
        double d0_abs = System.Math.Pow(10, System.Math.Abs(length));
        return RoundHalfAwayFromZero(number / d0_abs) * d0_abs;
      }
    }
    /// <summary>
    /// Halves round away from zero: 2.5 gives Floor(3.0) = 3, and -2.5 gives -1 × Floor(3.0) = -3.
    /// </summary>
    private double RoundHalfAwayFromZero(double dVal)
    {
      int sign = (dVal < 0)?(- 1):(1);
      dVal = System.Math.Abs(dVal);
      return sign * System.Math.Floor(dVal + 0.5);
    }
    /// <summary>
    /// Works on the absolute value and then restores the sign, so -3.78 with length 1 gives
    /// -(Floor(37.8) / 10) = -3.7.
    /// </summary>
    private double Truncate(int length, double number)
    {
      int sign = (number < 0)?(- 1):(1);
      number = System.Math.Abs(number);
      if(length == 0)
      {
        return sign * System.Math.Floor(number);
      }
      else if(length > 0)
      {
        double n0_abs = System.Math.Pow(10, length);
        return sign * System.Math.Floor(number * n0_abs) / n0_abs;
      }
      else
      {
        double n0_abs = System.Math.Pow(10, System.Math.Abs(length));
        return sign * System.Math.Floor(number / n0_abs) * n0_abs;
      }
    }
  }
  internal class TrimRightFunction : SqlFunctionBase
  {
    public TrimRightFunction() : base("RTRIM", 16, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // As with LTRIM, there is no IsNullValue check before trimming.
      return StringUtil.TrimEnd(SqlFunctionBase.Converter.ToStringValue(args[0], null));
    }
  }
  internal class SecondFunction : SqlFunctionBase
  {
    public SecondFunction() : base("SECOND", 11, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // A value that does not convert falls back to a default DateValue, as MINUTE and MONTH do.
      return SqlFunctionBase.Converter.ToDateValue(args[0], new DateValue()).GetSecond();
    }
  }
  internal class SignFunction : SqlFunctionBase
  {
    public SignFunction() : base("SIGN", 11, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      double d = SqlFunctionBase.Converter.ToDouble(args[0], 1);
      // NaN fails both the zero test and the negative test, so it gives 1.
      if(d == 0)
      {
        return 0;
      }
      else if(d < 0)
      {
        return - 1;
      }
      else
      {
        return 1;
      }
    }
  }
  internal class SinFunction : SqlFunctionBase
  {
    public SinFunction() : base("SIN", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // The argument is in radians, as Math.Sin expects.
      return System.Math.Sin(SqlFunctionBase.Converter.ToDouble(args[0], 0));
    }
  }
  internal class SmallDateTimeFunction : SqlFunctionBase
  {
    public SmallDateTimeFunction() : base("SMALLDATETIMEFROMPARTS", 6, 5, 5)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      int year;
      // Each part is converted in its own try block, so the error names the part that failed.
      // Checking ranges is left to the DateValue constructor, and seconds are always 0.
      try
      {
        year = SqlFunctionBase.Converter.ToInt32(args[0], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Year is not a valid value."));
      }
      int month;
      try
      {
        month = SqlFunctionBase.Converter.ToInt32(args[1], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Month is not a valid value."));
      }
      int day;
      try
      {
        day = SqlFunctionBase.Converter.ToInt32(args[2], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Day is not a valid value."));
      }
      int hour;
      try
      {
        hour = SqlFunctionBase.Converter.ToInt32(args[3], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Hour is not a valid value."));
      }
      int minutes;
      try
      {
        minutes = SqlFunctionBase.Converter.ToInt32(args[4], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Minutes is not a valid value."));
      }
      return new DateValue(year, month, day, hour, minutes, 0);
    }
  }
  internal class SoundexFunction : SqlFunctionBase
  {
    public SoundexFunction() : base("SOUNDEX", 16, 1, 1)
  {
  }
    /// <summary>
    /// SOUNDEX keeps the first character and maps the consonants that follow to digits. Vowels and
    /// other characters add nothing, and neighbours with the same code (the first letter counts,
    /// an H or W between them does not part them) give one digit. The code is cut or padded to 4
    /// characters, so "ROBERT" gives "R163" and "PFISTER" "P236". Null or empty input gives "0000".
    /// </summary>
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // Only a real null or an empty string is caught here. Other values are converted to text and
      // passed to SoundexFunction2 in a one-element array.
      if(args[0] == null)
      {
        return "0000";
      }
      if(args[0] is string && ((string)args[0]).Length == 0)
      {
        return "0000";
      }
      string str = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      return new SoundexFunction2().Evaluate(new string[] { str });
    }
  }
  internal class SpaceFunction : SqlFunctionBase
  {
    public SpaceFunction() : base("SPACE", 16, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // A null count gives an empty string. Zero or negative counts also give an empty string,
      // because the loop never runs.
      if(IsNullValue(args[0]))
      {
        return "";
      }
      int count = 0;
      count = SqlFunctionBase.Converter.ToInt32(args[0], 0);
      string c = "";
      for(; count > 0; count--)
      {
        c += " ";
      }
      return c;
    }
  }
  internal class SqrtFunction : SqlFunctionBase
  {
    public SqrtFunction() : base("SQRT", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // Negative input gives NaN, as Math.Sqrt does.
      return System.Math.Sqrt(SqlFunctionBase.Converter.ToDouble(args[0], 0));
    }
  }
  internal class SquareFunction : SqlFunctionBase
  {
    public SquareFunction() : base("SQUARE", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      double v = SqlFunctionBase.Converter.ToDouble(args[0], 0);
      // The value is squared as a double, so an integer argument comes back as a double.
      return v * v;
    }
  }
  internal class StartsWithFunction : SqlFunctionBase
  {
    public StartsWithFunction() : base("STARTSWITH", 11, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // A null text returns the boolean false, while the other cases return the integers 1 or 0. A
      // null prefix throws.
      if(IsNullValue(args[0]))
      {
        return false;
      }
      if(IsNullValue(args[1]))
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("The parameter is not a valid value."));
      }
      // Both sides are upper-cased with the current culture before the culture-sensitive
      // StartsWith, so the comparison ignores case.
      string str = SqlFunctionBase.Converter.ToStringValue(args[0], "").ToUpper();
      string start = SqlFunctionBase.Converter.ToStringValue(args[1], "").ToUpper();
      return str.StartsWith(start) ? 1 : 0;
    }
  }
  internal class StrFunction : SqlFunctionBase
  {
    public StrFunction() : base("STR", 16, 1, 3)
  {
  }
    public override object Evaluate(object[] args)
    {
      double number = 0;
      CheckArgumentCount(args);
      try
      {
        number = SqlFunctionBase.Converter.ToDouble(args[0], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must provide a number to convert."));
      }
      // The total width defaults to 10 characters. A width of 0 gives null.
      int length = 10;
      if(args.Length > 1)
      {
        length = - 1;
        length = SqlFunctionBase.Converter.ToInt32(args[1], 0);
        if(length < 0)
        {
          throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must specify a positive number for the length."));
        }
      }
      if(length == 0)
      {
        return null;
      }
      int count = - 1;
      // Without a decimals argument, count stays -1 and only the whole number is produced.
      // Decimals above 16 are capped at 16.
      if(args.Length > 2)
      {
        count = SqlFunctionBase.Converter.ToInt32(args[2], 0);
        if(count < 0)
        {
          throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must provide a positive number for the decimal parameter."));
        }
        if(count > 16)
        {
          count = 16;
        }
      }
      string str1 = "";
      // The minus sign uses up one character of the width, so STR(-123, 3) has only 2 characters
      // left and returns "**".
      if(number < 0)
      {
        str1 = "-";
        number = System.Math.Abs(number);
        length--;
      }
      // With decimals the whole part is floored, and without them it is rounded half away from
      // zero, so STR(2.5) gives "3". No padding is added to reach the width.
      long wholePart = ToLong(count > 0 ? System.Math.Floor(number) : System.Math.Round(number, System.MidpointRounding.AwayFromZero));
      string str2 = "";
      // When the whole part has more digits than the width allows, the result is the width filled
      // with '*': STR(12345, 3) gives "***".
      if(ToText(wholePart).Length > length)
      {
        while(length-- > 0)
        {
          str2 += "*";
        }
        return str2;
      }
      else
      {
        str2 = ToText(wholePart);
        length -= str2.Length;
        if(count <= 0)
        {
          return str1 + str2;
        }
        // At least two characters must remain for the point and one digit. Otherwise the floored
        // whole part is returned alone, so STR(3.9, 1, 1) gives "3".
        if(length <= 1)
        {
          return str1 + str2;
        }
        length--;
        int remaining = System.Math.Min(length, count);
        double rounded = RoundDecimals(remaining, number);
        // The whole digits are taken again from the rounded value, so a carry shows: STR(3.96, 5,
        // 1) rounds to 4.0, builds "4.", and the fraction 0 gives 10, then "0", so the result is
        // "4.0".
        str2 = ToText(ToLong(System.Math.Floor(rounded))) + ".";
        double fractional = rounded % 1;
        // Adding 1 before scaling keeps leading zeros in the fraction, and Substring(1) then
        // removes the added digit. For example, .05 with 2 places gives 105, then "05". A worked
        // case: STR(-3.75, 6, 1) gives length 5, whole part "3", length 3, Round(3.75, 1) = 3.8,
        // fraction .8, then 18, then "8", so the result is "-3.8".
        return str1 + str2 + ToText(ToLong(System.Math.Round((fractional + 1) * System.Math.Pow(10, remaining)))).Substring(1);
      }
    }
    private static long ToLong(double d)
    {
      // The cast drops any fraction toward zero.
      return (long)d;
    }
    private static string ToText(long l)
    {
      return "" + l;
    }
    private static double RoundDecimals(int a, double v)
    {
      // Midpoints round away from zero, so 2.25 to one place gives 2.3.
      return System.Math.Round(v, a, System.MidpointRounding.AwayFromZero);
    }
  }
  internal class StringToDateFunction : SqlFunctionBase
  {
    public StringToDateFunction() : base("STRTODATE", 6, 2, 2)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // A null string throws instead of returning null. Every parse failure is also reported as
      // the same conversion error.
      if(IsNullValue(args[0]))
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Convert String to Date fail."));
      }
      string value = SqlFunctionBase.Converter.ToStringValue(args[0], "");
      string format = SqlFunctionBase.Converter.ToStringValue(args[1], "");
      try
      {
        return DateValue.ParseExact(value, format);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("Convert String to Date fail."));
      }
    }
  }
  internal class StuffFunction : SqlFunctionBase
  {
    public StuffFunction() : base("STUFF", 16, 4, 4)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      string text = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      string replace = SqlFunctionBase.Converter.ToStringValue(args[3], null);
      int start;
      try
      {
        // Converts the one-based position to zero-based. Example: STUFF("abcdef", 2, 3, "XY")
        // gives start 1 and keeps "a", then "XY", then "ef", so the result is "aXYef".
        start = SqlFunctionBase.Converter.ToInt32(args[1], 0) - 1;
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must specify an integer for the start position."));
      }
      int length;
      try
      {
        length = SqlFunctionBase.Converter.ToInt32(args[2], 0);
      }
      catch(System.Exception)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must specify an integer for the length."));
      }
      // A start before the first character or past the last one, or a negative length, gives null.
      if(start < 0 || start >= text.Length || length < 0)
      {
        return null;
      }
      // A length that runs past the end removes the rest of the text. If the replacement converts
      // to null, C# string concatenation treats it as empty, so the characters are only removed.
      return StringHelper.Substring(text, 0, start) + replace + StringHelper.Substring(text, System.Math.Min(text.Length, start + length));
    }
  }
  internal class SubstringFunction : SqlFunctionBase
  {
    public SubstringFunction() : base("SUBSTRING", 16, 3, 3)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      string v = SqlFunctionBase.Converter.ToStringValue(args[0], null);
      int i = - 1;
      // A start below 1 is moved to the first character while the count stays the same, so
      // SUBSTRING("hello", 0, 3) gives "hel".
      i = SqlFunctionBase.Converter.ToInt32(args[1], 0) - 1;
      if(i < 0)
      {
        i = 0;
      }
      // A start past the end gives an empty string before the count is checked.
      if(i >= v.Length)
      {
        return "";
      }
      int count = - 1;
      count = SqlFunctionBase.Converter.ToInt32(args[2], 0);
      if(count < 0)
      {
        throw ErrorMessages.CreateException("Function", ErrorMessages.Format("You must specify a positive number for the length."));
      }
      // The end is clamped to the length, so SUBSTRING("hello", 2, 10) gives "ello".
      return StringHelper.Substring(v, i, System.Math.Min(v.Length, i + count));
    }
  }
  internal class SysDateTimeFunction : SqlFunctionBase
  {
    public SysDateTimeFunction() : base("SYSDATETIME", 6, 0, 0)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // The same empty argument array is passed on, and CurrentTimestampFunction builds the
      // result.
      return new CurrentTimestampFunction().Evaluate(args);
    }
  }
  internal class SysUtcDateTimeFunction : SqlFunctionBase
  {
    public SysUtcDateTimeFunction() : base("SYSUTCDATETIME", 6, 0, 0)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      // The current local time is converted with DateValue.ToUtc, without removing the time of
      // day.
      return DateValue.Now().ToUtc();
    }
  }
  internal class TanFunction : SqlFunctionBase
  {
    public TanFunction() : base("TAN", 8, 1, 1)
  {
  }
    public override object Evaluate(object[] args)
    {
      CheckArgumentCount(args);
      if(IsNullValue(args[0]))
      {
        return null;
      }
      // The argument is in radians, as Math.Tan expects.
      return System.Math.Tan(SqlFunctionBase.Converter.ToDouble(args[0], 0));
    }
  }
}
