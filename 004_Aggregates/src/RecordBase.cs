namespace Aggregates
{
	/// <summary>
	/// Keeps the id and name that NamedRecord passes on.
	/// </summary>
	internal abstract class RecordBase
	{
		internal readonly int id;
		internal readonly string name;

		protected RecordBase(int id, string name)
		{
			this.id = id;
			this.name = name;
		}
	}
}
