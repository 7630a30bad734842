/*
 * Passes the attribute value through unchanged, and returns null when the attribute is absent; the
 * parameters are never read.
 */
using System;

namespace App.Messaging
{
    internal class AllowNullAttribute : ParameterlessFormatterBase, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='[rss:attr | allownull()]' desc='Returns NULL if the attribute does not exist or the value if it does.'><ns prefix=String         name=http://www.vendor.example/formatters/string /><output desc='Returns NULL if the attribute does not exist or the value if it does.'/></mirorel:info>";
        }

        /// <summary>
        /// A missing attribute arrives as null and stays null; any other value, an empty string
        /// included, is returned as it came.
        /// </summary>
        public override string ApplyAllowNull(string value, string[] args)
        {
            if (value == null)
            {
                return null;
            }
            return value;
        }
    }
}
