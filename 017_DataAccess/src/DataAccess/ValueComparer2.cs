/*
 * Evaluates one comparison between two loosely typed values. Compare dispatches on the comparison
 * type to helpers. Each helper first picks a common kind from the operands' runtime types. It then
 * converts both sides through the shared ValueTypeConverter and compares them as strings, longs,
 * doubles or date ticks. IN and NOT_IN reuse AreEqual element by element, while IS and IS_NOT
 * treat null and booleans specially. The static constructor runs a registration step before the
 * type is first used.
 */
using System;
using System.Net;

using EvdeFen.Functions;

using MelmeTro.core;

using ComparisonType = EvdeFen.Sql.ComparisonType;
using Utilities = MelmeTro.core.Utilities;

namespace DataAccess {
    /// <summary>
    /// Holds only the converter as state, so each Compare result depends on the two operands, the
    /// comparison type and what that converter returns.
    /// </summary>
    internal class ValueComparer2 {
        /// <summary>
        /// Kind codes returned by GetComparisonKind; only their distinctness matters, since the
        /// helpers test them with ==.
        /// </summary>
        private const int KindString = 1;
        private const int KindLong = 2;
        private const int KindDouble = 3;
        private const int KindDate = 4;

        private readonly ValueTypeConverter converter;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the
        /// registration is in place before any comparison.
        /// </summary>
        static ValueComparer2() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ValueComparer2(CoreTypeConverter coreConverter) {
            converter = new ValueTypeConverter(coreConverter);
        }

        /// <summary>
        /// Comparison values not listed fall to default and give false. The negated cases invert
        /// their helper, so NOT_IN with a right side that is not an object[] yields true, because
        /// IsIn returns false.
        /// </summary>
        public bool Compare(object left, object right, ComparisonType comparison) {
            switch (comparison) {
                case ComparisonType.EQUAL: return AreEqual(left, right);
                case ComparisonType.BIGGER_EQUAL: return IsGreater(left, right, true);
                case ComparisonType.BIGGER: return IsGreater(left, right, false);
                case ComparisonType.SMALLER_EQUAL: return IsLess(left, right, true);
                case ComparisonType.SMALLER: return IsLess(left, right, false);
                case ComparisonType.NOT_EQUAL: return !AreEqual(left, right);
                case ComparisonType.IS_NOT: return !IsMatch(left, right);
                case ComparisonType.IS: return IsMatch(left, right);
                case ComparisonType.FALSE: return false;
                case ComparisonType.LIKE: return IsLike(left, right);
                case ComparisonType.IN: return IsIn(left, right);
                case ComparisonType.NOT_IN: return !IsIn(left, right);
                case ComparisonType.CONTAINS: return ContainsValue(left, right);
                default: return false;
            }
        }

        /// <summary>
        /// The checks run in priority order: a bool on either side beats a date, a date beats a
        /// floating point value, and a floating point value beats an integer. Only operands of none
        /// of these types, such as strings, null or other objects, compare as text. Example: int 5
        /// against double 5.0 gives KindDouble, so AreEqual compares 5.0 with 5.0 and returns true.
        /// A bool against a date gives KindLong, because the bool test comes first.
        /// </summary>
        private int GetComparisonKind(object left, object right) {
            if (IsBoolean(left) || IsBoolean(right)) {
                return KindLong;
            }
            if (IsDate(left) || IsDate(right)) {
                return KindDate;
            }
            if (IsFloatingPoint(left) || IsFloatingPoint(right)) {
                return KindDouble;
            }
            if (IsInteger(left) || IsInteger(right)) {
                return KindLong;
            }
            return KindString;
        }

        private bool IsInteger(object value) {
            return value is sbyte || value is byte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong;
        }

        private bool IsFloatingPoint(object value) {
            // Decimal is counted here, so decimals are compared after conversion to double.
            return value is float || value is double || value is decimal;
        }

        private bool IsDate(object value) {
            return value is MIRORELDateTime;
        }

        private bool IsBoolean(object value) {
            return value is bool;
        }

