// Stand-in for Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget (Visual Studio's OLE interop types,
// Microsoft.VisualStudio.OLE.Interop.dll), which can't be had here: the object a designer toolbar routes its
// commands to. None of its methods are called, so it is declared empty.

namespace Microsoft.VisualStudio.OLE.Interop
{
	public interface IOleCommandTarget
	{
	}
}
