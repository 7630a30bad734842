/*
 * Implements a SQL CAST over a target type name, with optional length and scale as further
 * arguments. Evaluate converts one runtime value in one of three ways: it rebuilds a date-derived
 * value, floors a number into a fixed-width integer, or round-trips the value through text into
 * the target type. Prepare and ResolveSignature collect the type, length and scale arguments from
 * bindings or parsed expressions. All three feed the shared static Resolve methods, which read
 * slots 1, 2 and 3 of an object array.
 */
using System;
using EvdeFen.Sql;

using System.Collections.Concurrent;

namespace App.Messaging
{
	class CastFunction : SqlFunctionBase
	{
    public const string FunctionName = "CAST";

    /// <summary>
    /// Returned as-is by IsServerSideFunction; the parameterless constructor sets it to false.
    /// </summary>
    private bool convertToLiteral;

    public CastFunction() : this(false) {}

    public CastFunction(bool convertToLiteral) : base("CAST", -99, 2, 255) 
    {
      this.convertToLiteral = convertToLiteral;
    }

    public override Object Evaluate(Object[] args)
    {
      // With fewer than two arguments the result is null, because the type name must be at index
      // 1.
      if ((args != null) && (args.Length > 1))
      {
        int i = ResolveDataType(args);
        int j = ResolveScale(args);
        Object localObject1 = args[0];
        if (localObject1 == null) {
          return null;
        }
        // Codes 5 and 17 both coerce a non-DateValue by formatting it and converting with code 6.
        // Code 5 then keeps year, month and day, and code 17 keeps hour, minute, second and
        // millisecond.
        if (i == 5)
        {
          if (!(localObject1 is DateValue))
          {
            String localObject2 = ValueConverter.Instance.FormatValue(localObject1);
            localObject1 = ValueConverter.Instance.ConvertValue(localObject2, 6, 0);
          }
          DateValue localDate1 = (DateValue)localObject1;
          localObject1 = ValueConverter.MakeTime(localDate1.GetYear(), localDate1.GetMonth(), localDate1.GetDay());
        }
        else if (i == 17)
        {
          if (!(localObject1 is DateValue))
          {
            String localObject2 = ValueConverter.Instance.FormatValue(localObject1);
            localObject1 = ValueConverter.Instance.ConvertValue(localObject2, 6, 0);
          }
          DateValue localDate2 = (DateValue)localObject1;
          localObject1 = ValueConverter.MakeTimeWithOffset(localDate2.GetHour(), localDate2.GetMinute(), localDate2.GetSecond(), localDate2.GetMillisecond());
        }
        else if (i == 12)
        {
          ValueConverter.Instance.FormatValue(localObject1);
          // Flooring through double happens before narrowing, so 3.7 becomes 3 and -2.5 becomes
          // -3; an out-of-range result makes Convert throw OverflowException.
          localObject1 = Convert.ToInt64(Math.Floor(Convert.ToDouble(localObject1)));
        }
        else if (i == 11)
        {
          ValueConverter.Instance.FormatValue(localObject1);
          localObject1 = Convert.ToInt32(Math.Floor(Convert.ToDouble(localObject1)));
        }
        else if (i == 10)
        {
          ValueConverter.Instance.FormatValue(localObject1);
          localObject1 = Convert.ToInt16(Math.Floor(Convert.ToDouble(localObject1)));
        }
        else
        {
          // Every other code round-trips through text: the value is formatted, then parsed into
          // type i with the scale from index 3, or -1 when absent.
          String localObject2 = ValueConverter.Instance.FormatValue(localObject1);
          localObject1 = ValueConverter.Instance.ConvertValue(localObject2, i, j);
        }
        return localObject1;
      }
      return null;
    }

    public override IFunctionArg Prepare(IFunctionArg[] min)
    {
      // Only constant arguments can be read here, so static bindings 1 to 3 fill the same slots
      // Evaluate uses; slot 0 and unbound slots stay null.
      int i = min.Length;
      Object[] localObject1 = new Object[min.Length];
      bool bool1 = false;
      if ((i >= 1) && (min[0].GetDynamicBinding() != null)) {
        bool1 = min[0].GetDynamicBinding().GetIsKey();
      }
      if ((i >= 2) && (min[1].GetStaticBinding() != null)) {
        localObject1[1] = min[1].GetStaticBinding().GetOriginalValue();
      }
      if ((i >= 3) && (min[2].GetStaticBinding() != null)) {
        localObject1[2] = min[2].GetStaticBinding().GetOriginalValue();
      }
      if ((i >= 4) && (min[3].GetStaticBinding() != null)) {
        localObject1[3] = min[3].GetStaticBinding().GetOriginalValue();
      }
      int j = ResolveDataType(localObject1);
      int k = ResolveLength(localObject1);
      if (k < 0) {
        SchemaSupport.GetDefaultSize(j);
      }
      int m = ResolveScale(localObject1);
      if (m < 0) {
        m = SchemaSupport.GetDefaultScale(j);
      }
      SchemaSupport.GetMaxPrecision(j, m);
      
      return new FunctionArgument(new MetaInfo(-1,"","","","",FunctionName,FunctionName,j,0,0,0,0,false,false,false,true,true,bool1,false,null,null,null),null);
    }

