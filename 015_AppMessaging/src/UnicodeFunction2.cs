/*
 * Implements UNICODE, returning the numeric code of the first UTF-16 char of the argument's text
 * form.
 */
using System;

namespace App.Messaging
{
    internal class UnicodeFunction2 : SqlFunctionBase
    {
        public UnicodeFunction2() : base("UNICODE", 11, 1, 1)
        {
        }

        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            // Null input gives 0 rather than null; if the converted text is empty, indexing [0]
            // throws.
            if (IsNullValue(args[0]))
            {
                return 0;
            }
            return (int)SqlFunctionBase.Converter.ToStringValue(args[0], null)[0];
        }
    }
}
