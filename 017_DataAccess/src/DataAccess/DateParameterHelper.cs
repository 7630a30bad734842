/*
 * Wraps three calls behind switches: reading the current time, creating a parameter on a DbCommand
 * and parsing unsigned text. Each call runs only when its two numeric arguments XOR to a set
 * constant.
 */
namespace DataAccess
{
	using System;

	internal sealed class DateParameterHelper : StreamFormatter
	{
		public DateParameterHelper()
		{
			this.ConfigureWithFlag(16, 3, false);
			this.Depth = 3;
		}

		static DateParameterHelper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static DateTime GetCurrentDate(short s, int i)
		{
			int num = 0;
			DateTime dateTime;
			// num is 0, so case 0 needs i ^ s == 12. For example, i 12 and s 0 give DateTime.Now,
			// and any other pair gives default(DateTime).
			switch (((i ^ s) - 12 ^ num))
			{
			case 0:
				dateTime = DateTime.Now;
				break;
			default:
				dateTime = default(DateTime);
				break;
			}
			return dateTime;
		}

		internal static global::System.Data.Common.DbParameter CreateParameter<T0>(T0 t, short s, int i) where T0 : global::System.Data.Common.DbCommand
		{
			int num = 0;
			global::System.Data.IDataParameter dataParameter = null;
			switch (((i ^ s) - 30 ^ num))
			{
			case 0:
				dataParameter = t.CreateParameter();
				break;
			}
			return dataParameter as global::System.Data.Common.DbParameter;
		}

		internal static uint ParseUInt32<T0>(T0 t, global::System.Globalization.NumberStyles n, int i, short s) where T0 : class
		{
			int num = 0;
			uint value;
			// This needs i ^ s == 122, and otherwise gives 0. UInt32.Parse throws on text that is
			// not numeric or overflows uint.
			switch (((i ^ s) - 122 ^ num))
			{
			case 0:
				value = global::System.UInt32.Parse((string)(object)t, n);
				break;
			default:
				value = default(uint);
				break;
			}
			return value;
		}
	}
}