    public override bool IsServerSideFunction()
    {
      return this.convertToLiteral;
    }

    public override bool IsDeterministic()
    {
      return true;
    }

    /// <summary>
    /// Index 1 is read as a string, and indexes 2 and 3 are read as integers with a -1 fallback.
    /// The result is {type code, length, scale}; with two parameters the array has two slots, so
    /// length and scale come back -1.
    /// </summary>
    public static int[] ResolveSignature(SqlFormulaColumn min)
    {
      SqlCollection<SqlExpression> localSqlCollection = min.GetParameters();
      Object[] localObject = new Object[localSqlCollection.Size()];
      if (localSqlCollection.Size() >= 2) {
        localObject[1] = localSqlCollection.Get(1).Evaluate().GetValueAsString((string)null);
      }
      if (localSqlCollection.Size() >= 3) {
        localObject[2] = localSqlCollection.Get(2).Evaluate().GetValueAsInt(-1);
      }
      if (localSqlCollection.Size() >= 4) {
        localObject[3] = localSqlCollection.Get(3).Evaluate().GetValueAsInt(-1);
      }
      return new int[] { ResolveDataType(localObject), ResolveLength(localObject), ResolveScale(localObject) };
    }

    public static int ResolveDataType(Object[] args)
    {
      // A null name throws NullReferenceException here; otherwise matching ignores case, e.g.
      // NVARCHAR becomes nvarchar and maps to string.
      String str1 = ((string)args[1]).ToLowerInvariant();
      String str2;

      // Order matters because some tests match prefixes: datetime is tried before date, so
      // datetime2 maps to datetime, while integer maps to int through the int prefix.
      if ((str1.Equals("varchar")) || (str1.Equals("string")) || (str1.Equals("nvarchar")) || (str1.Equals("nchar")) || (str1.Equals("char")))
      {
        str2 = "string";
      }
      else if (str1.Equals("tinyint"))
      {
        str2 = "tinyint";
      }
      else if ((str1.StartsWith("short")) || (str1.Equals("smallint")))
      {
        str2 = "short";
      }
      else if (str1.StartsWith("int"))
      {
        str2 = "int";
      }
      else if ((str1.Equals("long")) || (str1.Equals("bigint")))
      {
        str2 = "long";
      }
      else if (str1.Equals("float"))
      {
        str2 = "float";
      }
      else if ((str1.Equals("double")) || (str1.Equals("real")))
      {
        str2 = "double";
      }
      else if (str1.Equals("decimal"))
      {
        str2 = "decimal";
      }
      else if ((str1.Equals("bool")) || (str1.Equals("boolean")))
      {
        str2 = "boolean";
      }
      else if ((str1.StartsWith("datetime")) || (str1.Equals("timestamp")))
      {
        str2 = "datetime";
      }
      else if (str1.StartsWith("date"))
      {
        str2 = "date";
      }
      else if (str1.Equals("time"))
      {
        str2 = "time";
      }
      else
      {
        throw ErrorFactory2.Create("sql:function", "Unknown datatype: {0}.", new object[] { str1 });
      }
      return SqlMetadataHelper.MapTypeNameToCode(str2);
    }

    public static int ResolveLength(Object[] args)
    {
      try
      {
        // Length lives at index 2 and is -1 unless the array has at least three slots; conversion
        // errors are rethrown as a plain Exception.
        if (args.Length >= 3) {
          return SqlFunctionBase.Converter.ToInt32(args[2], -1);
        }
        return -1;
      }
      catch (Exception localException)
      {
        throw new Exception(MailException.GetMessage(localException));
      }
    }

    public static int ResolveScale(Object[] args) {
      try
      {
        // Same as ResolveLength for index 3; Prepare replaces a negative result with the schema
        // default scale.
        if (args.Length >= 4) {
          return SqlFunctionBase.Converter.ToInt32(args[3], -1);
        }
        return -1;
      }
      catch (Exception localException)
      {
        throw new Exception(MailException.GetMessage(localException));
      }
    }
  }
}
