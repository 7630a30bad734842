namespace MelmeTro
{
	/// <summary>
	/// A value formatter of the script language: formats the values with the given parameters.
	/// </summary>
	public interface MIRORELFormatter
	{
		string Format(string[] values, string[] parameters);
	}
}
