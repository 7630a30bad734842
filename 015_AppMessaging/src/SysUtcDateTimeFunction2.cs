/*
 * Returns the current UTC date and time as text, from a function that accepts no arguments.
 */
using System;

namespace App.Messaging
{
    internal class SysUtcDateTimeFunction2 : SqlFunction, ElementFormatterBase
    {
        /// <summary>
        /// Describe is virtual here, so a subclass can replace the descriptor.
        /// </summary>
        public virtual string Describe()
        {
            return "<mirorel:info title='SYSUTCDATETIME()' desc='Returns the current system date and time as a UTC datetime value. It is equal to GETUTCDATE.'><ns prefix=SqlDate         name=http://www.vendor.example/formatters/string /><output desc='The current system date formatted as specified.' xs:type='datetime'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // Passing any argument at all is an error.
            if (args.Length != 0)
            {
                throw ErrorMessages2.CreateException(StringUtil.GetName(this), "No parameters are accepted.", Array.Empty<object>());
            }
            // DateTime.ToString with no format uses the current culture's default pattern, so the
            // shape of the text depends on the process culture.
            return DateTime.UtcNow.ToString();
        }
    }
}
