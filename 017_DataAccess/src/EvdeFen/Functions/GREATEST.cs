/*
 * Returns the largest of its arguments, SQL style, and skips nulls along the way. Prepare works
 * out a result type code from the declared data types of the argument bindings and wraps it in
 * result metadata. Evaluate picks a type code from the CLR types of the non-null values and folds
 * them pairwise through MeasureMax. Both paths rank types the same way: the widest numeric type
 * wins when every argument is numeric, uniform date or boolean arguments keep their type, and
 * anything else falls back to the string code. When every argument is null the result is null.
 */
using System;
using EvdeFen.Functions;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace EvdeFen.Functions
{
    /// <summary>
    /// On ties the earlier argument is kept, because MeasureMax returns its first operand unless
    /// the second is strictly larger.
    /// </summary>
    internal class GREATEST : DbFunction
    {
        /// <summary>
        /// Both GetMeasureType overloads and MeasureMax share these type codes. Prepare compares
        /// them with the integers returned by the bindings' GetDataType, so their numeric values
        /// must not change.
        /// </summary>
        enum MeasureType
        {
            BYTE = 1,
            BOOL = 5,
            DATETIME = 6,
            DECIMAL = 7,
            DOUBLE = 8,
            SHORT = 10,
            INT = 11,
            LONG = 12,
            FLOAT = 15,
            STRING = 16,
            TIME = 17
        }

        public GREATEST() : base("greatest", -99, 1, -1) { }
        public override object Evaluate(object[] parameters)
        {
            CheckParameters(parameters);
            // A single argument is returned as it is, even when null, without choosing a type or
            // converting it.
            if (parameters.Length == 1)
            {
                return parameters[0];
            }
            // Nulls are filtered before the type is chosen, so only non-null arguments take part
            // in picking the comparison type.
            int type = GetMeasureType(Array.FindAll(parameters, p => !IsNullParameter(p)));
            // result stays null until the first non-null argument arrives, so leading nulls are
            // skipped and all-null input returns null.
            object result = null;

            // Find the maximum value
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!IsNullParameter(parameters[i]))
                {
                    if (result == null)
                    {
                        // The first non-null value is kept unconverted and is converted only when
                        // a later value is compared with it. For (null, 5) no comparison happens,
                        // so the result is the raw int 5.
                        result = parameters[i];
                        continue;
                    }

                    // Example: for (3, null, 7.5L, 2) the type is chosen from the three non-null
                    // values, and the winner is converted to that type.
                    result = MeasureMax(result, parameters[i], type);
                }
            }

            return result;
        }

        public override IFunctionArg Prepare(IFunctionArg[] args)
        {
            // Arguments with neither binding keep the default code 0, which matches no measure
            // type. For {INT, 0} the numeric check fails, no STRING code is found, and the result
            // falls back to code 16.
            int[] types = new int[args.Length];
            for (int i = 0; i < args.Length; ++i)
            {
                // The dynamic binding takes precedence over the static one when both exist.
                if (args[i].GetDynamicBinding() != null)
                {
                    types[i] = args[i].GetDynamicBinding().GetDataType();
                }
                else if (args[i].GetStaticBinding() != null)
                {
                    types[i] = args[i].GetStaticBinding().GetDataType();
                }
            }

            var dataType = GetMeasureType(types);
            // The metadata uses the function's name for its labels and carries the chosen type
            // code; the argument is created with a null value.
            var resultMeta = new MetaInfo(-1, "", "", "", "", GetName(), GetName(), dataType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
            return new App.Messaging.FunctionArgument(resultMeta, null);
        }

        /// <summary>
        /// The order of the loops sets the precedence. Any DECIMAL wins over DOUBLE, then FLOAT,
        /// LONG, INT and SHORT. For example, {INT, LONG, FLOAT} gives FLOAT. If every argument is
        /// SHORT, only the last loop matches, so the type is SHORT.
        /// </summary>
        static int GetMeasureType(int[] args)
        {
            // The fallback is the string code, returned whenever no later rule matches.
            var type = 16; //string

            // The numeric ladder is used only when every code is numeric. A single non-numeric
            // code, as in {INT, STRING}, skips it and goes to the uniform-type checks.
            if (IsValidMeasureParams(args))
            {
                //the widest numeric type wins: Decimal > Double > Float > Long > Int > Short
                foreach (int t in args)
                    if (t == (int)MeasureType.DECIMAL)
                        return (int)MeasureType.DECIMAL;
                foreach (int t in args)
                    if (t == (int)MeasureType.DOUBLE)
                        return (int)MeasureType.DOUBLE;
                foreach (int t in args)
                    if (t == (int)MeasureType.FLOAT)
                        return (int)MeasureType.FLOAT;
                foreach (int t in args)
                    if (t == (int)MeasureType.LONG)
                        return (int)MeasureType.LONG;
                foreach (int t in args)
                    if (t == (int)MeasureType.INT)
                        return (int)MeasureType.INT;
                foreach (int t in args)
                    if (t == (int)MeasureType.SHORT)
                        return (int)MeasureType.SHORT;
            }

            // An empty array passes IsValidMeasureParams without matching any numeric loop, and
            // AllOfType is true for it, so it yields DATETIME here.
            if (AllOfType(args, (int)MeasureType.DATETIME))
                return (int)MeasureType.DATETIME;
            if (AllOfType(args, (int)MeasureType.BOOL))
                return (int)MeasureType.BOOL;
            if (AllOfType(args, (int)MeasureType.TIME))
                return (int)MeasureType.TIME;

            // Mixed codes such as {DATETIME, INT} find no STRING here and still end on the default
            // 16.
            foreach (int t in args)
                if (t == (int)MeasureType.STRING)
                    return (int)MeasureType.STRING;

            return type;
        }

        static bool IsValidMeasureParams(int[] args)
        {
            foreach (int type in args)
            {
                // BYTE is not in this list, so any BYTE code keeps the call off the numeric
                // ladder.
                if (!(type == (int)MeasureType.LONG ||
                       type == (int)MeasureType.DECIMAL ||
                       type == (int)MeasureType.FLOAT ||
                       type == (int)MeasureType.DOUBLE ||
                       type == (int)MeasureType.INT ||
                       type == (int)MeasureType.SHORT))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true for an empty array, since no element can fail the test.
        /// </summary>
        static bool AllOfType(int[] args, int type)
        {
            foreach (int t in args)
            {
                if (t != type)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This is the runtime counterpart of the int[] overload, based on the CLR types of the
        /// values. It has no TIME branch; all-boolean arguments give BOOL.
        /// </summary>
        static int GetMeasureType(object[] args)
        {
            var type = 16; //string

            // Each argument must be one of the six numeric CLR types. Anything else, including a
            // null, sends the whole call to the date, boolean or string path.
            if (IsNumericParams(args))
            {
                foreach (var arg in args)
                    if (arg is decimal)
                        return (int)MeasureType.DECIMAL;
                foreach (var arg in args)
                    if (arg is double)
                        return (int)MeasureType.DOUBLE;
                foreach (var arg in args)
                    if (arg is float)
                        return (int)MeasureType.FLOAT;
                foreach (var arg in args)
                    if (arg is long)
                        return (int)MeasureType.LONG;
                foreach (var arg in args)
                    if (arg is int)
                        return (int)MeasureType.INT;
                foreach (var arg in args)
                    if (arg is short)
                        return (int)MeasureType.SHORT;
            }
            else if (IsDateTimeParams(args))
            {
                // Every value must be a MIRORELDateTime. A mix of dates and numbers fails both
                // this test and the numeric one, and ends on the string code.
                return (int)MeasureType.DATETIME;
            }
            else if (IsBoolParams(args))
            {
                return (int)MeasureType.BOOL;
            }
            else
            {
                // Reached for mixed values; even without a string, as in (true, 5), the default 16
                // is returned. Unlike the int[] overload, an empty array is counted as numeric
                // here, so it also ends on 16.
                foreach (var arg in args)
                    if (arg is string)
                        return (int)MeasureType.STRING;
            }
            return type;
        }

        static bool IsNumericParams(object[] args)
        {
            foreach (var arg in args)
            {
                // These are exact type tests, so a boxed byte or any other numeric type fails the
                // check.
                if (!(arg is decimal || arg is double || arg is float || arg is long || arg is int || arg is short))
                    return false;
            }
            return true;
        }

        static bool IsDateTimeParams(object[] args)
        {
            foreach (var arg in args)
            {
                if (!(arg is MIRORELDateTime))
                    return false;
            }
            return true;
        }

        static bool IsBoolParams(object[] args)
        {
            foreach (var arg in args)
            {
                if (!(arg is bool))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Converts both operands according to the type code and returns the larger one, keeping
        /// arg0 on a tie. Except in the default case, the returned object has the converted type:
        /// for INT with (3, 2L) the result is the int 3, not the original value.
        /// </summary>
        object MeasureMax(object arg0, object arg1, int type)
        {
            object obj2 = null;

            switch (type)
            {
                case (int)MeasureType.DATETIME:
                    {
                        var arg0Value = Converter.GetValueAsMIRORELDateTime(arg0, null);
                        var arg1Value = Converter.GetValueAsMIRORELDateTime(arg1, null);

                        // Dates are compared by ticks; equal ticks keep arg0.
                        if (arg0Value.GetTicks() < arg1Value.GetTicks())
                            obj2 = arg1Value as MIRORELDateTime;
                        else
                            obj2 = arg0Value as MIRORELDateTime;
                    }
                    break;
                case (int)MeasureType.STRING:
                    {
                        var arg0Value = Converter.GetValueAsString(arg0, null);
                        var arg1Value = Converter.GetValueAsString(arg1, null);

                        // string.CompareTo uses the current culture's ordering, so which string
                        // wins can depend on culture settings.
                        if (arg0Value.CompareTo(arg1Value) < 0)
                            obj2 = arg1Value as string;
                        else
                            obj2 = arg0Value as string;
                    }
                    break;
                case (int)MeasureType.DECIMAL:
                    {
                        var arg0Value = Converter.GetValueAsDecimal(arg0, 0);
                        var arg1Value = Converter.GetValueAsDecimal(arg1, 0);

                        // Decimal comparison is exact, so 1.0m and 1.00m tie and arg0 is kept.
                        if (arg0Value.CompareTo(arg1Value) < 0)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;

                    }
                    break;
                case (int)MeasureType.DOUBLE:
                    {
                        var arg0Value = Converter.GetValueAsDouble(arg0, 0);
                        var arg1Value = Converter.GetValueAsDouble(arg1, 0);

                        // If either value is NaN the < test is false, so arg0 is kept whichever
                        // side holds NaN.
                        if (arg0Value < arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;
                    }
                    break;
                case (int)MeasureType.FLOAT:
                    {
                        var arg0Value = Converter.GetValueAsFloat(arg0, 0);
                        var arg1Value = Converter.GetValueAsFloat(arg1, 0);

                        // Float conversion can lose precision, so two close values may tie and
                        // keep arg0.
                        if (arg0Value < arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;

                    }
                    break;
                case (int)MeasureType.LONG:
                    {
                        var arg0Value = Converter.GetValueAsLong(arg0, 0);
                        var arg1Value = Converter.GetValueAsLong(arg1, 0);

                        // Long values are compared exactly, with no rounding.
                        if (arg0Value < arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;
                    }
                    break;
                case (int)MeasureType.INT:
                    {
                        var arg0Value = Converter.GetValueAsInt(arg0, 0);
                        var arg1Value = Converter.GetValueAsInt(arg1, 0);

                        if (arg0Value < arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;
                    }
                    break;
                case (int)MeasureType.BYTE:
                    {
                        var arg0Value = Converter.GetValueAsByte(arg0, 0);
                        var arg1Value = Converter.GetValueAsByte(arg1, 0);

                        if (arg0Value < arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;

                    }
                    break;
                case (int)MeasureType.SHORT:
                    {
                        // The int is narrowed with a cast. In an unchecked context, values outside
                        // the short range wrap, e.g. 40000 becomes -25536.
                        var arg0Value = (short)Converter.GetValueAsInt(arg0, 0);
                        var arg1Value = (short)Converter.GetValueAsInt(arg1, 0);

                        if (arg0Value < arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;
                    }
                    break;
                case (int)MeasureType.BOOL:
                    {
                        // These are direct unboxing casts. They rely on the BOOL code being chosen
                        // only when every argument is a bool.
                        var arg0Value = (bool)arg0;
                        var arg1Value = (bool)arg1;

                        // true beats false; only two false values give false.
                        if (!arg0Value && arg1Value)
                            obj2 = arg1Value;
                        else
                            obj2 = arg0Value;
                    }
                    break;
                // Types without a case here, such as TIME, keep the running value, so the first
                // non-null argument is the result.
                default:
                    obj2 = arg0;
                    break;
            }
            return obj2;
        }

        /// <summary>
        /// Returns true only when a is strictly later than b; equal values give false.
        /// </summary>
        internal static bool CompareDates(System.DateTime a, System.DateTime b, int key1, int key2)
        {
            return a > b;
        }
    }
}
