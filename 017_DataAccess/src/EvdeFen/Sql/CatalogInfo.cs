using DataAccess;

namespace EvdeFen.Sql
{

	// Represents information about a single catalog.
	// 
	// The <see cref="IExtraInfo"/> interface provides access to any additional information
	// about the catalog.
	public sealed class CatalogInfo : IExtraInfo
	{
		private readonly ExpressionNode.ParseContext context = new ExpressionNode.ParseContext();

		public CatalogInfo(string catalogName, System.Collections.Generic.IList<string> extraInfo)
		{
			context.Name = catalogName;
			// The list is stored as given, so the caller's list and any clone share it.
			context.Items = extraInfo as System.Collections.Generic.IList<string>;
		}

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

			// Null input gives null, not an empty array.
			return null;
		}

		public string GetCatalogName()
		{
			return context.Name;
		}

		public string GetExtraInfo(string infoName)
		{
			return InfoUtilities.GetExtraInfo(context.Items, infoName);
		}

		public string[] ListExtraInfoNames()
		{
			return InfoUtilities.ListExtraInfoNames(context.Items) as string[];
		}

		public CatalogInfo Clone()
		{
			return new CatalogInfo(context.Name, context.Items);
		}

		/// <summary>
		/// Equality compares only catalog names, ignoring case; extra info is not considered.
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
				return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(a, b);
			}

			// A null name equals only another null name.
			return result = b == null;
		}
	}
}
