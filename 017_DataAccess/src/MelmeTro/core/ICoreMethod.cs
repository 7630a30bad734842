using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// A call run in the background; EndInvoke waits for it and gives its items.
	/// </summary>
	public interface ICoreMethod
	{
		JavaArrayList<MIRORELItem> EndInvoke();
	}
}
