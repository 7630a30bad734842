// Stand-in for Microsoft.VisualStudio.Data.Services.IVsDataConnectionProperties (Visual Studio's data services,
// Microsoft.VisualStudio.Data.Services.dll), which can't be had here: the settings of one connection, read by
// keyword.

namespace Microsoft.VisualStudio.Data.Services
{
	public interface IVsDataConnectionProperties
	{
		object this[string key] { get; }
	}
}
