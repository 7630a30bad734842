/*
 * Binds the entry points of the native library named in each DllImport and wraps the ones that
 * take or return text or nullable values. Outgoing strings become UTF-8, zero-terminated buffers
 * on the unmanaged heap, which are freed in finally blocks once the call returns. Strings coming
 * back are read either up to a zero byte or by an explicit length. Value getters pass a packed
 * struct by reference, check the returned status with ThrowOnError, and return the boxed value or
 * null. LoadLibrary forces the library to load by asking for an error message and turns a load
 * failure into an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Errors {
    internal class OciNative {
        /// <summary>
        /// Set after the first successful LoadLibrary; later calls return null without calling into
        /// the library.
        /// </summary>
        private static Boolean libraryLoaded = false;

        /// <summary>
        /// Most imports take text as IntPtr, so the wrappers below control the UTF-8 encoding and
        /// the freeing of each buffer; Int32 and floating-point arguments are passed straight
        /// through.
        /// </summary>
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetError")]
        public static extern IntPtr GetError(Int32 p0);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "OpenConnection")]
        public static extern Int32 OpenConnection(IntPtr p0, IntPtr p1, IntPtr p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetIntSessionProperty")]
        public static extern Int32 SetIntSessionProperty(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "CloseConnection")]
        public static extern Int32 CloseConnection(Int32 p0);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "ExecuteQuery")]
        public static extern Int64 ExecuteQuery(Int32 p0, IntPtr p1, Boolean p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "PrepareQuery")]
        public static extern Int64 PrepareQuery(Int32 p0, IntPtr p1, Boolean p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "ExecuteIteration")]
        public static extern Int32 ExecuteIteration(Int32 p0, Int32 p1);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetMaxParSize")]
        public static extern Int32 SetMaxParSize(Int32 p0, Int32 p1, Int32 p2, Int32 p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetMaxIterations")]
        public static extern Int32 SetMaxIterations(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "AddIteration")]
        public static extern Int32 AddIteration(Int32 p0, Int32 p1);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "NextRow")]
        public static extern Int32 NextRow(Int32 p0, Int32 p1);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetNull")]
        public static extern Int32 SetNull(Int32 p0, Int32 p1, Int32 p2, Int32 p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetString")]
        public static extern Int32 SetString(Int32 p0, Int32 p1, Int32 p2, IntPtr p3, Boolean p4);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetInt")]
        public static extern Int32 SetInt(Int32 p0, Int32 p1, Int32 p2, Int32 p3, Boolean p4);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetFloat")]
        public static extern Int32 SetFloat(Int32 p0, Int32 p1, Int32 p2, Single p3, Boolean p4);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetDouble")]
        public static extern Int32 SetDouble(Int32 p0, Int32 p1, Int32 p2, Double p3, Boolean p4);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "SetTimestamp")]
        public static extern Int32 SetTimestamp(Int32 p0, Int32 p1, Int32 p2, Int32 p3, Int32 p4, Int32 p5, Int32 p6, Int32 p7, Int32 p8, Int32 p9, Int32 p10, Int32 p11, Boolean p12);
        /// <summary>
        /// Unlike the other text-taking imports, this one takes String parameters directly. The
        /// default marshaller converts them with its default character set, not as UTF-8 through
        /// StringToPtr.
        /// </summary>
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetMetaData")]
        public static extern Int32 GetMetaData(Int32 p0, Int32 p1, String p2, String p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnsCount")]
        public static extern Int32 GetColumnsCount(Int32 p0, Int32 p1);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnName")]
        public static extern IntPtr GetColumnName(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnType")]
        public static extern Int32 GetColumnType(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnTypeName")]
        public static extern IntPtr GetColumnTypeName(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnSize")]
        public static extern Int32 GetColumnSize(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnScale")]
        public static extern Int32 GetColumnScale(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnPrecision")]
        public static extern Int32 GetColumnPrecision(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnIsAutoincremented")]
        public static extern Int32 GetColumnIsAutoincremented(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnIsReadOnly")]
        public static extern Int32 GetColumnIsReadOnly(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnIsDbGenerated")]
        public static extern Int32 GetColumnIsDbGenerated(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetColumnIsNullable")]
        public static extern Int32 GetColumnIsNullable(Int32 p0, Int32 p1, Int32 p2);
        /// <summary>
        /// GetString and GetByteArray both fill a StringValue with a pointer and a length; the
        /// wrappers decide whether to decode the data as UTF-8 or copy the raw bytes.
        /// </summary>
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetString")]
        public static extern Int32 GetString(Int32 p0, Int32 p1, Int32 p2, ref StringValue p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetByteArray")]
        public static extern Int32 GetByteArray(Int32 p0, Int32 p1, Int32 p2, ref StringValue p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetInteger")]
        public static extern Int32 GetInteger(Int32 p0, Int32 p1, Int32 p2, ref IntegerValue p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetDouble")]
        public static extern Int32 GetDouble(Int32 p0, Int32 p1, Int32 p2, ref DoubleValue p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "GetFloat")]
        public static extern Int32 GetFloat(Int32 p0, Int32 p1, Int32 p2, ref FloatValue p3);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "StreamParameterToLob")]
        public static extern Int32 StreamParameterToLob(Int32 p0, Int32 p1, Int32 p2, Int32 p3, Byte[] p4, Int32 p5);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "StreamParameterToLobLast")]
        public static extern Int32 StreamParameterToLobLast(Int32 p0, Int32 p1, Int32 p2);
        [DllImport("System.Data.CData.OracleOCIw.dll", EntryPoint = "CloseQuery")]
        public static extern Int32 CloseQuery(Int32 p0, Int32 p1);

        /// <summary>
        /// Pack = 1 removes padding, so the layout is a one-byte IsNull, a four-byte Status, then
        /// the value with no alignment gap, and the native side must use the same byte layout.
        /// IsNull is marshalled as U1 to keep it at one byte instead of the four-byte default for
        /// Boolean.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FloatValue {
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsNull;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 Status;
            public Single Value;
        }

        /// <summary>
        /// Same packed layout, but the second field is the byte count of the data at Pointer.
        /// GetStringValue and GetByteArrayValue read by that count rather than up to a zero byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StringValue {
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsNull;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 Length;
            public IntPtr Pointer;
        }

        /// <summary>
        /// Same packed layout as FloatValue, with an eight-byte Double after the status.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DoubleValue {
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsNull;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 Status;
            public Double Value;
        }

        /// <summary>
        /// Same packed layout, with a four-byte Int32 value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IntegerValue {
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsNull;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 Status;
            public Int32 Value;
        }

        /// <summary>
        /// Reads one byte at a time until a zero byte, then decodes the bytes as UTF-8, so
        /// multibyte characters do not depend on the system's ANSI code page. The memory behind the
        /// pointer is only read, not freed.
        /// </summary>
        private static String PtrToString(IntPtr pointer) {
            List<Byte> bytes = new List<Byte>();
            Int32 offset = 0;
            while (true) {
                Byte value = Marshal.ReadByte(pointer, offset++);
                if (value == 0) {
                    break;
                }

                bytes.Add(value);
            }

            String result = Encoding.UTF8.GetString(bytes.ToArray());
            return result;
        }

        /// <summary>
        /// Decodes exactly length bytes as UTF-8, so zero bytes inside the data are kept; a
        /// negative length gives an empty string through PtrToBytes.
        /// </summary>
        private static String PtrToString(IntPtr pointer, Int32 length) {
            String result = Encoding.UTF8.GetString(PtrToBytes(pointer, length));
            return result;
        }

        /// <summary>
        /// A negative length returns an empty array without touching the pointer; a length of 0
        /// also gives an empty array.
        /// </summary>
        private static Byte[] PtrToBytes(IntPtr pointer, Int32 length) {
            Byte[] bytes, result;
            if (length < 0) {
                result = new Byte[0];
            } else {
                bytes = new Byte[length];
                Marshal.Copy(pointer, bytes, 0, length);
                result = bytes;
            }

            return result;
        }

        /// <summary>
        /// Returns IntPtr.Zero for null. Otherwise it allocates the UTF-8 byte count plus one on
        /// the unmanaged heap and writes a terminating zero: "é" is 2 bytes and takes 3. The caller
        /// owns the block and releases it with FreePtr.
        /// </summary>
        private static IntPtr StringToPtr(String value) {
            IntPtr pointer, result;
            if (value == null) {
                result = IntPtr.Zero;
            } else {
                Byte[] bytes = Encoding.UTF8.GetBytes(value);
                pointer = Marshal.AllocHGlobal(bytes.Length + 1);
                for (Int32 index = 0; index < bytes.Length; index++) {
                    Marshal.WriteByte(pointer, index, bytes[index]);
                }

                Marshal.WriteByte(pointer, bytes.Length, (Byte) 0);
                result = pointer;
            }

            return result;
        }

        /// <summary>
        /// Does nothing for IntPtr.Zero, which lets the finally blocks pass pointers that were
        /// never allocated or that came from a null string.
        /// </summary>
        private static void FreePtr(IntPtr pointer) {
            if (pointer != IntPtr.Zero) {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Asks the library for the text of a status code and decodes it up to the zero byte; the
        /// returned pointer is not freed here.
        /// </summary>
        public static String GetErrorMessage(Int32 code) {
            IntPtr pointer = GetError(code);
            String message = PtrToString(pointer);
            return message;
        }

        /// <summary>
        /// Each buffer has its own try/finally, so if encoding a later argument or the native call
        /// throws, the buffers already allocated are still freed, innermost first. A null argument
        /// goes to the library as a zero pointer. The native result is returned without a
        /// ThrowOnError check.
        /// </summary>
        public static Int32 OpenConnectionByName(String user, String password, String dataSource) {
            IntPtr userPointer = IntPtr.Zero;
            IntPtr passwordPointer = IntPtr.Zero;
            IntPtr dataSourcePointer = IntPtr.Zero;
            Int32 result;
            try {
                userPointer = StringToPtr(user);
                try {
                    passwordPointer = StringToPtr(password);
                    try {
                        dataSourcePointer = StringToPtr(dataSource);
                        result = OpenConnection(userPointer, passwordPointer, dataSourcePointer);
                    } finally {
                        FreePtr(dataSourcePointer);
                    }
                } finally {
                    FreePtr(passwordPointer);
                }
            } finally {
                FreePtr(userPointer);
            }

            return result;
        }

        /// <summary>
        /// The query buffer exists only for the duration of the call and is freed whether
        /// ExecuteQuery returns or throws. The 64-bit result is returned unchecked.
        /// </summary>
        public static Int64 ExecuteQueryText(Int32 connection, String query, Boolean option) {
            IntPtr pointer = IntPtr.Zero;
            try {
                pointer = StringToPtr(query);
                Int64 result = ExecuteQuery(connection, pointer, option);
                return result;
            } finally {
                FreePtr(pointer);
            }
        }

        /// <summary>
        /// Same buffer handling as ExecuteQueryText, calling PrepareQuery instead.
        /// </summary>
        public static Int64 PrepareQueryText(Int32 connection, String query, Boolean option) {
            IntPtr pointer = IntPtr.Zero;
            try {
                pointer = StringToPtr(query);
                Int64 result = PrepareQuery(connection, pointer, option);
                return result;
            } finally {
                FreePtr(pointer);
            }
        }

        /// <summary>
        /// The value buffer is freed right after SetString returns, and a null value is sent as a
        /// zero pointer. The status is returned unchecked.
        /// </summary>
        public static Int32 SetStringParameter(Int32 connection, Int32 query, Int32 index, String value, Boolean option) {
            IntPtr pointer = IntPtr.Zero;
            try {
                pointer = StringToPtr(value);
                Int32 result = SetString(connection, query, index, pointer, option);
                return result;
            } finally {
                FreePtr(pointer);
            }
        }

        /// <summary>
        /// The name pointer comes from the library and is read up to its zero byte without being
        /// freed; the same holds for the type name below.
        /// </summary>
        public static String GetColumnNameString(Int32 connection, Int32 query, Int32 column) {
            String result = PtrToString(GetColumnName(connection, query, column));
            return result;
        }

        public static String GetColumnTypeNameString(Int32 connection, Int32 query, Int32 column) {
            String result = PtrToString(GetColumnTypeName(connection, query, column));
            return result;
        }

        /// <summary>
        /// The status is checked with connection-loss detection off, so any negative status becomes
        /// a plain Exception. A null column gives null; otherwise Length bytes at Pointer are
        /// decoded as UTF-8.
        /// </summary>
        public static String GetStringValue(Int32 connection, Int32 query, Int32 column) {
            StringValue value;
            value = new StringValue();
            Int32 status = GetString(connection, query, column, ref value);
            ThrowOnError(status, false);
            String result = (value.IsNull) ? null : PtrToString(value.Pointer, value.Length);
            return result;
        }

        /// <summary>
        /// Works like GetStringValue but copies the raw bytes; a negative Length gives an empty
        /// array rather than null.
        /// </summary>
        public static Byte[] GetByteArrayValue(Int32 connection, Int32 query, Int32 column) {
            StringValue value;
            value = new StringValue();
            Int32 status = GetByteArray(connection, query, column, ref value);
            ThrowOnError(status, false);
            Byte[] result = (value.IsNull) ? null : PtrToBytes(value.Pointer, value.Length);
            return result;
        }

        /// <summary>
        /// Returns the Int32 boxed as Object, or null when the struct's IsNull is set, so callers
        /// can tell a database null from zero.
        /// </summary>
        public static Object GetIntegerValue(Int32 connection, Int32 query, Int32 column) {
            IntegerValue value;
            value = new IntegerValue();
            Int32 status = GetInteger(connection, query, column, ref value);
            ThrowOnError(status, false);
            Object result = (value.IsNull) ? null : (Object) value.Value;
            return result;
        }

        /// <summary>
        /// Same pattern as GetIntegerValue with a Double.
        /// </summary>
        public static Object GetDoubleValue(Int32 connection, Int32 query, Int32 column) {
            DoubleValue value;
            value = new DoubleValue();
            Int32 status = GetDouble(connection, query, column, ref value);
            ThrowOnError(status, false);
            Object result = (value.IsNull) ? null : (Object) value.Value;
            return result;
        }

        /// <summary>
        /// Same pattern as GetIntegerValue with a Single.
        /// </summary>
        public static Object GetFloatValue(Int32 connection, Int32 query, Int32 column) {
            FloatValue value;
            value = new FloatValue();
            Int32 status = GetFloat(connection, query, column, ref value);
            ThrowOnError(status, false);
            Object result = (value.IsNull) ? null : (Object) value.Value;
            return result;
        }

        /// <summary>
        /// The first call makes the runtime load the library by calling GetError with -1. If that
        /// throws, for example with DllNotFoundException when the file is missing, it is rethrown
        /// as an Exception naming the library file and carrying the original message. On success
        /// the flag is set and the text for -1 is returned.
        /// </summary>
        public static String LoadLibrary(String path) {
            String message, result;
            if (libraryLoaded) {
                result = null;
            } else {
                message = null;
                try {
                    message = GetErrorMessage(-1);
                } catch(System.Exception ex) {
                    throw new System.Exception("Cannot find library file: System.Data.CData.OracleOCIw.dll[" + ex.Message + "]");
                }

                libraryLoaded = true;
                result = message;
            }

            return result;
        }

        /// <summary>
        /// Only negative statuses are errors; zero and positive values return silently. A null or
        /// empty message is replaced by a fixed text. When checkConnection is true and the message
        /// starts with one of the five listed ORA- prefixes, OciException is thrown so callers can
        /// single out that group. Every other error throws a plain Exception carrying the message.
        /// </summary>
        public static void ThrowOnError(Int32 status, Boolean checkConnection) {
            String message;
            if (status < 0) {
                message = GetErrorMessage(status);
                if (message == null || message.Length == 0) {
                    message = "Not identified error";
                }

                Boolean connectionLost = checkConnection && (message.StartsWith("ORA-02396") || message.StartsWith("ORA-03114") || message.StartsWith("ORA-03113") || message.StartsWith("ORA-01012") || message.StartsWith("ORA-02399"));
                if (connectionLost) {
                    throw new OciException(message);
                }

                throw new System.Exception(message);
            }
        }
    }
}
