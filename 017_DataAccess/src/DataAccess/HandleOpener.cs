/*
 * Opens a native handle by index and name, and turns a failed open into an AppException with code
 * 271 whose message joins a resolved text with the last native error text.
 */
using System;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
    internal sealed class HandleOpener
    {
        internal static IntPtr OpenHandle(int index, string name)
        {
            IntPtr handle = NativeApi.OpenNamedHandle(10, 0, IntPtr.Zero, index, name);
            // Only a handle matching IntPtr.Zero counts as a failure and triggers building the
            // error message.
            if (TDS_ParamsFMt.IsSamePointer(handle, IntPtr.Zero, 563, 574))
            {
                object message = QueryPreparationStatement.ConcatenateValues<string, string>(ConnectionOption.DecodeString(index, 1116058976, 3), NativeSocketMethods.GetLastErrorText(), 984, 974);
                throw new AppException(271, (string)message);
            }
            return handle;
        }


        public HandleOpener()
        {
        }


        static HandleOpener()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
