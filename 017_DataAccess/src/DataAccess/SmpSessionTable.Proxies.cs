using System.Collections.Generic;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	sealed partial class SmpSessionTable
	{
        internal static bool KeysEqual<T0, T1>(T0 a, T1 b, char key1, char key2) where T0 : class where T1 : class
        {
            return (string)(object)a == (string)(object)b;
        }
	}
}
