/*
 * Implements YEAR. Null input returns null; otherwise the argument becomes a DateValue, defaulting
 * to new DateValue(), and its year is returned.
 */
using System;

namespace App.Messaging
{
    internal class YearFunction2 : SqlFunctionBase {
        public YearFunction2() : base("YEAR", 11, 1, 1) {
        }
        public override object Evaluate(object[] args) {
            CheckArgumentCount(args);
            if (IsNullValue(args[0])) {
                return null;
            }
            return SqlFunctionBase.Converter.ToDateValue(args[0], new DateValue()).GetYear();
        }
    }
}
