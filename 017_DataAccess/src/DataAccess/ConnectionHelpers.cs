using System;
using System.Data.Common;

namespace DataAccess
{
    internal sealed class ConnectionHelpers
    {
        public object Payload;
        public long Timestamp;

        static ConnectionHelpers()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static bool CheckAbsoluteUri<TUri>(TUri uri, char key, short salt) where TUri : Uri
        {
            // Proceeds only when salt XOR key equals 33; any other pair returns false without
            // reading the URI.
            if (((salt ^ key) - 33) != 0)
            {
                return false;
            }
            return uri.IsAbsoluteUri;
        }

        internal static int FindParameterIndex<TName, TCollection>(TCollection parameters, TName name, short salt, char key) where TName : class where TCollection : DbParameterCollection
        {
            // Proceeds only when key XOR salt equals 51; otherwise returns 11 regardless of the
            // collection contents.
            if (((key ^ salt) - 51) != 0)
            {
                return 11;
            }
            // The cast throws InvalidCastException when name is not a string.
            return parameters.IndexOf((string)(object)name);
        }

        internal static object GetValue<T0, T1>(T0 builder, T1 keyword, char key1, int key2) where T0 : System.Data.Common.DbConnectionStringBuilder where T1 : class
        {
            return builder[(string)(object)keyword];
        }
    }
}
