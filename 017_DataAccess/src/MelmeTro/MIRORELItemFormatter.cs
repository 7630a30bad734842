namespace MelmeTro
{
	/// <summary>
	/// A formatter that formats a whole item.
	/// </summary>
	public interface MIRORELItemFormatter
	{
		string FormatItem(MIRORELItem item, string[] parameters);
	}
}
