/*
 * Wraps Win32 and Windows CE native calls for memory copying, file-time conversion, error text and
 * OS version lookup. Each wrapper checks Environment.OSVersion.Platform on every call, using
 * kernel32.dll on Win32NT and coredll.dll on WinCE, and throws SystemException carrying the OS
 * version text on any other platform. FormatFileTime chains ConvertFileTimeToLocal and
 * ConvertFileTimeToSystemTime, then looks up a month name in MonthNames, which the static
 * constructor fills before any member runs. GetLastErrorMessage pairs GetLastErrorCode with
 * FormatSystemMessage and frees the returned buffer with the matching LocalFree, while
 * GetWindowsVersion packs major and minor version into one int.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DataAccess
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed partial class NativeMethods
    {
        /// <summary>
        /// Thirteen entries filled by the static constructor; FormatFileTime indexes it with
        /// SystemTime.Month directly, so months 1 to 12 map to entries 1 to 12 without subtracting
        /// one.
        /// </summary>
        private static string[] MonthNames;

        /// <summary>
        /// LoadLibrary, GetProcAddress and FreeLibrary are bound to kernel32.dll only and have no
        /// Windows CE counterpart; GetWindowsVersion uses them after it has rejected every platform
        /// but Win32NT.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// Private; callers go through CopyMemory, which picks this import on Win32NT and a managed
        /// byte loop on WinCE.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private unsafe static extern int RtlMoveMemory(byte* destination, byte* source, int count);

        [DllImport("kernel32.dll", EntryPoint = "FileTimeToLocalFileTime")]
        private unsafe static extern bool FileTimeToLocalFileTime(Dimensions* fileTime, Dimensions* localFileTime);

        /// <summary>
        /// Each coredll.dll import with a Ce suffix is the Windows CE counterpart of the
        /// kernel32.dll import just above it, with the same entry point and signature; the Convert,
        /// Get and Format wrappers choose between each pair.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "FileTimeToLocalFileTime")]
        private unsafe static extern bool FileTimeToLocalFileTimeCe(Dimensions* fileTime, Dimensions* localFileTime);

        [DllImport("kernel32.dll", EntryPoint = "FileTimeToSystemTime")]
        private unsafe static extern bool FileTimeToSystemTime(Dimensions* fileTime, SystemTime* systemTime);

        [DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime")]
        private unsafe static extern bool FileTimeToSystemTimeCe(Dimensions* fileTime, SystemTime* systemTime);

        [DllImport("kernel32.dll", EntryPoint = "SystemTimeToFileTime")]
        private static extern bool SystemTimeToFileTime(ref SystemTime systemTime, ref Dimensions fileTime);

        [DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime")]
        private static extern bool SystemTimeToFileTimeCe(ref SystemTime systemTime, ref Dimensions fileTime);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        [DllImport("coredll.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastErrorCe();

        /// <summary>
        /// CharSet.Auto lets the marshaller pick the Unicode or ANSI entry point, which matches the
        /// Marshal.PtrToStringAuto call that reads the buffer in GetLastErrorMessage.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, ref IntPtr buffer, int size, IntPtr arguments);

        [DllImport("coredll.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int FormatMessageCe(int flags, IntPtr source, int messageId, int languageId, ref IntPtr buffer, int size, IntPtr arguments);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree")]
        private static extern IntPtr LocalFree(IntPtr memory);

        [DllImport("coredll.dll", EntryPoint = "LocalFree")]
        private static extern IntPtr LocalFreeCe(IntPtr memory);

        /// <summary>
        /// Unlike the other Win32 imports this one is internal and has no coredll.dll twin;
        /// GetWindowsVersion calls it directly after setting Size.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        internal static extern bool GetVersionEx(ref OsVersionInfoEx versionInfo);

        /// <summary>
        /// Treats fileTime as UTC, converts it to local time and then to calendar fields, and fills
        /// format with {0} year, {1} month name, {2} day, {3} hour, {4} minute and {5} second. Each
        /// failed conversion returns its own fixed text instead of throwing, although the dispatch
        /// helpers still throw on an unsupported platform.
        /// </summary>
        internal static unsafe string FormatFileTime(Dimensions fileTime, string format)
        {
            SystemTime systemTime = default(SystemTime);
            Dimensions localFileTime;
            // Taking the address of the by-value parameter and of the locals needs no pinning
            // because they live on the stack.
            if (!ConvertFileTimeToLocal(&fileTime, &localFileTime))
            {
                return ResponseParser.DecodeStringAlternate(0, 333513042, 'Ø');
            }
            if (!ConvertFileTimeToSystemTime(&localFileTime, &systemTime))
            {
                return ResponseParser.DecodeStringAlternate(6, 333513044, '1');
            }
            // A Month of 3 selects MonthNames[3]; there is no bounds check, so this depends on the
            // native conversion returning a month from 1 to 12.
            return string.Format(format, systemTime.Year, MonthNames[(int)systemTime.Month], systemTime.Day, systemTime.Hour, systemTime.Minute, systemTime.Second);
        }

        /// <summary>
        /// Copies count bytes from source to destination, on Win32NT through RtlMoveMemory and on
        /// WinCE through a forward byte loop that returns 0; any other platform throws. A count of
        /// zero or less makes the loop copy nothing.
        /// </summary>
        internal static unsafe int CopyMemory(byte* destination, byte* source, int count)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return RtlMoveMemory(destination, source, count);
            }
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                string message = string.Format(TDS.Core.TDS_Token.DecodeCachedString(typeof(EntryList), 0, 1094143518), Environment.OSVersion.ToString());
                throw new SystemException(message);
            }
            for (int i = 0; i < count; i++)
            {
                destination[i] = source[i];
            }
            return 0;
        }

        /// <summary>
        /// Returns the native success flag; when it is false localFileTime holds nothing usable, so
        /// callers must check the result before reading the output.
        /// </summary>
        internal static unsafe bool ConvertFileTimeToLocal(Dimensions* fileTime, Dimensions* localFileTime)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return FileTimeToLocalFileTime(fileTime, localFileTime);
            }
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                string message = string.Format(StringResolver.DecodeString(7L, null, 994084468, 2), Environment.OSVersion.ToString());
                throw new SystemException(message);
            }
            return FileTimeToLocalFileTimeCe(fileTime, localFileTime);
        }

        /// <summary>
        /// Same dispatch as ConvertFileTimeToLocal; the systemTime fields are only meaningful when
        /// true is returned.
        /// </summary>
        internal static unsafe bool ConvertFileTimeToSystemTime(Dimensions* fileTime, SystemTime* systemTime)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return FileTimeToSystemTime(fileTime, systemTime);
            }
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                string message = string.Format(MelmeTro.Formatters.toitalic.DecodeString(991501803, '`', 8), Environment.OSVersion.ToString());
                throw new SystemException(message);
            }
            return FileTimeToSystemTimeCe(fileTime, systemTime);
        }

        /// <summary>
        /// Converts in the reverse direction, passing both structs by ref so the native call writes
        /// fileTime in place; false means the API rejected the fields in systemTime.
        /// </summary>
        internal static bool ConvertSystemTimeToFileTime(ref SystemTime systemTime, ref Dimensions fileTime)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return SystemTimeToFileTime(ref systemTime, ref fileTime);
            }
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                string message = string.Format(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxSync), 8, 1094143957), Environment.OSVersion.ToString());
                throw new SystemException(message);
            }
            return SystemTimeToFileTimeCe(ref systemTime, ref fileTime);
        }

        /// <summary>
        /// Reads the calling thread's last native error code from the platform's library, so it has
        /// to run right after the failing native call, before anything else can reset that code.
        /// </summary>
        internal static int GetLastErrorCode()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return GetLastError();
            }
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                throw new SystemException(string.Format(nsoftware.IPWorks.ECertMgr.DecodeString(8, 1, 675248523), Environment.OSVersion.ToString()));
            }
            return GetLastErrorCe();
        }

        /// <summary>
        /// Private dispatcher used only by GetLastErrorMessage, which ignores the returned
        /// character count and checks the buffer pointer instead.
        /// </summary>
        private static int FormatSystemMessage(int flags, IntPtr source, int messageId, int languageId, ref IntPtr buffer, int size, IntPtr arguments)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return FormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
            }
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                string message = string.Format(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'î', 278950397), Environment.OSVersion.ToString());
                throw new SystemException(message);
            }
            return FormatMessageCe(flags, source, messageId, languageId, ref buffer, size, arguments);
        }

        /// <summary>
        /// Turns the current last error code into system message text, falling back to a fixed
        /// string when no buffer comes back.
        /// </summary>
        internal static string GetLastErrorMessage()
        {
            // 4864 is 0x1300, combining FORMAT_MESSAGE_FROM_SYSTEM, ALLOCATE_BUFFER and
            // IGNORE_INSERTS, so the system allocates the buffer itself; that is why size is 0 and
            // the buffer is freed afterwards.
            int flags = 4864;
            string text = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0098');
            IntPtr buffer = IntPtr.Zero;
            // GetLastErrorCode is evaluated as an argument before FormatSystemMessage runs, so the
            // code read is the one left by the caller's earlier native call.
            FormatSystemMessage(flags, IntPtr.Zero, GetLastErrorCode(), 0, ref buffer, 0, IntPtr.Zero);
            if (buffer != IntPtr.Zero)
            {
                text = Marshal.PtrToStringAuto(buffer);
                // The buffer is freed by the LocalFree of the library that allocated it; the else
                // branch means WinCE, because FormatSystemMessage would already have thrown on any
                // third platform.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    LocalFree(buffer);
                }
                else
                {
                    LocalFreeCe(buffer);
                }
            }
            return text;
        }

        /// <summary>
        /// Returns the OS version with major in the high 16 bits and minor in the low 16 bits, so
        /// 6.1 gives 0x00060001 = 393217 and 10.0 gives 0x000A0000 = 655360. It first tries a
        /// function looked up in a dynamically loaded library and falls back to GetVersionEx;
        /// platforms other than Win32NT throw at once.
        /// </summary>
        internal static int GetWindowsVersion()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                string message = string.Format(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'F', 278950399), Environment.OSVersion.ToString());
                throw new SystemException(message);
            }
            try
            {
                IntPtr library = LoadLibrary(ReturnValueCommand.DecodeTableEntry(1079321740, 3, 5, 14L));
                if (library != IntPtr.Zero)
                {
                    IntPtr procAddress = GetProcAddress(library, nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675248585));
                    if (procAddress != IntPtr.Zero)
                    {
                        VersionQueryCallback callback = (VersionQueryCallback)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(VersionQueryCallback));
                        OsVersionInfo versionInfo = default(OsVersionInfo);
                        // A null delegate or a nonzero return from the callback leaves this block
                        // and falls through to the GetVersionEx path below.
                        if (callback != null && callback(ref versionInfo) == 0)
                        {
                            return (versionInfo.MajorVersion << 16) | (versionInfo.MinorVersion & 0xFFFF);
                        }
                    }
                    FreeLibrary(library);
                }
            }
            catch (Exception)
            {
            }
            // Reached when the library or function is missing, the callback fails, or the empty
            // catch swallowed an exception. Size must be set before the call because GetVersionEx
            // reads it to learn which structure layout it was given.
            OsVersionInfoEx versionInfoEx = default(OsVersionInfoEx);
            versionInfoEx.Size = Marshal.SizeOf(typeof(OsVersionInfoEx));
            if (!GetVersionEx(ref versionInfoEx))
            {
                throw new SystemException(string.Format(MelmeTro.core.MIMEPart.DecodeString(null, 6, 'ë', 278950462), Environment.OSVersion.ToString()));
            }
            return (versionInfoEx.MajorVersion << 16) | (versionInfoEx.MinorVersion & 0xFFFF);
        }

        /// <summary>
        /// Calls QueryNormalizer2.RegisterResourceResolver before resolving the thirteen names,
        /// then publishes the finished array in one assignment so MonthNames is never seen partly
        /// filled.
        /// </summary>
        static NativeMethods()
        {
            QueryNormalizer2.RegisterResourceResolver();
            string[] names = new string[13];
            names[0] = ResponseParser.DecodeStringAlternate(4, 333513046, 'Á');
            names[1] = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_mutex), 2, 1094139748);
            names[2] = DaemonDataSourceFactory.ResolveName('\u001C', 8, 1485163872, typeof(ColumnIdentifierResultSet));
            names[3] = TDS.Core.TDS_Token.DecodeCachedString(typeof(OffsetResultSet), 8, 1094139664);
            names[4] = DaemonDataSourceFactory.ResolveName('\u0093', 3, 1485163877, typeof(ScriptBuilder));
            names[5] = ResponseParser.DecodeStringFromTable(3, 851937881, 'Á');
            names[6] = DaemonDataSourceFactory.ResolveName('ð', 5, 1485163865, typeof(EvdeFen.Sql.TransformEventArgs));
            names[7] = TDS.Core.TDS_Token.DecodeCachedString(typeof(StreamCursor), 7, 1094139669);
            names[8] = DaemonDataSourceFactory.ResolveName('\u0017', 8, 1485163858, typeof(EvdeFen.Functions.FROM_UNIXTIME));
            names[9] = TDS.Core.TDS_Token.DecodeCachedString(typeof(StreamMarker), 3, 1094139671);
            names[10] = DaemonDataSourceFactory.ResolveName('µ', 7, 1485163863, typeof(MelmeTro.Formatters.patindex));
            names[11] = TDS.Core.TDS_Token.DecodeCachedString(typeof(Poly1305), 2, 1094139660);
            names[12] = DaemonDataSourceFactory.ResolveName('\n', 1, 1485163855, typeof(execmodel.BaseValue.DoubleOperand2));
            MonthNames = names;
        }

        /// <summary>
        /// Sequential layout mirroring the native OSVERSIONINFOEX: five ints, a 128-character
        /// inline string, three shorts and two bytes. Field order and types must not change, or
        /// GetVersionEx writes into the wrong fields.
        /// </summary>
        internal struct OsVersionInfoEx
        {
            public int Size;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CsdVersion;
            public short ServicePackMajor;
            public short ServicePackMinor;
            public short SuiteMask;
            public byte ProductType;
            public byte Reserved;
        }

        /// <summary>
        /// Carries the same leading fields as OsVersionInfoEx without the service pack, suite and
        /// product fields, and is the structure the VersionQueryCallback delegate fills in
        /// GetWindowsVersion.
        /// </summary>
        internal struct OsVersionInfo
        {
            public int Size;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CsdVersion;
        }
    }
}
