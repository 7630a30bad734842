using System;

namespace MelmeTro
{
    namespace core
    {
        // The static fields of the script engine (CRSBEngine.cs, left out of the build) that
        // built files read: the null marker and the platform-encoded scripts flag.
        public abstract partial class CRSBEngine
        {
            public static bool usePlatformEncodedScripts = false;

            static CRSBEngine()
            {
                usePlatformEncodedScripts = false;
                // A single '\0' character, which gives a marker distinct from null and from the
                // empty string.
                String ro = new String(new char[1]);
                NULL_VALUE = ro;
            }

            /// <summary>
            /// Null value constant
            /// </summary>
            public static readonly string NULL_VALUE;
        }
    }
}