        /// <summary>
        /// Each kind branch rejects a null right side before converting, so a null right never
        /// equals anything, not even a null left. Text-kind values are rendered as strings and
        /// compared ignoring case under the invariant culture.
        /// </summary>
        private bool AreEqual(object left, object right) {
            int kind = GetComparisonKind(left, right);
            if (kind == KindString) {
                if (right == null) {
                    return false;
                }
                string leftText = converter.GetValueAsString(left, ResponseParser.Encode(4, 333513046, '\u0094'));
                string rightText = converter.GetValueAsString(right, ResponseParser.Encode(5, 333513047, '\u0084'));
                return Utilities.EqualIgnoreCaseInvariant(leftText, rightText);
            }
            if (kind == KindLong) {
                if (right == null) {
                    return false;
                }
                // Booleans and integers go through the converter with 0 as the fallback, so a
                // value it cannot convert compares as 0.
                long leftLong = converter.GetValueAsLong(left, 0L);
                long rightLong = converter.GetValueAsLong(right, 0L);
                return leftLong == rightLong;
            }
            if (kind == KindDouble) {
                if (right == null) {
                    return false;
                }
                double leftDouble = converter.GetValueAsDouble(left, 0d);
                double rightDouble = converter.GetValueAsDouble(right, 0d);
                return leftDouble == rightDouble;
            }
            if (kind == KindDate) {
                if (right == null) {
                    return false;
                }
                // The converter default is null, so a side that is not a date gives false below.
                MIRORELDateTime leftDate = converter.GetValueAsMIRORELDateTime(left, null) as MIRORELDateTime;
                MIRORELDateTime rightDate = converter.GetValueAsMIRORELDateTime(right, null) as MIRORELDateTime;
                if (leftDate == null || rightDate == null) {
                    return false;
                }
                // Two dates are equal exactly when their tick counts match.
                return leftDate.GetTicks() == rightDate.GetTicks();
            }
            return left == right;
        }

        /// <summary>
        /// Uses the same kind selection as AreEqual, and orEqual switches between &gt;= and &gt;.
        /// Strings are ordered by the sign of AttributedResultSet.CompareStrings.
        /// </summary>
        private bool IsGreater(object left, object right, bool orEqual) {
            int kind = GetComparisonKind(left, right);
            if (kind == KindString) {
                if (right == null) {
                    return false;
                }
                string leftText = converter.GetValueAsString(left, ResponseParser.Encode(0, 333513042, '%'));
                string rightText = converter.GetValueAsString(right, ResponseParser.Encode(4, 333513046, '\u00F3'));
                if (orEqual) {
                    return AttributedResultSet.CompareStrings<string, string>(leftText, rightText, 328, '\u0101') >= 0;
                }
                return AttributedResultSet.CompareStrings<string, string>(leftText, rightText, 138, '\u00C3') > 0;
            }
            if (kind == KindLong) {
                if (right == null) {
                    return false;
                }
                long leftLong = converter.GetValueAsLong(left, 0L);
                long rightLong = converter.GetValueAsLong(right, 0L);
                return orEqual ? leftLong >= rightLong : leftLong > rightLong;
            }
            if (kind == KindDouble) {
                if (right == null) {
                    return false;
                }
                double leftDouble = converter.GetValueAsDouble(left, 0d);
                double rightDouble = converter.GetValueAsDouble(right, 0d);
                return orEqual ? leftDouble >= rightDouble : leftDouble > rightDouble;
            }
            if (kind == KindDate) {
                // This branch has no explicit null check. A side the converter does not turn into
                // a date yields the null default, and the method then returns false.
                MIRORELDateTime leftDate = converter.GetValueAsMIRORELDateTime(left, null) as MIRORELDateTime;
                MIRORELDateTime rightDate = converter.GetValueAsMIRORELDateTime(right, null) as MIRORELDateTime;
                if (leftDate == null || rightDate == null) {
                    return false;
                }
                long leftTicks = leftDate.GetTicks();
                long rightTicks = rightDate.GetTicks();
                return orEqual ? leftTicks >= rightTicks : leftTicks > rightTicks;
            }
            return false;
        }

