// Stand-in for Microsoft.VisualStudio.Data.Framework.DataConnectionEquivalencyComparer (Visual Studio's data
// designer framework, Microsoft.VisualStudio.Data.Framework.dll), which can't be had here. Server Explorer asks
// it whether two connections reach the same data source; the host calls Equals, which hands the question to
// the provider's AreEquivalent.

using Microsoft.VisualStudio.Data.Services;

namespace Microsoft.VisualStudio.Data.Framework
{
	public abstract class DataConnectionEquivalencyComparer
	{
		public bool Equals(IVsDataConnectionProperties connectionProperties1, IVsDataConnectionProperties connectionProperties2)
		{
			return AreEquivalent(connectionProperties1, connectionProperties2);
		}

		protected abstract bool AreEquivalent(IVsDataConnectionProperties connectionProperties1, IVsDataConnectionProperties connectionProperties2);
	}
}
