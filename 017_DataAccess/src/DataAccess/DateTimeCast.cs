using prirolor;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.Formatters;
using System;
using System.Reflection;
namespace DataAccess {
    /// <summary>
    /// Writes DateTime or MIRORELDateTime values as text, using the configured format when one is set
    /// and a built-in format otherwise.
    /// </summary>
    internal sealed class DateTimeCast : IValueCast {
        public object Cast(object value, BulkWriteOptions options) {
            // A null value is stored as a database null, not as an empty string.
            if (value == null) {
                return DBNull.Value;
            }

            string format = DaemonDataSourceFactory.ResolveName('Ú', 0, 1485143711, typeof(AssemblyInfo));
            // A non-empty custom format takes precedence over the built-in one.
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(options.CustomizedDatetimeFormat)) {
                format = options.CustomizedDatetimeFormat;
            }

            if (value is DateTime) {
                DateTime dateTime = (DateTime)value;
                MIRORELDateTime converted = new MIRORELDateTime(urldecode.GetTicks(ref dateTime, 812, 824));
                // The GMT option is passed through, so the same value can produce different text
                // depending on that setting.
                return converted.ToString(format, options.StoreGMTDateTime);
            }

            if (value is MIRORELDateTime) {
                return ((MIRORELDateTime)value).ToString(format, options.StoreGMTDateTime);
            }

            // Any value that is neither DateTime nor MIRORELDateTime is rejected, and the message
            // includes the value's type.
            throw new MIRORELException(ECertMgr.Ⴍ(13, 3, 675254228), StringResolver.DecodeString(15L, null, 994151270, 8) + DateTimeStringConverter.GetMemberName<MemberInfo>(TypeRouter.ResolveType<object>(value, 591, 627), 197, 128) + ConnectionOption.DecodeString(14, 1116023039, 5));
        }

        public DateTimeCast() {
        }
        static DateTimeCast() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