        /// <summary>
        /// Mirrors IsGreater with the comparisons reversed, so for two non-null numbers IsLess(a,
        /// b, x) gives the same result as IsGreater(b, a, x).
        /// </summary>
        private bool IsLess(object left, object right, bool orEqual) {
            int kind = GetComparisonKind(left, right);
            if (kind == KindString) {
                if (right == null) {
                    return false;
                }
                string leftText = converter.GetValueAsString(left, ResponseParser.Encode(7, 333513045, 'j'));
                string rightText = converter.GetValueAsString(right, ResponseParser.Encode(3, 333513041, 'Y'));
                if (orEqual) {
                    return AttributedResultSet.CompareStrings<string, string>(leftText, rightText, 232, '\u00A1') <= 0;
                }
                return AttributedResultSet.CompareStrings<string, string>(leftText, rightText, 222, '\u0097') < 0;
            }
            if (kind == KindLong) {
                if (right == null) {
                    return false;
                }
                long leftLong = converter.GetValueAsLong(left, 0L);
                long rightLong = converter.GetValueAsLong(right, 0L);
                return orEqual ? leftLong <= rightLong : leftLong < rightLong;
            }
            if (kind == KindDouble) {
                if (right == null) {
                    return false;
                }
                double leftDouble = converter.GetValueAsDouble(left, 0d);
                double rightDouble = converter.GetValueAsDouble(right, 0d);
                return orEqual ? leftDouble <= rightDouble : leftDouble < rightDouble;
            }
            if (kind == KindDate) {
                MIRORELDateTime leftDate = converter.GetValueAsMIRORELDateTime(left, null) as MIRORELDateTime;
                MIRORELDateTime rightDate = converter.GetValueAsMIRORELDateTime(right, null) as MIRORELDateTime;
                if (leftDate == null || rightDate == null) {
                    return false;
                }
                long leftTicks = leftDate.GetTicks();
                long rightTicks = rightDate.GetTicks();
                return orEqual ? leftTicks <= rightTicks : leftTicks < rightTicks;
            }
            return false;
        }

        /// <summary>
        /// Applies only when neither operand is a bool, date or number; otherwise it returns false
        /// without converting. The containment test itself is delegated to ACOS.Contains.
        /// </summary>
        private bool ContainsValue(object left, object right) {
            if (GetComparisonKind(left, right) != KindString) {
                return false;
            }
            string leftText = converter.GetValueAsString(left, ResponseParser.Encode(8, 333513050, '&'));
            string rightText = converter.GetValueAsString(right, ResponseParser.Encode(4, 333513046, '3'));
            return ACOS.Contains<string, string>(leftText, rightText, '\u034E', 826);
        }

        /// <summary>
        /// Uses the same kind gate as ContainsValue. The right side is treated as a LIKE pattern,
        /// turned into a regular expression by Utilities.Like2Regex and matched ignoring case.
        /// </summary>
        private bool IsLike(object left, object right) {
            if (GetComparisonKind(left, right) != KindString) {
                return false;
            }
            string leftText = converter.GetValueAsString(left, ResponseParser.Encode(7, 333513045, 'H'));
            string pattern = converter.GetValueAsString(right, ResponseParser.Encode(1, 333513043, '\u00B7'));
            return StringMatcher.MatchIgnoreCase(leftText, Utilities.Like2Regex(pattern));
        }

        /// <summary>
        /// The right side must be an object[]; any other type, including null, returns false.
        /// Elements are checked in order with AreEqual, and the loop stops at the first match. An
        /// empty array therefore gives false, and a null element never matches.
        /// </summary>
        private bool IsIn(object left, object right) {
            object[] values = right as object[];
            if (values == null) {
                return false;
            }
            for (int index = 0; index < values.Length; index++) {
                if (AreEqual(left, values[index])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null right side tests for null, so IS null is true only for a null left. Otherwise
        /// only a bool right side can match. Both sides are converted with false as the fallback,
        /// so a left value the converter cannot read as a boolean matches a right side of false.
        /// </summary>
        private bool IsMatch(object left, object right) {
            if (right == null) {
                return left == null;
            }
            if (!(right is bool)) {
                return false;
            }
            bool leftBool = converter.GetValueAsBoolean(left, false);
            bool rightBool = converter.GetValueAsBoolean(right, false);
            return leftBool == rightBool;
        }

        /// <summary>
        /// Sets the request's AutomaticDecompression only when key1 XOR key2 equals 8; for any
        /// other pair the request is left unchanged.
        /// </summary>
        internal static void SetAutomaticDecompression<T0>(T0 request, DecompressionMethods methods, int key1, int key2) where T0 : HttpWebRequest {
            if ((key1 ^ key2) - 8 == 0) {
                request.AutomaticDecompression = methods;
            }
        }
    }
}
