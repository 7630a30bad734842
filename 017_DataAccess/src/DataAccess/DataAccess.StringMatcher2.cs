/*
 * Evaluates parsed SQL WHERE-style conditions against plain strings and against item attributes,
 * and gathers the matches into a result vector. CollectMatchingNames and CollectMatchingItems walk
 * their arrays and call MatchesCondition or IsItemMatch. Those recurse through And/Or nodes down
 * to single comparisons, take each comparison's operand text from GetCriteriaValue, and resolve
 * LIKE through MatchesPattern, which rewrites the pattern as an anchored, case-insensitive regular
 * expression. All members are static and no state is kept between calls; the remaining helpers
 * wrap DbProviderFactory and String prefix/suffix tests.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Text.RegularExpressions;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class StringMatcher2
    {
        /// <summary>
        /// Translates a SQL LIKE pattern into a regex: an unescaped % becomes .*, an unescaped _
        /// becomes ., and the whole is wrapped in ^...$ so the entire value must match. For example
        /// "a%b_" becomes "^a.*b.$", which matches "AxxbC" because of IgnoreCase. A null pattern
        /// throws before the try is reached.
        /// </summary>
        public static bool MatchesPattern(string pattern, string value)
        {
            ByteBuffer byteBuffer = new ByteBuffer();
            byteBuffer.Append("^");
            bool escapeNext = false;
            // A backslash makes the next character literal. A backslash at the very end only sets
            // the flag before the loop ends, so it adds nothing.
            char escapeChar = '\\';
            string specialChars = "^%][^_]_@(Ж)(Ⴣ)";
            for (int i = 0; i < pattern.Length; i++)
            {
                char ch = pattern[i];
                // The flag is captured before it is cleared so the wildcard checks below still
                // know this character was escaped.
                bool escaped = escapeNext;
                if (escapeNext)
                {
                    escapeNext = false;
                }
                else if (ch == escapeChar)
                {
                    escapeNext = true;
                    continue;
                }
                if (!escaped && ch == '%')
                {
                    byteBuffer.Append(".*");
                    continue;
                }
                if (!escaped && ch == '_')
                {
                    byteBuffer.Append(".");
                    continue;
                }
                // Characters found in specialChars, escaped in the pattern or not, get a backslash
                // prefix for the regex engine; any other character is copied unchanged.
                if (specialChars.IndexOf(ch) > -1)
                {
                    byteBuffer.Append("\\");
                }
                byteBuffer.Append(ch);
            }
            byteBuffer.Append("$");
            try
            {
                // Regex.IsMatch throws on a null value, so the catch turns that case into false,
                // as well as any pattern the engine rejects.
                return new Regex(byteBuffer.ToString(), RegexOptions.IgnoreCase).IsMatch(value);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds to results each item that passes condition. A null condition admits every item.
        /// Otherwise the item's attrName attribute, read as a string, is tested first with
        /// MatchesCondition, and only when that fails is the item tested column by column with
        /// IsItemMatch. A null items array adds nothing.
        /// </summary>
        public static void CollectMatchingItems(MIRORELItem[] items, string attrName, SqlConditionNode condition, JavaVector results)
        {
            if (items == null)
            {
                return;
            }
            if (condition is SqlCriteria)
            {
                ((SqlCriteria)condition).GetLeft().Evaluate().GetValueAsString(null);
            }
            for (int i = 0; i < items.Length; i++)
            {
                if (condition == null)
                {
                    ValueResultSet.AddToList<object, ArrayList>(results, items[i], 540, 557);
                    continue;
                }
                MIRORELItem item = items[i];
                // A non-string attribute value reaches MatchesCondition as null through the as
                // cast.
                object attrValue = item.GetAttr(attrName);
                if (MatchesCondition(condition, attrValue as string))
                {
                    ValueResultSet.AddToList<object, ArrayList>(results, item, 1015, 966);
                }
                else if (IsItemMatch(condition, item, attrName))
                {
                    ValueResultSet.AddToList<object, ArrayList>(results, item, 5, 52);
                }
            }
        }

        /// <summary>
        /// Adds each name that satisfies condition. EvaluateExpression returns true for a null
        /// expression, so a null condition adds every name; a null names array adds nothing.
        /// </summary>
        public static void CollectMatchingNames(string[] names, SqlConditionNode condition, JavaVector results)
        {
            if (names == null)
            {
                return;
            }
            for (int i = 0; i < names.Length; i++)
            {
                string text = names[i];
                if (MatchesCondition(condition, text))
                {
                    ValueResultSet.AddToList<object, ArrayList>(results, text, 264, 313);
                }
            }
        }

        /// <summary>
        /// Recursively evaluates a condition tree against one string. A leaf criteria compares
        /// value with the text of its right operand: EQUAL through Converter.GetEqualsIgnoreCase,
        /// LIKE with that text as the pattern, and any other operator gives false. And stops at the
        /// first false branch, Or at the first true one, and an unknown logic operator gives false.
        /// Anything that is neither a criteria nor a condition, including null, counts as true.
        /// </summary>
        public static bool EvaluateExpression(SqlExpression expression, string value, SqlStatement statement)
        {
            if (expression is SqlCriteria)
            {
                SqlCriteria sqlCriteria = (SqlCriteria)expression;
                string criteriaValue = GetCriteriaValue(sqlCriteria, statement);
                if (sqlCriteria.GetOperator() == ComparisonType.EQUAL)
                {
                    return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, criteriaValue);
                }
                if (sqlCriteria.GetOperator() == ComparisonType.LIKE)
                {
                    return MatchesPattern(criteriaValue, value);
                }
                return false;
            }
            if (expression is SqlCondition)
            {
                SqlCondition sqlCondition = (SqlCondition)expression;
                if (sqlCondition.GetLogicOp() == SqlLogicalOperator.And)
                {
                    if (!EvaluateExpression(sqlCondition.GetLeft(), value, statement))
                    {
                        return false;
                    }
                    return EvaluateExpression(sqlCondition.GetRight(), value, statement);
                }
                if (sqlCondition.GetLogicOp() == SqlLogicalOperator.Or)
                {
                    return EvaluateExpression(sqlCondition.GetLeft(), value, statement) || EvaluateExpression(sqlCondition.GetRight(), value, statement);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throws InvalidCastException if condition is not also an SqlExpression; no statement is
        /// passed.
        /// </summary>
        public static bool MatchesCondition(SqlConditionNode condition, string value)
        {
            return EvaluateExpression((SqlExpression)condition, value, null);
        }

        public static bool IsItemMatch(SqlConditionNode condition, MIRORELItem item, string attrName)
        {
            return EvaluateItemExpression((SqlExpression)condition, item, attrName, null);
        }

        /// <summary>
        /// Works like EvaluateExpression, but the compared string comes from the item: the
        /// attribute named by whichever side of the criteria is a column, checking the left side
        /// first. For name = 'x' the item's name attribute is read; if Utilities.IsNullOrEmpty
        /// reports it null or empty, the attrName attribute is used instead. An exception while
        /// reading attributes makes the criteria false. NOT_EQUAL is handled here as the negation
        /// of the equality test.
        /// </summary>
        public static bool EvaluateItemExpression(SqlExpression expression, MIRORELItem item, string attrName, SqlStatement statement)
        {
            if (expression is SqlCriteria)
            {
                SqlCriteria sqlCriteria = (SqlCriteria)expression;
                object itemValue = null;
                try
                {
                    if (sqlCriteria.GetLeft() is SqlGeneralColumn)
                    {
                        itemValue = item.GetAttr(sqlCriteria.GetResolvedLeftName());
                    }
                    else if (sqlCriteria.GetRight() is SqlGeneralColumn)
                    {
                        itemValue = item.GetAttr(sqlCriteria.GetResolvedRightName());
                    }
                    if (Utilities.IsNullOrEmpty(itemValue as string))
                    {
                        itemValue = item.GetAttr(attrName);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                string criteriaValue = GetCriteriaValue(sqlCriteria, statement);
                if (sqlCriteria.GetOperator() == ComparisonType.EQUAL)
                {
                    return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)itemValue, criteriaValue);
                }
                if (sqlCriteria.GetOperator() == ComparisonType.NOT_EQUAL)
                {
                    return !MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(itemValue as string, criteriaValue);
                }
                if (sqlCriteria.GetOperator() == ComparisonType.LIKE)
                {
                    // A null item value makes Regex.IsMatch throw inside MatchesPattern, which
                    // then returns false.
                    return MatchesPattern(criteriaValue, (string)itemValue);
                }
                return false;
            }
            if (expression is SqlCondition)
            {
                SqlCondition sqlCondition = (SqlCondition)expression;
                if (sqlCondition.GetLogicOp() == SqlLogicalOperator.And)
                {
                    if (!EvaluateItemExpression(sqlCondition.GetLeft(), item, attrName, statement))
                    {
                        return false;
                    }
                    return EvaluateItemExpression(sqlCondition.GetRight(), item, attrName, statement);
                }
                if (sqlCondition.GetLogicOp() == SqlLogicalOperator.Or)
                {
                    return EvaluateItemExpression(sqlCondition.GetLeft(), item, attrName, statement) || EvaluateItemExpression(sqlCondition.GetRight(), item, attrName, statement);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the right operand evaluated as a string. The result is null when criteria or its
        /// right side is null or when evaluation throws, and callers then compare against null.
        /// </summary>
        public static string GetCriteriaValue(SqlCriteria criteria, object statement)
        {
            if (criteria != null)
            {
                if (criteria.GetRight() == null)
                {
                    return null;
                }
                try
                {
                    return criteria.GetRight().Evaluate().GetValueAsString(null);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the provider factory for a data adapter and returns it as a DbDataAdapter, or null
        /// if the created object is not one.
        /// </summary>
        internal static DbDataAdapter CreateAdapter<T0>(T0 factory, short key, char salt) where T0 : DbProviderFactory
        {
            return factory.CreateDataAdapter() as DbDataAdapter;
        }

        /// <summary>
        /// Groups an array of values with a ResultSetCacheRows instance; it has no behavior of its
        /// own.
        /// </summary>
        internal sealed class CacheState2
        {
            internal object[] Values;
            internal ResultSetCacheRows Rows;
        }

        /// <summary>
        /// Wraps a single System.Data.IsolationLevel value.
        /// </summary>
        internal struct IsolationHolder
        {
            internal System.Data.IsolationLevel Level;
        }

        /// <summary>
        /// Picks the test from the two keys. When key1 XOR key2 equals 97 (for example 96 and 1),
        /// it checks whether text ends with value; otherwise it checks whether text starts with
        /// value. Both arguments must be strings at run time or the casts throw, and these string
        /// overloads compare using the current culture.
        /// </summary>
        internal static bool Matches<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
        {
            if ((key1 ^ key2) == 97)
            {
                return ((string)(object)text).EndsWith((string)(object)value);
            }
            return ((string)(object)text).StartsWith((string)(object)value);
        }

        /// <summary>
        /// Mirrors Matches with 96 as the switch value: 96 selects StartsWith and any other XOR
        /// result selects EndsWith. Keys 100 and 4, for example, give 96.
        /// </summary>
        internal static bool Ⴀ<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
        {
            if ((key1 ^ key2) == 96)
            {
                return ((string)(object)text).StartsWith((string)(object)value);
            }
            return ((string)(object)text).EndsWith((string)(object)value);
        }

        /// <summary>
        /// Tests whether text ends with value; both arguments must be strings at run time or the
        /// casts throw.
        /// </summary>
        internal static bool EndsWith<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
        {
            return ((string)(object)text).EndsWith((string)(object)value);
        }

        /// <summary>
        /// Performs the same suffix test as EndsWith.
        /// </summary>
        internal static bool TextEquals<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
        {
            return ((string)(object)text).EndsWith((string)(object)value);
        }

        /// <summary>
        /// Also performs the same suffix test as EndsWith.
        /// </summary>
        internal static bool EndsWithText<T0, T1>(T0 text, T1 value, char key1, char key2) where T0 : class where T1 : class
        {
            return ((string)(object)text).EndsWith((string)(object)value);
        }
    }
}
