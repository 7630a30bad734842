namespace MelmeTro.Formatters
{
	/// <summary>
	/// Left-justifies the value in a field of the width, padded with the character (a space by default) (App.Messaging.LJustFormatter).
	/// </summary>
	public class ljust : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.LJustFormatter().GetValue(values, parameters);
		}
	}
}
