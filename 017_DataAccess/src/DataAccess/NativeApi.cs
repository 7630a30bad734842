/*
 * Holds the native entry points as static delegates chosen once, by operating-system platform, in
 * the static constructor, plus thin static wrappers that forward to SharedState. Wrappers that
 * take an IntPtr entry turn it into a ConnectionEntry pointer through ReaderV1.GetPointer before
 * the call, and those returning pointers pass the result back through
 * SegmentedPayload2.ConvertPointer as an IntPtr. Callers such as ModuleLoader2 read the delegate
 * fields directly, relying on the static constructor, which the runtime runs before the first
 * access to any static member.
 */
using System;
using System.ComponentModel;

namespace DataAccess
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed partial class NativeApi
    {
        /// <summary>
        /// Every delegate field is assigned only in the static constructor; DisposeHandle and
        /// FinalizeCursor stay null when the platform is WinCE, so they must not be invoked there.
        /// </summary>
        public static NativeApi.OpenHandleDelegate OpenHandle;
        public static NativeApi.ReadBufferDelegate ReadBuffer;
        public static NativeApi.QueryInfoDelegate QueryInfo;
        public static NativeApi.SetValueDelegate SetValue;
        public static NativeApi.InitializeModuleDelegate InitializeModule;
        public static NativeApi.ReleaseModuleDelegate ReleaseModule;
        public static NativeApi.ConnectHandlerDelegate ConnectHandler;
        public static NativeApi.ExecuteQueryDelegate ExecuteQuery;
        public static NativeApi.FetchRowDelegate FetchRow;
        public static NativeApi.BindParameterDelegate BindParameter;
        public static NativeApi.ReadStreamDelegate ReadStream;
        public static NativeApi.WriteStreamDelegate WriteStream;
        public static NativeApi.ResetStateDelegate ResetState;
        public static NativeApi.DisposeHandleDelegate DisposeHandle;
        public static NativeApi.FinalizeCursorDelegate FinalizeCursor;

        static unsafe NativeApi()
        {
            // The resolver is registered before any platform lookup or delegate creation takes
            // place.
            QueryNormalizer2.RegisterResourceResolver();
            // The platform selects one of three sets for OpenHandle, ReadBuffer, QueryInfo and
            // SetValue; Win32NT and any unlisted value, such as Unix, share the default set.
            PlatformID platform = ChunkedPacketWriter.GetPlatform<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(847, 880), 264, 299);
            switch (platform)
            {
                case PlatformID.Win32Windows:
                    OpenHandle = new NativeApi.OpenHandleDelegate(SharedState.ႠႠ);
                    ReadBuffer = new NativeApi.ReadBufferDelegate(SharedState.ႥႷ);
                    QueryInfo = new NativeApi.QueryInfoDelegate(SharedState.ႥႠ);
                    SetValue = new NativeApi.SetValueDelegate(SharedState.ႠႷ);
                    break;
                case PlatformID.WinCE:
                    OpenHandle = new NativeApi.OpenHandleDelegate(SharedState.ႠႭ);
                    ReadBuffer = new NativeApi.ReadBufferDelegate(SharedState.ႥႥ);
                    QueryInfo = new NativeApi.QueryInfoDelegate(SharedState.ႥႣ);
                    SetValue = new NativeApi.SetValueDelegate(SharedState.ႠႭ);
                    break;
                case PlatformID.Win32NT:
                default:
                    OpenHandle = new NativeApi.OpenHandleDelegate(SharedState.ႠႰ);
                    ReadBuffer = new NativeApi.ReadBufferDelegate(SharedState.ႥႳ);
                    QueryInfo = new NativeApi.QueryInfoDelegate(SharedState.ႥႨ);
                    SetValue = new NativeApi.SetValueDelegate(SharedState.ႠႨ);
                    break;
            }
            // A second, independent platform read decides the remaining delegates: WinCE gets its
            // own set, and every other platform gets the set below, which alone also fills
            // DisposeHandle and FinalizeCursor.
            platform = ChunkedPacketWriter.GetPlatform<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(746, 725), 927, 956);
            if (platform == PlatformID.WinCE)
            {
                InitializeModule = new NativeApi.InitializeModuleDelegate(SharedState.ႨႨ);
                ReleaseModule = new NativeApi.ReleaseModuleDelegate(SharedState.ႠႤ);
                ConnectHandler = new NativeApi.ConnectHandlerDelegate(SharedState.ႥႰ);
                ExecuteQuery = new NativeApi.ExecuteQueryDelegate(SharedState.ႠႤ);
                FetchRow = new NativeApi.FetchRowDelegate(SharedState.ႨႤ);
                BindParameter = new NativeApi.BindParameterDelegate(SharedState.ႨႷ);
                ReadStream = new NativeApi.ReadStreamDelegate(SharedState.ႠႷ);
                WriteStream = new NativeApi.WriteStreamDelegate(SharedState.Ⴗ);
                ResetState = new NativeApi.ResetStateDelegate(SharedState.Ⴄ);
            }
            else
            {
                InitializeModule = new NativeApi.InitializeModuleDelegate(SharedState.ႨႭ);
                ReleaseModule = new NativeApi.ReleaseModuleDelegate(SharedState.ႠႠ);
                ConnectHandler = new NativeApi.ConnectHandlerDelegate(SharedState.ႥႤ);
                ExecuteQuery = new NativeApi.ExecuteQueryDelegate(SharedState.ႠႥ);
                FetchRow = new NativeApi.FetchRowDelegate(SharedState.ႨႳ);
                BindParameter = new NativeApi.BindParameterDelegate(SharedState.ႨႥ);
                ReadStream = new NativeApi.ReadStreamDelegate(SharedState.ႠႤ);
                WriteStream = new NativeApi.WriteStreamDelegate(SharedState.Ⴈ);
                ResetState = new NativeApi.ResetStateDelegate(SharedState.Ⴍ);
                DisposeHandle = new NativeApi.DisposeHandleDelegate(SharedState.Ⴈ);
                FinalizeCursor = new NativeApi.FinalizeCursorDelegate(SharedState.ႨႰ);
            }
        }

        public static bool IsFlagSet(IntPtr handle, int flag)
        {
            bool result = SharedState.ႠႥ(handle, flag);
            return result;
        }

        public static IntPtr AllocateBlock(int size, byte[] data, int length)
        {
            return SharedState.ႠႥ(size, data, length);
        }

        public static bool TryReadBlock(int first, int second, byte[] input, int offset, int count, byte[] output, ref int written)
        {
            return SharedState.Ⴃ(first, second, input, offset, count, output, ref written);
        }

        public static unsafe bool ExecutePointer(IntPtr handle, IntPtr entry, int flags)
        {
            // Null is always passed as the fourth argument, so callers of this wrapper cannot
            // supply it.
            return SharedState.ႷႷ(handle, (ConnectionEntry*)ReaderV1.GetPointer(entry, 'ų', 316), flags, null);
        }

        public static bool IsValidHandle(IntPtr handle)
        {
            bool result = SharedState.ႠႨ(handle);
            return result;
        }

        public static unsafe IntPtr OpenRawHandle(IntPtr entry)
        {
            // The entry goes in as a ConnectionEntry pointer, and the pointer that comes back is
            // turned into an IntPtr by ConvertPointer.
            return SegmentedPayload2.ConvertPointer((void*)SharedState.ႠႣ((ConnectionEntry*)ReaderV1.GetPointer(entry, 'ǟ', 400)), 7, 126);
        }

        public static bool ValidateCall(int code, IntPtr first, IntPtr second, NativeApi.ArgumentsBlock arguments)
        {
            bool result = SharedState.ႥႼ(code, first, second, arguments);
            return result;
        }

        public static unsafe IntPtr InvokeOpen(IntPtr handle, int first, int second, int third, IntPtr data, IntPtr entry)
        {
            // Uses the same pointer round trip as OpenRawHandle; the handle, the three integers
            // and data are passed through unchanged.
            return SegmentedPayload2.ConvertPointer((void*)SharedState.Ⴅ(handle, first, second, third, data, (ConnectionEntry*)ReaderV1.GetPointer(entry, 'é', 166)), 343, 302);
        }

        public static void FreeBlock(IntPtr block)
        {
            SharedState.ႠႼ(block);
        }

        public static unsafe int GetItemCount(IntPtr entry)
        {
            return SharedState.ႠႷ((ConnectionEntry*)ReaderV1.GetPointer(entry, 'ˋ', 644));
        }

        public static unsafe bool TryReadInt(IntPtr entry, int index, IntPtr buffer, ref int value)
        {
            // value is passed by ref so the callee can write the integer it reads back into the
            // caller's variable.
            return SharedState.ႷႳ((ConnectionEntry*)ReaderV1.GetPointer(entry, '\u0018', 87), index, buffer, ref value);
        }

        public static IntPtr OpenNamedHandle(int first, int second, IntPtr data, int flags, string name)
        {
            IntPtr result = SharedState.ႨႠ(first, second, data, flags, name);
            return result;
        }

        public static unsafe bool InvokeWithRefs(IntPtr entry, int index, ref IntPtr data, ref int length, ref bool flag)
        {
            // Null fills the third argument; data, length and flag are by-ref, so the callee may
            // overwrite all three in the caller's variables.
            return SharedState.Ⴃ((ConnectionEntry*)ReaderV1.GetPointer(entry, '̣', 876), index, null, ref data, ref length, ref flag);
        }

        public static string ReadString(uint code, byte[] data, int length)
        {
            object result = SharedState.ႠႳ(code, data, length);
            // The result arrives as object; a result that is not a string becomes null through the
            // as cast rather than throwing.
            return result as string;
        }

        public static unsafe bool InvokeWithContext(IntPtr handle, HandleRecord record, string name, uint flags)
        {
            // record is a by-value parameter, so its address points at this method's own copy and
            // anything written there is not seen by the caller's HandleRecord; null fills the
            // fourth argument.
            return SharedState.ႨႼ(handle, (void*)(&record), name, null, flags);
        }
    }
}
