namespace App.Messaging {
	internal class ResourceReleaser : IDisposer {
		public IScriptEnumerator Resource;
	
		public ResourceReleaser() : base() {
		}

		/// <summary>
		/// Stops the held resource and releases it.
		/// </summary>
		public void Dispose() {
			// Throws if Resource is null, so a second Dispose fails.
			Resource.Stop();
			Resource = null;
		}
	}
}
