/*
 * Builds an item by attaching nine name/value attributes to the builder and then handing
 * construction to the base builder. Each name and value comes from a static helper call with
 * constant arguments. The static constructor registers a resource resolver once, before the class
 * is first used.
 */
namespace DataAccess {
    using MelmeTro.core;
    using MelmeTro;

    internal sealed partial class TagItemBuilder : ItemBuilder {
        public override MIRORELItem BuildItem() {
            object item = null;
            // All attributes must be added before base.BuildItem runs, or the built item would not
            // include them.
            WithAttribute(MelmeTro.Formatters.toitalic.Ⴃ(991515017, '\u0015', 4), ReturnValueCommand.DecodeTableEntry(1079453431, 23, 2, 10L));
            WithAttribute(ResponseParser.DecodeStringAlternate(7, 333553881, '}'), MIMEPart.Ⴃ(null, 0, 'c', 278925634));
            WithAttribute(ConnectionOption.DecodeString(14, 1116064796, 6), MIMEPart.Ⴃ(null, 8, 'Î', 278925642));
            WithAttribute(DaemonDataSourceFactory.ResolveName('\u0080', 6, 1485164138, typeof(SchemaMessage)), MIMEPart.Ⴃ(null, 1, '\u0080', 278925635));
            WithAttribute(MIMEPart.Ⴃ(null, 2, 'N', 278938559), MIMEPart.Ⴃ(null, 2, 'y', 278925632));
            WithAttribute(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675244167), MIMEPart.Ⴃ(null, 2, 'U', 278925632));
            WithAttribute(ResponseParser.DecodeStringFromTable(6, 851934208, 'æ'), MIMEPart.Ⴃ(null, 5, '¯', 278925639));
            WithAttribute(ReturnValueCommand.DecodeTableEntry(1079322655, 16, 7, 14L), MIMEPart.Ⴃ(null, 0, '<', 278925634));
            WithAttribute(TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyedHashVariantA), 7, 1094136723), MIMEPart.Ⴃ(null, 2, '2', 278925632));
            item = base.BuildItem();
            // The cast throws InvalidCastException if the base returns a non-null object that is
            // not a MIRORELItem; a null result passes through as null.
            return (MIRORELItem)item;
        }

        /// <summary>
        /// Runs once per application domain, before the first instance is created or any static
        /// member is accessed.
        /// </summary>
        static TagItemBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
