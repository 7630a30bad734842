namespace MelmeTro.core
{
	/// <summary>
	/// A level of the connection's own log (EvdeFenConnection.Log), 0 being the most severe.
	/// </summary>
	public static class TraceLevelInternal
	{
		public const int SIGNIFICANTINFO = 1;
	}
}
