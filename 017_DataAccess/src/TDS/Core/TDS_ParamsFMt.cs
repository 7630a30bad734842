/*
 * Describes one parameter's format. The name, status, user type, data type, length, precision,
 * scale, locale and class id are readonly, while the value bytes in paramData can still be
 * replaced after construction.
 */
namespace TDS.Core
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    public sealed class TDS_ParamsFMt
    {

        public readonly string paramName;
        public readonly int status;
        public readonly long userType;
        public readonly byte dataType;
        public readonly long dataLen;
        public readonly int precision;
        public readonly int scale;
        public readonly string localeInfo;
        public readonly string classId;
        public byte[] paramData;
        public TDS_ParamsFMt(string paramName, int status, long userType, byte dataType, int dataLen, int precision, int scale, string localeInfo, string classId, byte[] paramData)
        {
            this.paramName = paramName;
            this.status = status;
            this.userType = userType;
            this.dataType = dataType;
            // The int argument widens into the long field, so the stored length always stays
            // within int range.
            this.dataLen = dataLen;
            this.precision = precision;
            this.scale = scale;
            this.localeInfo = localeInfo;
            this.classId = classId;
            this.paramData = paramData;
        }

        internal static bool IsSamePointer(System.IntPtr a, System.IntPtr b, int key1, int key2)
        {
            // Compares the two addresses by value; key1 and key2 have no effect on the result.
            return a == b;
        }
    }
}
