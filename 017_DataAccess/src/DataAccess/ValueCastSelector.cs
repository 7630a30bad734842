/*
 * Picks a value cast for copying a column from source to target. A cast is returned only when the
 * target's type code is 16, and the source's type code chooses which one. Other combinations yield
 * null.
 */
using EvdeFen.Sql;
using prirolor;
using System;
namespace DataAccess {
    internal sealed class ValueCastSelector {
        public static IValueCast SelectCast(ColumnInfo source, ColumnInfo target) {
            int sourceType = source.GetDataType();
            bool toString = target.GetDataType() == 16;
            // Eleven source codes share the string cast, and codes 5, 6 and 17 each get their own.
            // For example, source 17 with target 16 gives TimeSpanCast, but source 17 with target
            // 3 gives null.
            switch (sourceType) {
            case 2:
            case 3:
            case 7:
            case 8:
            case 10:
            case 11:
            case 12:
            case 15:
            case 18:
            case 20:
            case 21:
                return toString ? new StringValueCast() : null;
            case 5:
                return toString ? new DateTimeStringCast() : null;
            case 6:
                return toString ? new DateTimeCast() : null;
            case 17:
                return toString ? new TimeSpanCast() : null;
            default:
                return null;
            }
        }

        public ValueCastSelector() {
        }

        static ValueCastSelector() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static string GetUriLocalPath<T0>(T0 uri, char key1, char key2) where T0 : Uri {
            return (key2 ^ key1) == 107 ? uri.LocalPath : null;
        }
    }
}
