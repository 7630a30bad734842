namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns the true value when the value starts with the parameter, else the false value (App.Messaging.StartsWithEvaluator).
	/// </summary>
	public class startswith : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.StartsWithEvaluator().GetValue(values, parameters);
		}

		/// <summary>
		/// The column converters and memory table of an insert into the memory cache.
		/// </summary>
		internal sealed class Ⴀ
		{
			internal global::DataAccess.ColumnConverter[] Ⴗ;
			internal MelmeTro.core.MemoryTable Ⴐ;
		}
	}
}
