/*
 * Negates a single numeric argument, returning null for a null argument. Evaluate first validates
 * the parameters, then tests the argument's runtime type against six numeric types in turn and
 * returns the negated value boxed as object. Any other type raises an exception.
 */
using System;
using EvdeFen.Functions;
#pragma warning disable 419, 1587, 1591

namespace EvdeFen.Functions
{
    
    internal class NEGATE : DbFunction
    {
        public NEGATE() : 
                base("NEGATE", -99, 1, 1)
        {
        }
        
        public override object Evaluate(object[] parameters)
        {
            object value = null;
            CheckParameters(parameters);
            // A null argument short-circuits to null before any type test runs.
            if (IsNullParameter(parameters[0]))
            {
                return null;
            }
            // These tests match the exact boxed type, so other numeric types such as byte or uint
            // fall through to the exception at the end.
            if ((parameters[0] is System.Int16))
            {
                System.Int16 v = ((System.Int16)(parameters[0]));
                // Unary minus promotes Int16 to Int32, so a short input comes back boxed as Int32;
                // for example (short)5 yields the int -5.
                value = -v;
            }
            else
            {
                if ((parameters[0] is System.Int32))
                {
                    System.Int32 v = ((System.Int32)(parameters[0]));
                    value = -v;
                }
                else
                {
                    if ((parameters[0] is System.Int64))
                    {
                        System.Int64 v = ((System.Int64)(parameters[0]));
                        value = -v;
                    }
                    else
                    {
                        if ((parameters[0] is System.Double))
                        {
                            System.Double v = ((System.Double)(parameters[0]));
                            // Subtracting from zero gives positive zero for a zero input, whereas
                            // unary minus would give negative zero.
                            value = 0 - v;
                        }
                        else
                        {
                            if ((parameters[0] is System.Single))
                            {
                                System.Single v = ((System.Single)(parameters[0]));
                                value = 0 - v;
                            }
                            else
                            {
                                if ((parameters[0] is System.Decimal))
                                {
                                    System.Decimal v = ((System.Decimal)(parameters[0]));
                                    // default(decimal) is 0m, so this computes 0m - v; for example
                                    // 2.50m gives -2.50m.
                                    System.Decimal zero = (default(System.Decimal));
                                    value = (zero - v);
                                }
                                else
                                {
                                    // An unrecognised type ends here with an exception built from
                                    // the UnknownDataType key instead of a returned value.
                                    throw FunctionExceptions.Exception("UnknownDataType", FunctionExceptions.LocalizedMessage("UnknownDataType", new object[0]), new object[0]);
                                }
                            }
                        }
                    }
                }
            }
            return value;
        }
    }
}
