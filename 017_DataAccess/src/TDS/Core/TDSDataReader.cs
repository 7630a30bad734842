/*
 * Decodes TDS column values from a byte source that subclasses supply through the abstract
 * primitive readers, such as Read1Byte, Read4Bytes_LE and ReadBytes. Each Read*TYPE method
 * consumes exactly one value from that source, so callers must invoke them in the order the
 * columns arrive. Most methods compare tdsVersion with TDS_VERSION_SQLSVR_70: older versions are
 * read big-endian, newer ones little-endian. Nullable types read a length prefix first, and a zero
 * or all-ones length gives null. Date and time readers return raw bytes, which the BinaryTo*
 * methods later turn into DateTime, TimeSpan or Guid values; ReadSSVARIANTTYPE calls both steps in
 * sequence.
 */
using System;
using System.Text;
using Remote.Common;
using MelmeTro.core;


namespace TDS.Core
{
    /// <summary>
    /// Reads all types of TDS data from the underlying stream.
    /// The methods are separated by TDS data type.
    /// Decimal Type(precision, scale) is mapped to Decimal through the Bytes2Decimal method.
    /// </summary>
    public abstract class TDSDataReader : ICoreReader
    {
        /// <summary>
        /// Month lengths for a common year, indexed 0 to 11. BinaryToDateN and BinaryToBigDateTimeN
        /// subtract these in turn from a day-of-year count to find the month.
        /// </summary>
        private static readonly int[] DaysInMonth = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        /// <summary>
        /// Same table with February at 29 days; it is chosen when IsLeapYear is true for the
        /// computed year.
        /// </summary>
        private static readonly int[] DaysInLeapMonth = new int[] { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        // ticks of one day
        private static readonly long OneDay = 864000000000L;
        // ticks of one minute
        private static readonly long OneMin = 600000000L;
        // ticks of 1900-01-01
        private static readonly long Base = 599266080000000000L;

        /// <summary>
        /// A 20-byte scratch array allocated once per reader. Only ReadBIGVARBINTYPE uses it, as
        /// the target for its 8-byte length header, so no new array is allocated on that path.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// The abstract members below are the only access to the underlying bytes, and every
        /// decoding method in this class is built on them. The _LE and _BE variants differ only in
        /// byte order. ReadBytes(length, column) is the variant used for values that a later
        /// BinaryTo* call decodes, and those callers read positions through column.start and
        /// column.end.
        /// </summary>
        public abstract void Ready();
        public abstract bool HasMore();
        public abstract int Read1Byte();
        public abstract int Read2Bytes_LE();
        public abstract int Read3Bytes_LE();
        public abstract int Read4Bytes_LE();
        public abstract long Read8Bytes_LE();
        public abstract float ReadFloat_LE();
        public abstract double ReadDouble_LE();
        public abstract int Read2Bytes_BE();
        public abstract int Read3Bytes_BE();
        public abstract int Read4Bytes_BE();
        public abstract long Read8Bytes_BE();
        public abstract float ReadFloat_BE();
        public abstract double ReadDouble_BE();
        public abstract byte[] ReadBytes(int length);
        public abstract byte[] ReadBytes(int length, byte[] buff);
        public abstract string ReadString(int length, Encoding charset);
        public abstract byte[] ReadBytes(int length, ColumnData column);
        public abstract void Reset();

        protected TDSDataReader()
        {
            // Sized to hold the 8-byte PLP length header read in ReadBIGVARBINTYPE.
            buffer = new byte[20];
        }

        /// <summary>
        /// NULLTYPE
        /// </summary>
    
        public object ReadNULLTYPE(long tdsVersion)
        {
            // Consumes no bytes, because a NULLTYPE column has no data on the wire.
            return null;
        }

        /// <summary>
        /// INT1TYPE
        /// </summary>
        /// <returns></returns>

        public object ReadINT1TYPE(long tdsVersion)
        {
            // Reads a single unsigned byte with no length prefix. Like most readers here, it
            // catches any failure and rethrows it as a plain Exception built from
            // Utilities.GetExceptionMessage, so callers cannot catch the original exception type.
            try {
                return (byte)Read1Byte();
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// BITTYPE
        /// </summary>
        /// <returns></returns>
    
        public object ReadBITTYPE(long tdsVersion)
        {
            try {
                // Only the lowest bit counts: 0x01 and 0x03 give true, while 0x02 gives false.
                return ((0x1 & Read1Byte()) > 0);
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));	
            }
        }

        /// <summary>
        /// INT2TYPE
        /// </summary>
        /// <returns></returns>
        public object ReadINT2TYPE(long tdsVersion) {
            try {
                // Older protocol versions send the two bytes big-endian; at TDS_VERSION_SQLSVR_70
                // and later they are little-endian. The cast to short keeps the sign, so 0xFFFF
                // becomes -1.
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return (short)Read2Bytes_BE();
                }
                else {
                    return (short)Read2Bytes_LE();
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// INT4TYPE
        /// </summary>
        /// <returns></returns>
        public object ReadINT4TYPE(long tdsVersion)
        {
            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    // The four bytes are read big-endian below version 7.0 and little-endian from
                    // 7.0 on, and the int is returned boxed.
                    return Read4Bytes_BE();
                }
                else {
                    return Read4Bytes_LE();
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));	
            }
        }

        /// <summary>
        /// DATETIM4TYPE
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>

        public object ReadDATETIM4TYPE(ColumnData column)
        {
            try {
                // Returns the 4 raw bytes unchanged. BinaryToDateTime4 turns them into a DateTime,
                // as ReadSSVARIANTTYPE does for type 58.
                return ReadBytes(4, column) as byte[];	
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// FLT4TYPE
        /// </summary>
        /// <returns></returns>
        public object ReadFLT4TYPE(long tdsVersion)
        {
            try {
                // A 4-byte float whose byte order follows the version check, in the same way as
                // the integer readers.
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return (Single)ReadFloat_BE();
                }
                else {
                    return (Single)ReadFloat_LE();
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e )));
            }
        }

        /// <summary>
        /// MONEYTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadMONEYTYPE(long tdsVersion)
        {
            // A fixed-size money value always takes the 8-byte branch of ReadMONEY, with no length
            // prefix on the wire.
            return ReadMONEY(tdsVersion, 8);
        }

