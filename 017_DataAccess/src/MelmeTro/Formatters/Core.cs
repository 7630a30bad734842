/*
 * Holds only string constants: namespace declaration snippets, each an ns element pairing a prefix
 * with a name, plus text forms of true, false and empty. The class has no methods or state, so
 * callers read the constants directly and use the text exactly as written.
 */
using System;
using MelmeTro.core;
using Community.CsharpSqlite.SQLiteClient;



namespace MelmeTro.Formatters
{
    public class Core
    {
        public const string FPATHNS = @"<ns prefix='Path'           name='http://www.melmetro.com/formatters/path' />";
        public const string FDATENS = @"<ns prefix='Date'           name=http://www.melmetro.com/formatters/date />";
        public const string FHTMLNS = @"<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />";
        public const string FMISCNS = @"<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />";
        public const string FMATHNS = @"<ns prefix=Math             name=http://www.melmetro.com/formatters/math />";
        public const string FSTRINGNS = @"<ns prefix=String         name=http://www.melmetro.com/formatters/string />";
        /// <summary>
        /// Holds the same text as FSTRINGNS, so both constants declare the String prefix with the
        /// same name.
        /// </summary>
        public const string FFORMATNS = @"<ns prefix=String         name=http://www.melmetro.com/formatters/string />";
        public const string FGRAPHICSNS = @"<ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics' />";
        public const string FJSON = @"<ns prefix='JSON'             name='http://www.melmetro.com/formatters/json' />";
        public const string CHARTNS = @"<ns prefix='Chart'          name='http://www.melmetro.com/ns?GChartFormatter/v1'/>";
        public const string FEEDFORMATTERS = @"<ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>";
        
        
        /// <summary>
        /// These are lowercase text forms of the boolean values, and EMPTY is the zero-length
        /// string.
        /// </summary>
        public const string TRUE = "true";
        public const string FALSE = "false";
        public const string EMPTY = "";
    }
}
