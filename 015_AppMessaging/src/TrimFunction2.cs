/*
 * Implements TRIM: converts the argument to text and removes leading and trailing white space with
 * string.Trim.
 */
using System;

namespace App.Messaging
{
  internal class TrimFunction2 : SqlFunctionBase
    {

        public TrimFunction2() : base("TRIM", 16, 1, 1)
        {
        }


        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            string text = SqlFunctionBase.Converter.ToStringValue(args[0], null);
            // A null conversion result gives an empty string, not null.
            if (text != null)
            {
                return text.Trim();
            }
            return "";
        }

    }
}
