using System.Data.Entity.Core.Metadata.Edm;

namespace DataAccess.SqlGeneration
{
	/// <summary>
	/// Reads what the SQL generator needs from Entity Framework metadata.
	/// </summary>
	internal static class MetadataHelper
	{
		/// <summary>
		/// The value of a metadata property of the item ("Table", "DefiningQuery",
		/// "StoreFunctionNameAttribute", ...), found without regard to case; the default value when
		/// the item has no such property.
		/// </summary>
		public static T GetMetadataProperty<T>(MetadataItem item, string name)
		{
			MetadataProperty property;
			if (!item.MetadataProperties.TryGetValue(name, true, out property) || !(property.Value is T))
			{
				return default(T);
			}
			return (T)property.Value;
		}

		public static TEdmType GetEdmType<TEdmType>(TypeUsage typeUsage) where TEdmType : EdmType
		{
			return (TEdmType)typeUsage.EdmType;
		}

		public static bool TryGetPrimitiveTypeKind(TypeUsage type, out PrimitiveTypeKind typeKind)
		{
			PrimitiveType primitiveType = type == null ? null : type.EdmType as PrimitiveType;
			typeKind = primitiveType == null ? default(PrimitiveTypeKind) : primitiveType.PrimitiveTypeKind;
			return primitiveType != null;
		}

		/// <summary>
		/// True for entity, complex, row and association types.
		/// </summary>
		public static bool IsStructuralType(TypeUsage type)
		{
			return type.EdmType is StructuralType;
		}
	}
}
