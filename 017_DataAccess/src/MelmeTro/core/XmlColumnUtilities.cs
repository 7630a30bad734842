namespace MelmeTro.core
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using MelmeTro.core.j2cs;
    using System.Net.Mail;
    using nsoftware.IPWorksSSH;
    using MelmeTro;
    using EvdeFen.Sql;
    using MelmeTro.Formatters;
    using System.Diagnostics.Contracts;
    using Community.CsharpSqlite.SQLiteClient;

    public class XmlColumnUtilities
    {

        public static string WILDCARD_CHAR = "*";

        /// <summary>
        /// Returns the parent path denoted at index
        /// </summary>
        /// <example>
        /// GetParentPath("/foo/bar/foobar", 1) //returns /foo/bar
        /// </example>
        /// <param name="path">Path to elements</param>
        /// <param name="index">Element index relative to the leaf delimited by '/'.  0 for leaf would return itself</param>
        /// <returns>Path of parent</returns>
        public static string GetParentPath(string path, int index)
        {
            // Whether empty segments from a leading or doubled '/' are kept depends on the flag
            // passed to Utilities.SplitString; the count of parents, and so how far the index
            // reaches, follows from it.
            String[] parents = Utilities.SplitString(path, true, "/");

            var sb = new j2cs.ByteBuffer();
            // Keeps the first Length - index segments; an index equal to or above the segment
            // count yields an empty path rather than throwing.
            for (int i = 0; i < parents.Length - index; i++)
            {
                // Each kept segment is prefixed with '/', so the result always starts with a
                // slash.
                sb.Append("/").Append(parents[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Return the Parent Column name
        /// </summary>
        /// <param name="xpath">Path to evaluate</param>
        /// <returns>Parent column name</returns>
        public static string GetParentColumn(string xpath, string columnPrefixDelimiter, bool hasWildcardPaths)
        {
            return GetParentColumn(xpath, columnPrefixDelimiter, hasWildcardPaths, false);
        }

        /// <summary>
        /// Return the Parent Column name
        /// </summary>
        /// <param name="xpath">Path to evaluate</param>
        /// <returns>Parent column name</returns>
        public static string GetParentColumn(string xpath, string columnPrefixDelimiter, bool hasWildcardPaths, bool includeWildcardElement)
        {
            return GetParentColumn(xpath, columnPrefixDelimiter, hasWildcardPaths, includeWildcardElement, WILDCARD_CHAR);
        }

        /// <summary>
        /// Return the Parent Column name
        /// </summary>
        /// <param name="xpath">Path to evaluate</param>
        /// <param name="hasWildcardPaths">Signifies a schema that supports wildcards</param>
        /// <returns>Parent column name</returns>
        public static string GetParentColumn(string xpath, string columnPrefixDelimiter, bool hasWildcardPaths, bool includeWildcardElement, string wildcardChar)
        {
            // With no '/' in the path, index is -1 and the whole path is taken as the column.
            var index = xpath.LastIndexOf('/');
            var column = xpath.Substring(index + 1);

            // A leaf holding the wildcard is not a column itself, so the name steps up to its
            // parent element. Only one level is stepped; a wildcard in the parent remains.
            if (hasWildcardPaths && index >= 0 && column.Contains(wildcardChar))
            {
                xpath = xpath.Substring(0, index);
                index = xpath.LastIndexOf('/');
                column = xpath.Substring(index + 1);

                if (!includeWildcardElement)
                {
                    column += columnPrefixDelimiter + "string";
                }
            }

            return column as string;
        }
    }
}
