namespace App.Messaging
{
	/// <summary>
	/// Switches of one script run: whether embedded scripts are found by name (ResolveResources)
	/// and database sources are aggregated (UseAggregate), the application directory scripts are
	/// looked for in first, whether the input item is cleared when a script starts (ClearInput), and the
	/// flags and location the provider sets on its executors.
	/// </summary>
	internal sealed class ContextSettings
	{
		public bool Active;
		public string Location;
		public bool UseAggregate;
		public bool ResolveResources;
		public string AppDirectory;
		public bool O;
		public bool Q;
		public bool ClearInput;
	}
}
