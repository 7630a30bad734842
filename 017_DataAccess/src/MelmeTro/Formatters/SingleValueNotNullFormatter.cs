namespace MelmeTro.Formatters
{
	/// <summary>
	/// Base of the one-value formatters that need the value: a missing one is an error.
	/// </summary>
	public abstract class SingleValueNotNullFormatter : SingleValueFormatter
	{
		protected override bool RequiresValue()
		{
			return true;
		}
	}
}
