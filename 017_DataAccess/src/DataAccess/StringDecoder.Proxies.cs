    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Text;
namespace DataAccess
{
	internal partial class StringDecoder
	{
        /// <summary>
        /// Takes an end index, not a length, unlike String.Substring.
        /// </summary>
        public static string Substring(string text, int start, int end)
        {
            return (string)QueryFormatter.ExtractSegment<string>(text, start, end - start, 215, 238);
        }
	}
}
