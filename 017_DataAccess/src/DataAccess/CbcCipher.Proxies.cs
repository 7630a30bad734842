using System;
using System.Reflection;
namespace DataAccess
{
	internal partial class CbcCipher
	{
        internal static bool ObjectsEqual<TOther, TValue>(TValue value, TOther other, short key, int check) {
            return ((object)value).Equals((object)other);
        }
	}
}
