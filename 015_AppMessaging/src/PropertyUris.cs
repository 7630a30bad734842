/*
 * Defines the relationship-type and namespace URIs for core, extended and custom package
 * properties. PackageDocument and PackageProperty write the same strings out as literals instead
 * of using these constants.
 */
namespace App.Messaging
{
    internal sealed class PropertyUris
    {
        public const string CorePropertiesRelationshipType = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";

        public const string ExtendedPropertiesRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties";

        public const string CustomPropertiesRelationshipType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";

        public const string CorePropertiesNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";

        public const string ExtendedPropertiesNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";

        public const string CustomPropertiesNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
    }
}
