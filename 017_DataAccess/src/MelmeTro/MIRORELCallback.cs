namespace MelmeTro
{
	/// <summary>
	/// Receives each item a script pushes, as it is pushed.
	/// </summary>
	public interface MIRORELCallback
	{
		void FireItem(MIRORELItem item);
	}
}
