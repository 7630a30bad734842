namespace App.Aggregates
{
	/// <summary>
	/// Keeps the id and name that ItemRecord passes on.
	/// </summary>
	internal abstract class NamedItem
	{
		internal readonly int id;
		internal readonly string name;

		protected NamedItem(int id, string name)
		{
			this.id = id;
			this.name = name;
		}
	}
}
