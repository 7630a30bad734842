/*
 * Defines a sealed subclass whose instances call SetMode(7) when built, after a one-time static
 * registration runs.
 */
namespace DataAccess
{
	internal sealed class TimeOffsetCalculator : SecureChannel3
	{
		public TimeOffsetCalculator()
		{
			this.SetMode(7);
		}
		
		static TimeOffsetCalculator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		
		internal sealed class ItemHolder
		{
			internal ItemHolder()
			{
			}
					
			/// <summary>
			/// Starts null, since the constructor does not assign it.
			/// </summary>
			internal System.Collections.IList Items;
		}
	}
}
