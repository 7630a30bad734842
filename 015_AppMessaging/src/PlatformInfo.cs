namespace App.Messaging
{
	/// <summary>Settings of the platform the engine runs on.</summary>
	internal class PlatformInfo
	{
		private static bool useNativeApi = true;

		/// <summary>Whether the platform's native security API is used (rather than the managed one).</summary>
		public static void SetUseNativeApi(bool value)
		{
			useNativeApi = value;
		}
	}
}
