namespace DataAccess
{
	// The version thresholds of ProtocolHandlerBase (ProtocolHandlerBase.cs, left out of the build)
	// that JsonSchemaWriter reads.
	internal abstract partial class ProtocolHandlerBase
	{
		public static double ThresholdTwo;
		public static double ThresholdFour;

		static ProtocolHandlerBase()
		{
			ThresholdTwo = 2d;
			ThresholdFour = 4d;
		}
	}
}
