using prirolor;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core;
using System;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
namespace DataAccess {
    /// <summary>
    /// Writes duration values as text by wrapping them in MIRORELDateTime, so they share the same
    /// formatting path as dates.
    /// </summary>
    internal sealed class TimeSpanCast : IValueCast {
        public object Cast(object value, BulkWriteOptions options) {
            // A null value becomes a database null.
            if (value == null) {
                return DBNull.Value;
            }

            string format = ResponseParser.DecodeStringFromTable(1, 851964748, 's');
            // The option is named for date-times but also overrides the built-in duration format,
            // so a single custom format applies to dates and durations alike.
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(options.CustomizedDatetimeFormat)) {
                format = options.CustomizedDatetimeFormat;
            }

            if (value is TimeSpan) {
                TimeSpan timeSpan = (TimeSpan)value;
                // The TimeSpan is first turned into a value MIRORELDateTime accepts, and only then
                // formatted.
                MIRORELDateTime converted = new MIRORELDateTime(WrapperEntity.ComputeTickKey(ref timeSpan, 'ʌ', 736));
                return converted.ToString(format, options.StoreGMTDateTime);
            }

            // A value that is already an MIRORELDateTime is formatted directly, with no duration
            // conversion.
            if (value is MIRORELDateTime) {
                return ((MIRORELDateTime)value).ToString(format, options.StoreGMTDateTime);
            }

            // Other value types are rejected, and the error names the offending type.
            throw new MIRORELException(ECertMgr.Ⴍ(5, 0, 675253869), StringResolver.DecodeString(15L, null, 994151495, 0) + DateTimeStringConverter.GetMemberName<MemberInfo>(TypeRouter.ResolveType<object>(value, 310, 266), 518, 579) + ConnectionOption.DecodeString(9, 1116023036, 6));
        }

        public TimeSpanCast() {
        }
        static TimeSpanCast() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static string GetFullName<T0>(T0 info, short key1, short key2) where T0 : FileSystemInfo {
            return (key1 ^ key2) == 122 ? info.FullName : null;
        }

        internal static string GetParameterName<T0>(T0 parameter, char key1, int key2) where T0 : DbParameter {
            return (key1 ^ key2) == 95 ? parameter.ParameterName : null;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct TimeSpanState {
            internal byte[] Data;
            internal int Length;
            internal string Text;
            internal int Position;
            internal bool IsValid;
        }
    }
}
