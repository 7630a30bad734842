// Stand-in for Microsoft.DataWarehouse.VDTToolBar (the Report Designer's query designer toolbar,
// Microsoft.DataWarehouse.dll), which can't be had here: a toolbar whose commands go to the given
// command target.

using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.DataWarehouse
{
	public class VDTToolBar : ToolStrip
	{
		private IOleCommandTarget commandTarget;

		public VDTToolBar(IOleCommandTarget commandTarget)
		{
			this.commandTarget = commandTarget;
		}
	}
}
