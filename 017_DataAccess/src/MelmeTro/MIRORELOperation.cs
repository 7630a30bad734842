namespace MelmeTro
{
	/// <summary>
	/// An operation a script can call: Info describes it, Exec runs it in the given context.
	/// </summary>
	public interface MIRORELOperation
	{
		string Info();

		void Exec(MIRORELContext context);
	}
}
