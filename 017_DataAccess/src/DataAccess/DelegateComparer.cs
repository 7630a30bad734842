/*
 * Compares two delegates behind a switch keyed on its two char arguments.
 */
namespace DataAccess
{
	using System;

	internal sealed class DelegateComparer : StreamFormatter
	{
		public DelegateComparer()
		{
			this.ConfigureWithFlag(25, 5, false);
			this.Depth = 3;
		}

		static DelegateComparer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static bool AreDelegatesEqual<T0, T1>(T0 independent, T1 independent2, char c, char d) where T0 : global::System.Delegate where T1 : global::System.Delegate
		{
			int num = 0;
			bool flag;
			// When d ^ c equals 5, the result is independent != independent2, so equal delegates
			// give false. Any other pair also gives false.
			switch (((d ^ c) - 5 ^ num))
			{
			case 0:
				flag = (Delegate)independent != (Delegate)independent2;
				break;
			default:
				flag = false;
				break;
			}
			return flag;
		}
	}
}
