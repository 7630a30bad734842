/*
 * Holds one catalog name and an optional list of extra info, and looks up that info through
 * InfoUtilities. Equality depends only on the name.
 */
using DataAccess;

namespace EvdeFen.Sql
{

	// Represents information about a single catalog.
	// 
	// The <see cref="IExtraInfo"/> interface provides access to any additional information
	// about the catalog.
	public sealed class CatalogInfo : IExtraInfo
	{
		private readonly string catalogName;
		private readonly App.Messaging.ItemList<string> extraInfo;

		public CatalogInfo(string catalogName, App.Messaging.ItemList<string> extraInfo)
		{
			this.catalogName = catalogName;
			this.extraInfo = extraInfo;
		}

		/// <summary>
		/// A null input gives null. Otherwise it returns one instance per name, in the same order,
		/// each with no extra info.
		/// </summary>
		public static CatalogInfo[] Build(string[] catalogs)
		{
			if (catalogs != null)
			{
				object obj = new CatalogInfo[catalogs.Length];
				for (int i = 0; i < catalogs.Length; i++)
				{
					((CatalogInfo[])obj)[i] = new CatalogInfo(catalogs[i], null);
				}

				return obj as CatalogInfo[];
			}

			return null;
		}

		public string GetCatalogName()
		{
			return catalogName;
		}

		public string GetExtraInfo(string infoName)
		{
			return InfoUtilities.GetExtraInfo(extraInfo, infoName);
		}

		public string[] ListExtraInfoNames()
		{
			return InfoUtilities.ListExtraInfoNames(extraInfo);
		}

		public CatalogInfo Clone()
		{
			// The new instance holds the same extraInfo list reference, not a copy.
			return new CatalogInfo(catalogName, extraInfo);
		}

		/// <summary>
		/// extraInfo plays no part in equality, so two catalogs with the same name but different
		/// info compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool result = false;
			if (!(obj is CatalogInfo))
			{
				return false;
			}

			CatalogInfo catalogInfo = (CatalogInfo)obj;
			result = NamesEqual(GetCatalogName(), catalogInfo.GetCatalogName());
			return result;
		}

		private bool NamesEqual(string a, string b)
		{
			bool result = false;
			if (a != null)
			{
				// When a is non-null, the comparison is handed to Converter.GetEqualsIgnoreCase.
				return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(a, b);
			}

			// Two null names count as equal, and a null name never equals a non-null one.
			return result = b == null;
		}
	}
}
