/*
 * Defines an exception type, derived from AppException, that also holds a group of static helpers
 * which pass their arguments straight to framework calls: writing a buffer to a stream, comparing
 * two strings, and setting a web request's proxy. A static constructor calls
 * QueryNormalizer2.RegisterResourceResolver before the type is first used.
 */
using System;
using System.IO;
using System.Net;

namespace DataAccess
{
    internal sealed class LiteralTypes : AppException
    {
        public LiteralTypes(int code, string message)
          : base(code, message)
        {
        }


        /// <summary>
        /// The runtime runs this at most once per application domain, before any member of this
        /// type is first accessed.
        /// </summary>
        static LiteralTypes()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }


        internal static void WriteBlock<TStream>(TStream stream, byte[] buffer, int offset, int count, int reserved1, int reserved2)
          where TStream : Stream
        {
            stream.Write(buffer, offset, count);
        }


        /// <summary>
        /// Both arguments are cast to string, so passing any other reference type throws
        /// InvalidCastException; null passes the cast, and string.Compare ranks null before every
        /// string and two nulls as equal.
        /// </summary>
        internal static int CompareText<TFirst, TSecond>(TFirst first, TSecond second, StringComparison comparison, char reserved1, int reserved2) where TFirst : class where TSecond : class
        {
            return string.Compare((string)(object)first, (string)(object)second, comparison);
        }


        internal static void SetProxy<TProxy, TRequest>(TRequest request, TProxy proxy, short reserved1, int reserved2) where TProxy : IWebProxy where TRequest : WebRequest
        {
            request.Proxy = proxy;
        }


        /// <summary>
        /// A mutable holder whose single public field can be set and read by code that shares the
        /// instance.
        /// </summary>
        internal sealed class ScopeState
        {
            internal ConcatFormulaRewriter Value;


            internal ScopeState()
            {
            }
        }

        /// <summary>
        /// Works exactly like CompareText, including the cast failure on non-string arguments.
        /// </summary>
        internal static int Compare<T0, T1>(T0 a, T1 b, System.StringComparison comparison, char key1, int key2) where T0 : class where T1 : class
        {
            return string.Compare((string)(object)a, (string)(object)b, comparison);
        }

        internal static int CompareStrings<T0, T1>(T0 a, T1 b, System.StringComparison comparison, char key1, int key2) where T0 : class where T1 : class
        {
            return string.Compare((string)(object)a, (string)(object)b, comparison);
        }
    }
}
