/*
 * Returns its first argument as it is, or the empty string when there are no arguments.
 */
namespace App.Messaging
{
    internal class ToStringFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='TOSTRING(string_value1)' desc='Converts the value of this instance to its equivalent string representation.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='string_value1' desc='The string to be converted.' req=true/><output desc='The string value.' /></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // A null or empty array gives "". Extra arguments are ignored, and a null first
            // argument is returned as null.
            if (args != null && args.Length != 0)
            {
                return args[0];
            }
            return "";
        }
    }
}
