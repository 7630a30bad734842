namespace MelmeTro.Formatters
{
	/// <summary>
	/// Decodes the HTML text of the value (App.Messaging.HtmlDecodeFormatter).
	/// </summary>
	public class htmldecode : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.HtmlDecodeFormatter().GetValue(values, parameters);
		}

		/// <summary>
		/// The lock and slot list of an item list.
		/// </summary>
		internal sealed class ItemListState
		{
			internal object SyncRoot;
			internal MelmeTro.core.j2cs.JavaArrayList<int> Slots;
		}
	}
}
