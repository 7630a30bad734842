/*
 * Builds schema-query commands and runs two in-memory checks used alongside them.
 * BuildPatternQuery makes raw SQL commands: it appends one LIKE condition for each non-empty
 * pattern and binds that pattern as a parameter. CreateSimpleQuery and CreateFilteredQuery are
 * thin wrappers that pass zero or one pattern. CreateStatement instead assembles a select from
 * projection, sort and filter objects and prepares it. MatchesLikePattern turns a LIKE pattern
 * into an anchored, case-insensitive regex, and TryParseGuid strips dashes and accepts text with
 * 32 characters left.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Errors
{
    internal sealed class SchemaQueryHelper
    {
        protected internal static SchemaCommand CreateSimpleQuery(IConnectionHandle connection, string sql)
        {
            // Empty arrays append nothing, so the command runs sql exactly as given.
            SchemaCommand result = SchemaQueryHelper.BuildPatternQuery(connection, sql, new string[0], new string[0]);
            return result;
        }

        protected internal static SchemaCommand CreateFilteredQuery(IConnectionHandle connection, string sql, string column, string pattern)
        {
            // A null or empty pattern adds no condition, so the column is then unfiltered.
            SchemaCommand result = SchemaQueryHelper.BuildPatternQuery(connection, sql, new string[]
            {
                column
            }, new string[]
            {
                pattern
            });
            return result;
        }

        /// <summary>
        /// columns and patterns are paired by index, and columns must be at least as long as
        /// patterns. Column names go into the SQL text, while pattern values go in as parameters.
        /// Because WHERE is appended, sql must end where a WHERE clause can follow.
        /// </summary>
        protected internal static SchemaCommand BuildPatternQuery(IConnectionHandle connection, string sql, string[] columns, string[] patterns)
        {
            StringBuilder stringBuilder = new StringBuilder();
            CommandParameters parameters = new CommandParameters();

            for (int i = 0; i < patterns.Length; i++)
            {
                if (!StringHelper.IsNullOrEmpty(patterns[i]))
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(" AND ");
                    }
                    else
                    {
                        stringBuilder.Append(" WHERE ");
                    }
                    // The parameter name is the array index, not the count of conditions: patterns
                    // ["", "A%"] give " WHERE  col like @1" with a single parameter named "1".
                    stringBuilder.Append(" " + columns[i] + " like @" + i);
                    parameters.Add(new ParameterBinding(i + "", patterns[i]));
                }
            }

            string string_Sql = sql + stringBuilder.ToString();

            SchemaCommand dbcmd = new CommandBuilder().CreateCommand(connection, 1, string_Sql);
            dbcmd.SetParameters(parameters);
            return dbcmd;
        }

        protected internal static SchemaCommand CreateStatement(
            IConnectionHandle connection, ProjectionList projection, SortList<ColumnRef> sort, FilterSet filter)
        {
            SqlQueryBuilder builder = new SqlQueryBuilder(null);
            builder.SetProjection(projection);
            builder.SetSort(sort);
            builder.SetFilter(filter);
            // Connection, definition and mode are all set first, and Prepare is called last.
            SchemaCommand dbcmd = new BaseCommand(false);
            dbcmd.SetConnection(connection);
            dbcmd.SetDefinition(new CommandDefinition(null, builder, CommandKind.Select));
            dbcmd.SetMode(1);
            dbcmd.Prepare();
            return dbcmd;
        }

        /// <summary>
        /// A backslash escapes the next character, an unescaped % becomes .* and an unescaped _
        /// becomes a dot. Characters in specialChars are backslash-escaped so they match literally.
        /// The result is anchored with ^ and $, so the whole value must match. Example: ab_% gives
        /// ^ab..*$, and a\% gives ^a%$, which matches only a% in either case.
        /// </summary>
        protected internal static bool MatchesLikePattern(string pattern, string value)
        {
            char escapeChar = '\\';
            char[] specialChars = new char[]
            {
                '-',
                '$',
                '^',
                '[',
                ']',
                '(',
                ')',
                '?',
                '\\'
            };

            bool isEscapeChar = false;
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                // isLastEscapeChar records whether the previous character was an unconsumed
                // backslash. That backslash appends nothing, and the character after it, even %, _
                // or another backslash, is taken literally. A lone trailing backslash is dropped.
                bool isLastEscapeChar = isEscapeChar;
                if (!isEscapeChar && c == escapeChar)
                {
                    isEscapeChar = true;
                }
                else
                {
                    isEscapeChar = false;
                }
                if (!isEscapeChar)
                {
                    if (isLastEscapeChar || c != '%')
                    {
                        if (isLastEscapeChar || c != '_')
                        {
                            if (Array.IndexOf<char>(specialChars, c) > -1)
                            {
                                stringBuilder.Append('\\');
                            }
                            stringBuilder.Append(c);
                        }
                        else
                        {
                            stringBuilder.Append(".");
                        }
                    }
                    else
                    {
                        stringBuilder.Append(".*");
                    }
                }
            }
            stringBuilder.Append("$");
            bool result;
            // Any exception from building or running the regex, such as a null value, is reported
            // as no match; a null pattern throws earlier, in the loop above.
            try
            {
                result = new Regex(stringBuilder.ToString(),
                RegexOptions.IgnoreCase).IsMatch(value);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Only dashes are removed and only the length is checked, so any 32 non-dash characters
        /// are accepted. Example: "12-34" becomes "1234" and returns false. On failure guid is
        /// string.Empty.
        /// </summary>
        protected internal static bool TryParseGuid(string text, out string guid)
        {
            guid = string.Empty;
            bool result;
            if (StringHelper.IsNullOrEmpty(text))
            {
                result = false;
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] != '-')
                    {
                        stringBuilder.Append(text[i]);
                    }
                }
                if (stringBuilder.Length == 32)
                {
                    guid = stringBuilder.ToString();
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
