namespace MelmeTro
{
	/// <summary>
	/// The items of an operation run in the background, read as they come.
	/// </summary>
	public interface MIRORELIterator
	{
		void End();
	}
}
