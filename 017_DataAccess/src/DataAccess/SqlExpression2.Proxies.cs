using System;
namespace DataAccess
{
	internal abstract partial class SqlExpression2
	{
		internal static string JoinStrings<T0, T1, T2>(T1 A_0, T2 A_1, T0 A_2, short A_3, int A_4)
		{
			// Concatenates only when A_3 XOR A_4 equals 23; any other pair returns null.
			if (((A_3 ^ A_4) - 23) == 0)
			{
				return string.Concat(A_0, A_1, A_2);
			}

			return null;
		}
	}
}
