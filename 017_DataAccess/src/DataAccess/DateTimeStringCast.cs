/*
 * Converts a DateTime or MIRORELDateTime into text for a bulk write, returning DBNull for null.
 * Both types are formatted by MIRORELDateTime.ToString with the chosen format and the options'
 * StoreGMTDateTime flag, and any other type raises MIRORELException.
 */
using prirolor;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.Formatters;
using System;
using System.Reflection;
namespace DataAccess {
    internal sealed class DateTimeStringCast : IValueCast {
        public object Cast(object value, BulkWriteOptions options) {
            if (value == null) {
                return DBNull.Value;
            }

            string format = DaemonDataSourceFactory.ResolveName('H', 8, 1485140745, typeof(ReaderSession));
            // A non-empty CustomizedDatetimeFormat in the options replaces the resolved default; a
            // null or empty one keeps the default.
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(options.CustomizedDatetimeFormat)) {
                format = options.CustomizedDatetimeFormat;
            }

            if (value is DateTime) {
                // A DateTime is turned into ticks and wrapped in MIRORELDateTime so both input
                // types share one formatting path.
                DateTime dateTime = (DateTime)value;
                MIRORELDateTime converted = new MIRORELDateTime(urldecode.GetTicks(ref dateTime, 943, 955));
                return converted.ToString(format, options.StoreGMTDateTime);
            }

            if (value is MIRORELDateTime) {
                return ((MIRORELDateTime)value).ToString(format, options.StoreGMTDateTime);
            }

            // Values that are neither DateTime nor MIRORELDateTime raise an error naming their type.
            throw new MIRORELException(ECertMgr.Ⴍ(9, 8, 675253909), StringResolver.DecodeString(14L, null, 994151495, 0) + DateTimeStringConverter.GetMemberName<MemberInfo>(TypeRouter.ResolveType<object>(value, 824, 772), 620, 553) + ConnectionOption.DecodeString(10, 1116023032, 2));
        }

        public DateTimeStringCast() {
        }
        static DateTimeStringCast() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