        /// <summary>
        /// Returns the 8 raw bytes, holding a day count and a time part. BinaryToDateTime8 decodes
        /// them.
        /// </summary>
        public object ReadDATETIMETYPE(ColumnData column)
        {
            try {
                return ReadBytes(8, column) as byte[];	
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// FLT8TYPE
        /// </summary>
        /// <returns></returns>
        public object ReadFLT8TYPE(long tdsVersion)
        {
            try {
                // An 8-byte double whose byte order depends on the version.
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return (Double)ReadDouble_BE();
                }
                else {
                    return (Double)ReadDouble_LE();
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// A fixed 4-byte money value, scaled by 10000 in ReadMONEY.
        /// </summary>
        public object ReadMONEY4TYPE(long tdsVersion)
        {
            return ReadMONEY(tdsVersion, 4);
        }

        /// <summary>
        /// INT8TYPE
        /// </summary>
        /// <returns></returns>
        public object ReadINT8TYPE(long tdsVersion)
        {
            try {
                // Returns the 8-byte integer boxed as a long, big-endian below version 7.0.
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return Read8Bytes_BE();
                }
                else {
                    return Read8Bytes_LE();
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Reads the 1-byte length prefix and then hands it to the overload that checks the size.
        /// </summary>
        public byte[] ReadGUIDTYPE(ColumnData columnData)
        {
            int size = Read1Byte();
            return ReadGUIDTYPE(columnData, size) as byte[];	
        }
    
        /// <summary>
        /// Only two sizes are accepted: 0 means null and 16 is a full GUID. Any other size raises a
        /// TDSProtocolException, which the catch block rewraps as a plain Exception.
        /// </summary>
        public byte[] ReadGUIDTYPE(ColumnData columnData, int size)
        {
            try{
                if( size == 0 )
                {
                    return null;
                }
                else if( size == 16 ) {
                    return ReadBytes(size, columnData) as byte[];
                }
                
                throw new TDSProtocolException( 20, TDSErrors.GetErrInvalidLength( size, "ReadGUIDTYPE" ) );
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));	
            }
        }
    
        /// <summary>
        /// A nullable integer: the length prefix picks the width and the returned type. Sizes 1, 2,
        /// 4 and 8 give byte, short, int and long, size 0 gives null, and any other size fails.
        /// </summary>
        public object ReadINTNTYPE(long tdsVersion)
        {
            try {
                int size = Read1Byte();

                switch( size )
                {
                    case 0:
                        return null;
                    case 1:
                        return (byte)Read1Byte();
                    case 2:
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            return (short)Read2Bytes_BE();
                        }
                        else {
                            return (short)Read2Bytes_LE();
                        }
                    case 4:
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            return Read4Bytes_BE();
                        }
                        else {
                            return Read4Bytes_LE();
                        }
                    case 8:
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            return Read8Bytes_BE();
                        }
                        else {
                            return Read8Bytes_LE();
                        }
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "Size=" + size ));
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e )));
            }
        }
    
        /// <summary>
        /// Always ends in an exception, because this reader reports DECIMALTYPE as an unsupported
        /// type; ReadDECIMALNTYPE is the decimal path that works.
        /// </summary>
        public object ReadDECIMALTYPE()
        {
            try {
                throw new TDSProtocolException( 20, TDSErrors.GetErrNotSupportDataTypeName( "DECIMALTYPE" ));		
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Nullable bit: a prefix of 0 gives null, 1 reads one byte and tests its low bit, and
        /// anything else fails.
        /// </summary>
        public object ReadBITNTYPE()
        {
            try {
                int size = Read1Byte();

                switch( size )
                {
                    case 0:
                        return null;
                    case 1:
                        return ((Read1Byte() & 0x1) > 0);
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "Size=" + size ));
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e )));
            }
        }
    
        /// <summary>
        /// Reads the 1-byte total length, which includes the sign byte, and then passes it to the
        /// decoding overload.
        /// </summary>
        public object ReadDECIMALNTYPE(long tdsVersion, short precision, short scale)
        {
            int size = Read1Byte();
            return ReadDECIMALNTYPE(tdsVersion, size, precision, scale);
        }

        /// <summary>
        /// For version 7.0 and later, the size covers one sign byte plus 4, 8, 12 or 16 magnitude
        /// bytes read as little-endian 32-bit words, and a sign byte of 0 means negative. Example:
        /// size 5, sign 1, word 12345 and scale 2 give 123.45. Older versions use sign 1 for
        /// negative. This overload has no try block, so its exceptions reach the caller unwrapped.
        /// </summary>
        public object ReadDECIMALNTYPE(long tdsVersion, int size, short precision, short scale)
        { 
            int sign;
            int v;
            int w;
            int x;
            Decimal d;

            if( tdsVersion >= TDSProtocol.TDS_VERSION_SQLSVR_70 )
            {
                if( size == 0 )
                {
                    return null;
                }

                sign = Read1Byte();

                switch( size )
                {
                    case 5:
                        v = Read4Bytes_LE();
                        // The Decimal constructor takes the low, middle and high 32-bit words, a
                        // negative flag and the scale, so a 4-byte magnitude fills only the low
                        // word.
                        return new Decimal( v, 0, 0, (sign == 0) , (byte)scale  );
                    case 9:
                        v = Read4Bytes_LE();
                        w = Read4Bytes_LE();
                        return new Decimal( v, w, 0, (sign == 0) , (byte)scale  );
                    case 13:
                        v = Read4Bytes_LE();
                        w = Read4Bytes_LE();
                        x = Read4Bytes_LE();
                        return new Decimal( v , w , x , (sign == 0) , (byte)scale   );
                    case 17:
                        v = Read4Bytes_LE();
                        w = Read4Bytes_LE();
                        x = Read4Bytes_LE();
                        // A decimal holds only 96 bits, so a nonzero fourth word cannot be
                        // represented and the method throws OverflowException.
                        if( Read4Bytes_LE() != 0 )
                        {
                            throw new OverflowException();
                        }
                        return new Decimal( v , w , x , (sign == 0) , (byte)scale   );
                }
            }
            else {
                // The older layout has no fixed word sizes: a value starts with a sign byte (a
                // 2-byte sign field for size 6) followed by big-endian magnitude bytes.
                switch( size )
                {
                    case 0:
                        return null;
                    case 2:
                        sign = Read1Byte();
                        v = Read1Byte();
                        // In size 2, the single magnitude byte fills only the low word of the
                        // Decimal.
                        return new Decimal( v, 0, 0, (sign == 1) , (byte)scale  );
                    case 5:
                        sign = Read1Byte();
                        v = Read4Bytes_BE();
                        return new Decimal( v, 0, 0, (sign == 1) , (byte)scale  );
                    case 6:
                        sign = Read2Bytes_BE();
                        v = Read4Bytes_BE();
                        return new Decimal( v, 0, 0, (sign == 1) , (byte)scale  );
                    case 9:
                        sign = Read1Byte();
                        // Bytes2Decimal builds the magnitude from the 8 bytes and the scale, and
                        // the sign is applied afterwards by multiplying by -1.
                        d = Remote.Common.CoreReader.Bytes2Decimal( ReadBytes( 8 ), scale);
                        if( sign == 1 )
                        {
                            d = d * (-1);
                        }
                        return d;
                    default:
                        sign = Read1Byte();
                        // Any other size is handled as one sign byte followed by size - 1
                        // magnitude bytes. For example, size 17 reads 16 magnitude bytes.
                        d = Remote.Common.CoreReader.Bytes2Decimal( ReadBytes( size - 1 ), scale);
                        if( sign == 1 )
                        {
                            d = d * (-1);
                        }
                        return d;
                }
            }

            // Only reached when a version 7.0 or later value has a size other than 0, 5, 9, 13 or
            // 17.
            throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "Invalid precision or scale or data length. Precision=" + precision + ", Scale=" + scale + ", DataLen=" + size));
        }
    
        /// <summary>
        /// The length prefix chooses the type: 4 gives a Single, 8 gives a Double, 0 gives null,
        /// and any other size raises an error.
        /// </summary>
        public object ReadFLTNTYPE(long tdsVersion)
        {
            try {
                int size = Read1Byte();

                switch( size )
                {
                    case 0:
                        return null;
                    case 4:
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            return (Single)ReadFloat_BE();
                        }
                        else {
                            return (Single)ReadFloat_LE();
                        }
                    case 8:
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            return (Double)ReadDouble_BE();
                        }
                        else {
                            return (Double)ReadDouble_LE();
                        }
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "Size=" + size ));
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));	
            }
        }
    
        /// <summary>
        /// The nullable money form reads its own size byte, then shares ReadMONEY with the
        /// fixed-size forms.
        /// </summary>
        public object ReadMONEYNTYPE(long tdsVersion)
        {
            int size = Read1Byte();
            return ReadMONEY(tdsVersion, size);
        }
    
        /// <summary>
        /// Money is stored as an integer count of ten-thousandths. The 8-byte form sends the high
        /// 32 bits first and the low 32 bits second, and each half is masked to stay unsigned
        /// before the two are joined. Example: high 0 and low 12345 give 12345 / 10000 = 1.2345.
        /// </summary>
        private object ReadMONEY(long tdsVersion, int size)
        {
            try {
                switch( size )
                {
                    case 0:
                        return null;
                    case 8:
                        long l_4;
                        long l_8;
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            l_4 = Read4Bytes_BE() & 0xffffffffL;
                            l_8 = Read4Bytes_BE() & 0xffffffffL;
                        }
                        else {
                            l_4  = Read4Bytes_LE() & 0xffffffffL;
                            l_8 = Read4Bytes_LE() & 0xffffffffL;
                        }
                        // Shifting the high half left by 32 and OR-ing in the low half rebuilds
                        // the 64-bit value, and the decimal division then keeps all four
                        // fractional digits.
                        return Convert.ToDecimal( ( ( l_4<< 32) | l_8 ) )/10000;
                    case 4:
                        int value;
                        if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                        {
                            value = Read4Bytes_BE();
                        }
                        else {
                            value = Read4Bytes_LE();
                        }
                        // The 4-byte form is a signed int in ten-thousandths, so -50000 gives -5.
                        return Convert.ToDecimal( value )/10000;
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));		
            }

            // Sizes other than 0, 4 and 8 end here, outside the try block, so this
            // TDSProtocolException is not rewrapped.
            throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "MoneyN size=" + size ));
        }
    
        /// <summary>
        /// Nullable datetime: the length prefix chooses between 4 and 8 raw bytes, and 0 gives
        /// null. The bytes are returned undecoded.
        /// </summary>
        public object ReadDATETIMNTYPE(ColumnData column)
        {
            try {
                int size = Read1Byte();

                switch( size )
                {
                    case 0:
                        return null;
                    case 4:
                        return ReadBytes( 4, column) as byte[];
                    case 8:
                        return ReadBytes( 8, column) as byte[];
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "DateTimeN size=" + size ));
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Reads the 1-byte length, and ReadDATENTYPE(column, size) does the validation.
        /// </summary>
        public object ReadDATENTYPE(ColumnData column)
        {
            int size = Read1Byte();
            return ReadDATENTYPE(column, size);
        }

        /// <summary>
        /// Accepts the sizes 0, 3 and 4 only. At size 0, o stays null and the cast returns null.
        /// ReadSSVARIANTTYPE later tells 3-byte and 4-byte dates apart by the column span.
        /// </summary>
        public object ReadDATENTYPE(ColumnData column, int size)
        {
            object o=null;

            try {
                switch( size )
                {
                    case 0:
                        break;
                    case 3:
                        o = ReadBytes( 3, column);
                        break;
                    case 4:
                        o = ReadBytes( 4, column);  
                        break;
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "DateN size=" + size ));
                }

                return (byte[])o;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }
    
        /// <summary>
        /// Reads the length prefix and passes it on; the scale is used only in the error message.
        /// </summary>
        public object ReadTIMENTYPE(ColumnData column, short scale)
        {
            int size = Read1Byte();
            return ReadTIMENTYPE(column, size, scale);
        }

        /// <summary>
        /// A time value takes 3, 4 or 5 bytes. BinaryToTime picks its byte count from the scale,
        /// not from this size, so the two must agree. Example: scale 7 pairs with 5 bytes.
        /// </summary>
        public object ReadTIMENTYPE(ColumnData column, int size, short scale)
        {
            object o;

            try {
                switch( size )
                {
                    case 0:
                        o = null;
                        break;
                    case 3:
                        o   = ReadBytes( 3, column);
                        break;
                    case 4:
                        o   = ReadBytes( 4, column);
                        break;
                    case 5:
                        o = ReadBytes( 5, column);
                        break;
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "TimeN scale=" + scale + " size=" + size ));
                }

                return o as byte[];
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Any nonzero length is accepted and read raw; there is no check that the size is valid
        /// and no exception wrapping.
        /// </summary>
        public object ReadBIGTIMENTYPE(ColumnData column)
        {
            int size = Read1Byte();
            bool isnotnull = (size != 0);

            if( isnotnull )
            {
                return ReadBytes( size, column);
            }
            return null;
        }
    
        /// <summary>
        /// Same pattern as ReadBIGTIMENTYPE: a length of 0 means null, and any other length is read
        /// as that many raw bytes.
        /// </summary>
        public object ReadBIGDATETIMETYPE(ColumnData column)
        {
            int size = Read1Byte();
            bool isnotnull = (size != 0);

            if( isnotnull )
            {
                return ReadBytes( size, column);
            }
            return null;
        }

        /// <summary>
        /// Reads the length prefix; ReadDATETIME2NTYPE(column, size, scale) validates it.
        /// </summary>
        public object ReadDATETIME2NTYPE(ColumnData column, short scale)
        {
            int size = Read1Byte();
            return ReadDATETIME2NTYPE(column, size, scale);
        }

        /// <summary>
        /// DATETIME2NTYPE
        /// </summary>
        public object ReadDATETIME2NTYPE(ColumnData column, int size, short scale)
        {
            object o=null;

            try {
                switch( size )
                {
                    case 0:
                        break;
                    case 6:
                        o = ReadBytes( 6, column);
                        break;
                    case 7:
                        o = ReadBytes( 7, column);
                        break;
                    case 8:
                        o = ReadBytes( 8, column);
                        break;
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "Datetime2N scale=" + scale + " size=" + size ));
                }

                return (byte[])o;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));	
            }
        }

        /// <summary>
        /// Reads the length prefix, which includes the 2-byte time-zone offset at the end of the
        /// value.
        /// </summary>
        public object ReadDATETIMEOFFSETNTYPE(ColumnData column, short scale)
        {
            int length = Read1Byte();
            return ReadDATETIMEOFFSETNTYPE(column, length, scale);
        }

        /// <summary>
        /// DATETIMEOFFSETNTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadDATETIMEOFFSETNTYPE(ColumnData column, int length, short scale)
        {
            object o=null;
            int size;

            try {
                size = length - 2;

                switch( size )
                {
                    case -2:
                    case 0:
                        break;
                    case 6:
                        o = ReadBytes( 8, column);
                        break;
                    case 7:
                        o = ReadBytes( 9, column);
                        break;
                    case 8:
                        o = ReadBytes( 10, column);
                        break;
                    default:
                        throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "DateTimeOffsetN scale=" + scale + " size=" + size ));
                }

                return o as byte[];
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));	
            }
        }

        /// <summary>
        /// CHARTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadCHARTYPE(ColumnData column, long tdsVersion)
        {
            // Available only below version 7.0, where the length is a single byte; newer versions
            // are rejected.
            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return ReadBytes( Read1Byte(), column);
                }
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "CHARTYPE"));		
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }

        /// <summary>
        /// VARCHARTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadVARCHARTYPE(ColumnData column, long tdsVersion)
        {
            // Same old-protocol rule as CHARTYPE: a 1-byte length followed by that many bytes.
            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return ReadBytes( Read1Byte(), column);
                }
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "VARCHARTYPE version=" + tdsVersion));		
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Reads a 1-byte length and returns that many bytes. This read does not use a column, so
        /// no column span is recorded.
        /// </summary>
        public object ReadBINARYTYPE(long tdsVersion)
        {
            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return ReadBytes( Read1Byte() );
                }
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "BINARYTYPE" ));		
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));	
            }
        }
    
        /// <summary>
        /// Old-protocol varbinary, laid out like BINARYTYPE.
        /// </summary>
        public object ReadVARBINARYTYPE(long tdsVersion)
        {
            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    return ReadBytes( Read1Byte() );
                }
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "VARBINARYTYPE" ));                    
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// From SQL Server 2005 on, a declared length of 0xFFFF marks a chunked (PLP) value. In
        /// that case the method reads an 8-byte total, where all 0xFF bytes mean null, followed by
        /// chunks that each start with a 4-byte little-endian length, until a zero length ends the
        /// value. Otherwise it reads a 2-byte length, where 0xFFFF means null.
        /// </summary>
        public object ReadBIGVARBINTYPE(long tdsVersion, long length)
        {
            bool isplp;
            int len;

            try {
                if( tdsVersion >= TDSProtocol.TDS_VERSION_SQLSVR_2005 )
                {
                    isplp = ( length == 0xFFFF );
                }
                else {
                    isplp = false;
                }

                if( isplp ) {
                    // The 8-byte total goes into the shared scratch buffer. Its value is checked
                    // only for the all-0xFF null marker; the size of the result comes from the
                    // chunks.
                    byte[] nul = ReadBytes( 8, buffer);

                    if( nul[0] == 0xff && nul[1] == 0xff && nul[2] == 0xff && nul[3] == 0xff &&
                        nul[4] == 0xff && nul[5] == 0xff && nul[6] == 0xff && nul[7] == 0xff )
                    {
                        return null;
                    }

                    BytesWriter writer = new BytesWriter();
                    len = Read4Bytes_LE();
                    // Each chunk is appended to the writer. Example: chunk lengths 6, 4 and 0
                    // produce 10 bytes.
                    while( len != 0 )
                    {
                        writer.WriteBytes( ReadBytes( len));
                        len = Read4Bytes_LE();
                    }
                    return writer.GetBytes();
                }

                len = Read2Bytes_LE();

                if( len != 0xFFFF )
                {
                    return ReadBytes(len);
                }
                else {
                    return null;
                }
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }

        /// <summary>
        /// BIGVARCHRTYPE
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>

        public object ReadBIGVARCHRTYPE(ColumnData column)
        {
            int size;
            bool isnotnull;

            try {
                size = Read2Bytes_LE();
                isnotnull = (size != 0xFFFF);

                if( isnotnull ) {
                    return ReadBytes( size, column);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }

        /// <summary>
        /// BIGBINARYTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadBIGBINARYTYPE(long tdsVersion)
        {
            int size;
            bool isnotnull;

            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    size = Read4Bytes_BE();
                    return ReadBytes( size);
                }

                size = Read2Bytes_LE();
                isnotnull = (size != 0xFFFF);

                if( isnotnull ) {
                    return ReadBytes( size);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// BIGCHARTYPE
        /// Older protocol versions send a 4-byte size, newer ones a 2-byte size.
        /// </summary>
        public object ReadBIGCHARTYPE(long tdsVersion, ColumnData column)
        {		
            int size;
            bool isnotnull;

            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    size = Read4Bytes_BE();
                    return ReadBytes( size, column);
                }

                size = Read2Bytes_LE();
                isnotnull = (size != 0xFFFF);

                if( isnotnull ) {
                    return ReadBytes( size, column);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// A 2-byte little-endian byte length, where 0xFFFF means null. The length counts bytes,
        /// not characters.
        /// </summary>
        public object ReadNVARCHARTYPE(ColumnData column)
        {
            int size;
            bool isnotnull;

            try {
                size = Read2Bytes_LE();
                isnotnull = (size != 0xFFFF);

                if( isnotnull ) {
                    return ReadBytes( size, column);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Same framing as ReadNVARCHARTYPE.
        /// </summary>
        public object ReadNCHARTYPE(ColumnData column)
        {
            int size;
            bool isnotnull;

            try {
                size = Read2Bytes_LE();
                isnotnull = (size != 0xFFFF);

                if( isnotnull )
                {
                    return ReadBytes( size, column);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));		
            }
        }
    
        /// <summary>
        /// Always ends in an exception, because XML columns are reported as an unsupported type.
        /// </summary>
        public object ReadXMLTYPE()
        {
            try {
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "XMLTYPE" ));		
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// UDTTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadUDTTYPE()
        {
            try {
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "UDTTYPE" ));		
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }

        /// <summary>
        /// TEXTTYPE
        /// </summary>
        /// <returns></returns>
        public object ReadTEXTTYPE(long tdsVersion, ColumnData column)
        {
            int size;
            bool isnotnull;

            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    size = Read4Bytes_BE();
                    return ReadBytes( size, column);
                }

                size = Read4Bytes_LE();
                // The mask turns the int into its unsigned value, so a length of -1 (all bits set)
                // is recognised as the null marker.
                isnotnull = ( ( size & 0xFFFFFFFFL ) != 0xFFFFFFFFL );

                if( isnotnull )
                {
                    return ReadBytes( size, column);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }

        /// <summary>
        /// UNITEXTTYPE
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public object ReadUNITEXTTYPE(ColumnData column)
        {
            int size = Read4Bytes_BE();

            return ReadBytes(size, column) as byte[];
        }

        /// <summary>
        /// IMAGETYPE
        /// </summary>
        /// <returns></returns>
        public object ReadIMAGETYPE(long tdsVersion)
        {
            int size;
            bool isnotnull;

            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    size = Read4Bytes_BE();
                    return ReadBytes(size);
                }

                size = Read4Bytes_LE();
                isnotnull = ( ( size & 0xFFFFFFFFL ) != 0xFFFFFFFFL );

                if( isnotnull )
                {
                    return ReadBytes(size);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// A 4-byte little-endian length with no version branch. All-ones means null.
        /// </summary>
        public object ReadNTEXTTYPE(ColumnData column)
        {
            int size;
            bool isnotnull;

            try {
                size = Read4Bytes_LE();
                isnotnull = ( ( (long) size & 0xFFFFFFFFL ) != 0xFFFFFFFFL );

                if( isnotnull )
                {
                    return ReadBytes( size, column);
                }
                return null;
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }

        /// <summary>
        /// SQLVARIANT
        /// </summary>
        /// <returns></returns>

        public object ReadSSVARIANTTYPE(ColumnData column, long tdsVersion)
        {
            int length;
            int type;
            int propBytes;
            int propByte;
            object dt;
            TDS_COLLATION collation;

            try {
                // Versions below 7.0 are rejected; the message reuses the UDTTYPE name.
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "UDTTYPE" ));
                }

                length = Read4Bytes_LE();
                type = Read1Byte();
                propBytes = Read1Byte();

                switch( propBytes )
                {
                    case 0:
                        switch( type )
                        {
                            case 36:
                                return ReadGUIDTYPE( column, length - 1 - 1);
                            case 40:
                                // The date bytes are read using the length that remains after the
                                // type and property bytes. The column span then decides the
                                // decoding: a 4-byte span is decoded as a small datetime, and any
                                // other span as a 3-byte day count.
                                dt = ReadDATENTYPE( column, length - 1 - 1);
                                if( dt != null )
                                {
                                    if( column.end - column.start == 4 )
                                    {
                                        dt = BinaryToDateTime4( dt as byte[], column.start, tdsVersion);
                                    }
                                    else {
                                        dt = BinaryToDate( dt as byte[], column.start);
                                    }
                                }
                                return dt;
                            case 48:
                                // Fixed-size types have no length prefix inside a variant, so the
                                // plain readers are called directly.
                                return ReadINT1TYPE(tdsVersion);
                            case 50:
                                return ReadBITTYPE(tdsVersion);
                            case 52:
                                return ReadINT2TYPE(tdsVersion);
                            case 56:
                                return ReadINT4TYPE(tdsVersion);
                            case 58:
                                dt = ReadDATETIM4TYPE(column);
                                if( dt != null )
                                {
                                    dt = BinaryToDateTime4( dt as byte[], column.start, tdsVersion);
                                }
                                return dt;
                            case 59:
                                return ReadFLT4TYPE(tdsVersion);
                            case 60:
                                return ReadMONEYTYPE(tdsVersion);
                            case 61:
                                dt = ReadDATETIMETYPE(column);
                                if( dt != null )
                                {
                                    dt = BinaryToDateTime8( dt as byte[], column.start, tdsVersion);
                                }
                                return dt;
                            case 62:
                                return ReadFLT8TYPE(tdsVersion);
                            case 122:
                                return ReadMONEY4TYPE(tdsVersion);
                            case 127:
                                return ReadINT8TYPE(tdsVersion);
                        }
                        break;
                    case 1:
                        // The single property byte is the fractional-second scale. A third header
                        // byte is therefore subtracted from the length, and the scale is passed on
                        // to both the reader and the decoder.
                        propByte = Read1Byte();
                        switch( type )
                        {
                            case 41:
                                dt = ReadTIMENTYPE(column, length - 1 - 1 - 1, (short)propByte);
                                if( dt != null )
                                {
                                    dt = BinaryToTime( dt as byte[], column.start, (short)propByte);
                                }
                                return dt;
                            case 42:
                                dt = ReadDATETIME2NTYPE(column, length - 1 - 1 - 1, (short)propByte);
                                if( dt != null )
                                {
                                    // A timezone of -1 tells BinaryToDatetime2 to add no offset.
                                    dt = BinaryToDatetime2( dt as byte[], column.start, (short)propByte, -1);
                                }
                                return dt;
                            case 43:
                                dt = ReadDATETIMEOFFSETNTYPE(column, length - 1 - 1 - 1, (short)propByte);
                                if( dt != null )
                                {
                                    // The offset in minutes is taken from the last 2 bytes of the
                                    // value, at column.end - 2, and added to the date and time.
                                    dt = BinaryToDatetime2( dt as byte[], column.start, (short)propByte, Remote.Common.CoreReader._2Bytes2Int_LE( dt as byte[], column.end - 2 ));
                                }
                                return dt;
                        }
                        break;
                    case 2:
                        switch( type )
                        {
                            case 106:
                            case 108: {
                                // Two property bytes, precision and scale, come before the value,
                                // so four header bytes are removed from the length.
                                int precision = Read1Byte();
                                int scale = Read1Byte();
                                return ReadDECIMALNTYPE(tdsVersion, length - 1 - 1 - 1 - 1, (short)precision, (short)scale);
                            }
                            case 165:
                            case 173:
                                // For these types, the two property bytes are read and discarded,
                                // and the remaining length - 4 bytes are returned raw.
                                Read2Bytes_LE();
                                return ReadBytes( length - 1 - 1 - 2);
                        }
                        break;
                    case 7:
                        // Seven property bytes: a 5-byte collation read by ParseCOLLATION, then a
                        // 2-byte maximum length that is discarded. The string length is therefore
                        // the total minus 9. Example: a total of 19 leaves 10 bytes of text.
                        collation = TDSProtocol.ParseCOLLATION( this, tdsVersion);
                        Read2Bytes_LE();
                        switch( type )
                        {
                            case 167:
                            case 175:
                                // Character types are decoded with the charset from the collation,
                                // while Unicode types (231 and 239) are always decoded with
                                // TDSCharsets.Unicode.
                                return ReadString( length - 1 - 5 - 2 - 1, collation.GetCharset());
                            case 231:
                            case 239:
                                return ReadString( length - 1 - 5 - 2 - 1, TDSCharsets.Unicode);
                        }
                        break;
                }

                // Reached through the break statements when a known propBytes value comes with an
                // unlisted type code, or when propBytes has any other value.
                throw new TDSProtocolException( 1, TDSErrors.GetErrInvalidVariantType( type, propBytes ));
            }
            catch (Exception e) {
                throw new Exception(Utilities.GetExceptionMessage((e)));
            }
        }
    
        /// <summary>
        /// Reads a chunked value: an 8-byte total length, then chunks that each start with a 4-byte
        /// length, ending with a zero-length chunk. There is no try block, so errors reach the
        /// caller unwrapped.
        /// </summary>
        public byte[] ReadPLPTYPE()
        {
            ulong tdsPLPLen;
            byte[] bytes;
            byte[] tmparr;
            BytesWriter writer = null;
            long len;
            int index;

            // The raw 8 bytes come back as a signed long. Casting to ulong lets the all-ones value
            // be compared against the null and unknown-length markers.
            tdsPLPLen = (ulong)ReadULONGLONGLEN();

            if( tdsPLPLen == 0xFFFFFFFFFFFFFFFF )
            {
                return null;
            }

            // 0xFF...FE means the total length is not known in advance, so chunks are accepted up
            // to int.MaxValue bytes.
            bool unknownLen = ( tdsPLPLen == 0xFFFFFFFFFFFFFFFE );

            // A known total must fit in an int, because the result is a single byte array.
            if( !unknownLen && tdsPLPLen > (ulong)int.MaxValue )
            {
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "PLP length=" + tdsPLPLen ));
            }

            long limit = unknownLen ? int.MaxValue : (long)tdsPLPLen;
            writer = new BytesWriter();

            index = 0;
            len = ReadULONGLEN();

            while( len != 0 )
            {
                // Checked before reading, so a chunk that would push the total past the declared
                // or maximum length is never read. Example: a total of 10 with chunks 6 and 5
                // fails on the second chunk.
                if( index + len > limit )
                {
                    throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "PLP chunk length=" + len ));
                }

                tmparr = ReadBytes((int)len);
                writer.WriteBytes( tmparr);

                index += tmparr.Length;
                len = ReadULONGLEN();
            }

            bytes = writer.GetBytes();

            // When the total is known, the bytes received must match it exactly; a stream that
            // ends early raises an error.
            if( !unknownLen && bytes.Length != (int)tdsPLPLen )
            {
                throw new TDSProtocolException( 1, TDSErrors.GetErrNotSupportDataTypeName( "PLP length=" + tdsPLPLen + " received=" + bytes.Length ));
            }
            return bytes;
        }

        /// <summary>
        /// The helpers below read fixed-width little-endian fields. Their names give the field
        /// width, not a type conversion.
        /// </summary>
        public int ReadUSHORT()
        {
            return Read2Bytes_LE();
        }
        public int ReadLONG()
        {
            return Read4Bytes_LE();
        }
        /// <summary>
        /// Returns the int sign-extended to long, so 0xFFFFFFFF becomes -1. ReadULONGLEN masks the
        /// value instead.
        /// </summary>
        public long ReadULONG()
        {
            return Read4Bytes_LE();
        }
        public long ReadULONGLEN()
        {
            // The mask keeps the value unsigned: 0xFFFFFFFF becomes 4294967295, not -1.
            return ( 0x00000000ffffffffL & Read4Bytes_LE());
        }
        public long ReadLONGLONG()
        {
            return Read8Bytes_LE();
        }

        public long ReadULONGLONG()
        {
            return Read8Bytes_LE();
        }
        /// <summary>
        /// Returns the raw 8 bytes as a signed long; ReadPLPTYPE reinterprets the result as ulong.
        /// </summary>
        public long ReadULONGLONGLEN()
        {
            return Read8Bytes_LE();
        }
        public long ReadDWORD()
        {
            return Read4Bytes_LE();
        }

        public byte ReadBYTE()
        {
            return (byte)( 0xff & Read1Byte());
        }
        public int ReadBYTELEN()
        {
            return Read1Byte();
        }

        public String ReadB_VARCHAR()
        {
            // The prefix counts characters, and each UTF-16 character takes two bytes. Example: a
            // prefix of 5 reads 10 bytes.
            return (string)ReadString(ReadBYTELEN()*2, TDSCharsets.Unicode );
        }

        public String ReadUS_VARCHAR()
        {
            // Same as ReadB_VARCHAR, but with a 2-byte character count.
            return (string)ReadString(ReadUSHORT()*2, TDSCharsets.Unicode );
        }

        public byte[] ReadB_VARBYTE()
        {
            // The byte-length prefix counts bytes directly, so it is not doubled.
            return ReadBytes(ReadBYTELEN() ) as byte[];
        }

        public byte[] ReadUS_VARBYTE()
        {
            return ReadBytes(ReadUSHORT()) as byte[];
        }

        /// <summary>
        /// Reads a 3-byte little-endian day count and multiplies it by the ticks in a day. The
        /// count is therefore measured from tick zero, which is 0001-01-01, not from Base. Example:
        /// count 1 gives 0001-01-02.
        /// </summary>
        public DateTime BinaryToDate(byte[] raw, int offset)
        {
            long low;
            long mid;
            long high;
            long scale;

            try {
                low = 0xff & raw[offset];
                mid = 0xff00L & raw[offset+1] << 8;
                high = 0xff0000L & raw[offset+2] << 16;
                long count = (low | mid | high);
                scale = count*OneDay;
                return new DateTime( scale );
            }
            catch (Exception e) {
                // Errors are rethrown as a TDSProtocolException carrying the message.
                throw new TDSProtocolException( 0, Utilities.GetExceptionMessage(e) );
            }
        }

        /// <summary>
        /// The scale sets both the byte count and the unit. Scales 0 to 2 use 3 bytes, 3 to 4 use 4
        /// bytes, and 5 to 7 use 5 bytes, all little-endian. Each unit is 10^(7 - scale) ticks.
        /// Example: scale 3 and value 1500 give 15,000,000 ticks, which is 1.5 seconds.
        /// </summary>
        public TimeSpan BinaryToTime(byte[] time, int offset, short scale)
        {
            long low;
            long mid;
            long high;
            long highest;
            long secs;

            try {
                low = 0xff & time[offset];
                mid = 0xff00L & time[offset+1] << 8;
                high = 0xff0000L & time[offset+2] << 16;

                if( scale > 4 )
                {
                    highest = 0xff000000L & time[offset+3] << 24;
                    secs = low | mid | high | highest | ( 0xff00000000L & (long)time[offset+4] << 32 );
                }
                else if( scale > 2 )
                {
                    highest = 0xff000000L & time[offset+3] << 24;
                    secs = low | mid | high | highest;
                }
                else {
                    secs = low | mid | high;
                }

                // Math.Pow works in double, so the product is truncated back to whole ticks. At
                // scale 7 the factor is 1.
                secs = (long)(secs * Math.Pow( 10, 7-scale));
                return new TimeSpan( secs );
            }
            catch (Exception e) {
                throw new TDSProtocolException( 0, Utilities.GetExceptionMessage(e) );
            }
        }

        /// <summary>
        /// Bytes 0 to 1 hold the days since Base and bytes 2 to 3 hold the minutes in that day,
        /// big-endian before version 7.0. Minutes are turned into milliseconds and then ticks.
        /// Example: day 1 and minute 90 give 1900-01-02 01:30.
        /// </summary>
        public DateTime BinaryToDateTime4(byte[] raw, int offset, long tdsVersion)
        {
            int day;
            int time;
            Int64 ticks;

            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    day  = Remote.Common.CoreReader._2Bytes2Int_BE( raw, offset );
                    time = Remote.Common.CoreReader._2Bytes2Int_BE( raw, (offset+2))*60*1000;
                }
                else {
                    day  = Remote.Common.CoreReader._2Bytes2Int_LE( raw, offset );
                    time = Remote.Common.CoreReader._2Bytes2Int_LE( raw, (offset+2))*60*1000;
                }
                // Base / OneDay = 693595 days, which matches the day count from 0001-01-01 to
                // 1900-01-01, so day 0 is that date.
                ticks = Base + ( OneDay * day ) + ( time * 10000L );
                return new DateTime(ticks);
            }
            catch (Exception e) {
                throw new TDSProtocolException( 0, Utilities.GetExceptionMessage( e ));
            }
        }

        /// <summary>
        /// A 4-byte day count, then a 4-byte time in units of 1/300 second. (t * 10 + 1) / 3 turns
        /// units into milliseconds with rounding. Example: t = 300 gives 1000 ms, and t = 1 gives 3
        /// ms.
        /// </summary>
        public DateTime BinaryToDateTime8(byte[] raw, int offset, long tdsVersion)
        {
            int day;
            int time;
            Int64 ticks;

            try {
                if( tdsVersion < TDSProtocol.TDS_VERSION_SQLSVR_70 )
                {
                    day  = Remote.Common.CoreReader._4Bytes2Int_BE( raw, offset );
                    time = (((Remote.Common.CoreReader._4Bytes2Int_BE( raw, (offset+4))*10)+1)/3);
                }
                else {
                    day = Remote.Common.CoreReader._4Bytes2Int_LE( raw, offset );
                    time = (((Remote.Common.CoreReader._4Bytes2Int_LE( raw, (offset+4))*10)+1)/3);
                }
                // Milliseconds times 10000 gives ticks. A negative day count moves the result
                // before Base.
                ticks = Base + ( OneDay * day ) + ( time * 10000L );
                return new DateTime(ticks);
            }
            catch (Exception e) {
                throw new TDSProtocolException( 0, Utilities.GetExceptionMessage( e ));
            }
        }

        /// <summary>
        /// convert byte[] in TDS format to datetime in C# format
        /// </summary>
        /// <param name="datetime">time part followed by a 3-byte date part</param>
        /// <param name="offset">offset of datetime</param>
        /// <param name="scale">fractional second precision of the time part</param>
        /// <param name="timezone">offset from UTC in minutes, or -1 for none</param>
        /// <returns>datetime in C# format</returns>
        public DateTime BinaryToDatetime2(byte[] datetime, int offset, short scale, int timezone)
        {
            long low;
            long mid;
            long high;
            long highest;
            long secs;
            int dateOffset;

            try {
                // The time part comes first, and its width depends on the scale exactly as in
                // BinaryToTime. dateOffset records where the 3-byte date that follows begins.
                low = 0xff & datetime[offset];
                mid = 0xff00L & datetime[offset+1] << 8;
                high = 0xff0000L & datetime[offset+2] << 16;

                if( scale > 4 )
                {
                    highest = 0xff000000L & datetime[offset+3] << 24;
                    secs = low | mid | high | highest | ( 0xff00000000L & (long)datetime[offset+4] << 32 );
                    dateOffset = offset + 5;
                }
                else if( scale > 2 )
                {
                    highest = 0xff000000L & datetime[offset+3] << 24;
                    secs = low | mid | high | highest;
                    dateOffset = offset + 4;
                }
                else {
                    secs = low | mid | high;
                    dateOffset = offset + 3;
                }

                // Converts the time units to 100-nanosecond ticks; the extra factor of 100 is
                // divided out again on the next steps.
                secs = (long)(secs * Math.Pow( 10, 7-scale))*100;

                low = 0xff & datetime[dateOffset];
                mid = 0xff00L & datetime[dateOffset+1] << 8;
                high = 0xff0000L & datetime[dateOffset+2] << 16;
                long iday = low | mid | high;

                // The day count starts at tick zero (0001-01-01). When timezone is not -1, it is
                // cast to short and added in minutes. Example: 3 days, 1 second and a timezone of
                // 60 give 0001-01-04 01:00:01.
                secs = secs/100 + ( iday * OneDay) + ( timezone != -1 ?( (short) timezone * OneMin) : 0);
                return new DateTime(secs);
            }
            catch (Exception e) {
                throw new TDSProtocolException( 0, Utilities.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// Reads a 4-byte big-endian day count and adds 693595, which equals Base / OneDay. It then
        /// finds the year by counting back whole years, including their leap days, and walks the
        /// month table. Example: raw 0 gives totalDays 693595, 1899 full years, days 0, and so
        /// 1900-01-01.
        /// </summary>
        public DateTime BinaryToDateN(byte[] raw, int offset)
        {
            int totalDays;
            int years;
            int days;
            int i;
            int[] o;

            totalDays = Remote.Common.CoreReader._4Bytes2Int_BE( raw, offset) + 693595;
            // The first guess is one year too high. The loop below lowers years until the days
            // remaining after years full years, with their leap days, are no longer negative.
            years = totalDays / 365 + 1;
            days = -1;

            while( days < 0 )
            {
                years--;
                days = totalDays - (years * 365 + LeapDays(years));
            }

            // years counted the full years already passed, so the calendar year is one more.
            years = years + 1;
            i = 0;
            o = IsLeapYear(years) ? DaysInLeapMonth : DaysInMonth;

            // Subtracts whole months until the remainder fits in the current month. i becomes the
            // zero-based month and days the zero-based day.
            while( days >= o[i] )
            {
                days -= o[i];
                i++;
            }

            return new DateTime( years, i + 1, days + 1, 0, 0, 0 );
        }

        /// <summary>
        /// The 4-byte big-endian value is in 1/300 second: dividing by 300 gives seconds, by 18000
        /// minutes and by 1080000 hours. Any fraction of a second is dropped, and the date is fixed
        /// at 1970-01-01. Example: 1080000 gives 01:00:00.
        /// </summary>
        public DateTime BinaryToTimeN(byte[] raw, int offset)
        {
            int time;
            int hour;
            int min;
            int sec;

            time = Remote.Common.CoreReader._4Bytes2Int_BE( raw, offset);
            hour = time / 1080000;
            min = (time/18000)%60;
            sec = (time/300)%60;

            return new DateTime( 1970, 1, 1, hour, min, sec );
        }

        /// <summary>
        /// Reads an 8-byte big-endian microsecond count. Whole days, less 366, go through the same
        /// year and month walk as BinaryToDateN, and the remainder within the day gives the time
        /// down to milliseconds.
        /// </summary>
        public DateTime BinaryToBigDateTimeN(byte[] raw, int offset)
        {
            long time;
            int totalDays;
            int years;
            int days;
            int i;
            int[] o;
            int hours;
            int mins;
            int secs;
            int ms;

            time    = Remote.Common.CoreReader._8Bytes2Long_BE( raw, offset);
            // 86400000000 is the number of microseconds in a day, so this division counts whole
            // days.
            totalDays = (int) ( time / 86400000000L ) - 366;
            years = totalDays / 365 + 1;
            days = -1;

            while( days < 0 )
            {
                years--;
                days = totalDays - (years * 365 + LeapDays(years));
            }

            years = years + 1;
            i = 0;
            o = IsLeapYear(years) ? DaysInLeapMonth : DaysInMonth;

            while( days >= o[i] )
            {
                days -= o[i];
                i++;
            }

            // After the modulo, time holds the microseconds within the day. Hours, minutes and
            // seconds are split out with microsecond divisors, and the last step drops
            // sub-millisecond precision.
            time    %= 86400000000L;
            hours   = (int) ( time / 3600000000L );
            mins    = (int) ( ( time / 60000000 ) % 60 );
            secs    = (int) ( ( time / 1000000 ) % 60 );
            ms      = (int) ( time % 1000000 ) / 1000;

            return new DateTime( years, i + 1, days + 1, hours, mins, secs, ms);
        }

        /// <summary>
        /// Uses the same microsecond layout as BinaryToBigDateTimeN, keeping only the time of day.
        /// The date is fixed at 1970-01-01.
        /// </summary>
        public DateTime BinaryToBigTimeN(byte[] raw, int offset)
        {
            long time;
            int hours;
            int mins;
            int secs;
            int ms;

            time = Remote.Common.CoreReader._8Bytes2Long_BE( raw, offset) % 86400000000L;
            hours = (int)(time / 3600000000L);
            mins = (int)((time / 60000000) % 60);
            secs = (int)( ( time / 1000000 ) % 60);
            ms = (int)(time % 1000000) / 1000;

            return new DateTime( 1970, 1, 1, hours, mins, secs, ms);
        }

        /// <summary>
        /// Counts the leap years from 1 to year inclusive using the Gregorian rules. Example:
        /// LeapDays(1899) = 474 - 18 + 4 = 460.
        /// </summary>
        private int LeapDays(int year)
        {
            return ( (year / 4) - (year / 100) ) + (year / 400);
        }

        /// <summary>
        /// Gregorian rule: years divisible by 4 are leap years, except century years not divisible
        /// by 400. So 2000 is a leap year and 1900 is not.
        /// </summary>
        private bool IsLeapYear(int year)
        {
            return ( year % 4 == 0 && year % 100 != 0 ) || year % 400 == 0;
        }

        /// <summary>
        /// convert byte array to GUID
        /// </summary>

        public Guid BinaryToUUID(byte[] bytes, int offset)
        {
            // The first 4 bytes are read as a little-endian int and the next two pairs as
            // little-endian shorts; the last 8 bytes are passed through in order. This matches the
            // byte layout that Guid uses. The array must hold 16 bytes starting at offset.
            return new Guid( (int)(0xff000000L & bytes[offset+3] << 24 |
                    0xff0000 & bytes[offset+2] << 16 | 0xff00 & bytes[offset+1] << 8 |
                    0xff & bytes[offset]),
                    (short)(0xff00 & bytes[offset+5] << 8 | 0xff & bytes[offset+4]),
                    (short)(0xff00 & bytes[offset+7] << 8 | 0xff & bytes[offset+6]),
                    bytes[offset+8], bytes[offset+9], bytes[offset+10], bytes[offset+11],
                    bytes[offset+12], bytes[offset+13], bytes[offset+14], bytes[offset+15] );
        }
    }
}
