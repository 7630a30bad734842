namespace App.Messaging
{
	/// <summary>Names of connection properties read in more than one place.</summary>
	internal static class ConnectionKeys
	{
		public const string DefaultQueryPassthroughName = "QueryPassthrough";
	}
}
