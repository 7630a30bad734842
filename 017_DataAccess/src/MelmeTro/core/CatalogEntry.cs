namespace MelmeTro.core
{
	/// <summary>
	/// A column a provider adds to a metadata table ("Name = key" in its customized sys options):
	/// the column's name and the extra-info key its value is read from; 015's
	/// MetadataDataAccess.CustomColumn under 017's names.
	/// </summary>
	internal sealed class CatalogEntry
	{
		public readonly string Name;
		public readonly string InfoKey;

		public CatalogEntry(string name, string infoKey)
		{
			Name = name;
			InfoKey = infoKey;
		}

		public string AttributeName
		{
			get { return Name; }
		}

		/// <summary>
		/// Two entries match when their names are equal without regard to case.
		/// </summary>
		public bool Matches(CatalogEntry other)
		{
			return Utilities.EqualIgnoreCase(Name, other.Name);
		}
	}
}
