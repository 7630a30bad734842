// Stand-in for types of Microsoft.VisualStudio.Data.Services.SupportEntities (Visual Studio's data services,
// Microsoft.VisualStudio.Data.Services.dll), which can't be had here: the kind of a design-time command, a
// command parameter and the reader a command returns.

namespace Microsoft.VisualStudio.Data.Services.SupportEntities
{
	public enum DataCommandType
	{
		Text = 1,
		StoredProcedure = 4
	}

	public interface IVsDataParameter
	{
	}

	public interface IVsDataReader : System.IDisposable
	{
		int ItemCount { get; }

		bool Read();

		object GetItem(int index);
	}
}
