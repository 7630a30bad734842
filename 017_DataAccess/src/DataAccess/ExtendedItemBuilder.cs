/*
 * Fills the inherited attribute table with a fixed set of name and value pairs, then builds one
 * item from them through ItemBuilder.BuildItem. The names and values all come from string helper
 * calls, so this method fixes the item's content rather than the caller. Attributes a caller added
 * with WithAttribute before calling BuildItem go into the same item, and afterwards the table is
 * empty again.
 */
namespace DataAccess {
    using MelmeTro.core;
    using MelmeTro;

    internal sealed class ExtendedItemBuilder : ItemBuilder {
        public override MIRORELItem BuildItem() {
            object item = null;
            WithAttribute(MelmeTro.Formatters.toitalic.Ⴃ(991515023, '«', 2), ReturnValueCommand.DecodeTableEntry(1079453431, 31, 2, 1L));
            WithAttribute(ResponseParser.DecodeStringAlternate(7, 333553915, '6'), MIMEPart.Ⴃ(null, 2, 'E', 278964031));
            WithAttribute(ConnectionOption.DecodeString(5, 1116064776, 7), MIMEPart.Ⴃ(null, 5, '\u0001', 278925639));
            WithAttribute(DaemonDataSourceFactory.ResolveName('Ò', 5, 1485164113, typeof(KeyValueEntry)), MIMEPart.Ⴃ(null, 1, '\u0014', 278925635));
            WithAttribute(MIMEPart.Ⴃ(null, 4, '\u0016', 278938512), MIMEPart.Ⴃ(null, 5, 'm', 278925639));
            WithAttribute(ResponseParser.DecodeStringAlternate(0, 333553886, 'Ð'), MIMEPart.Ⴃ(null, 4, 's', 278925638));
            WithAttribute(ConnectionOption.DecodeString(13, 1116064796, 6), MIMEPart.Ⴃ(null, 6, '\u001E', 278925636));
            WithAttribute(ReturnValueCommand.DecodeTableEntry(1079322631, 9, 2, 13L), MIMEPart.Ⴃ(null, 1, 'Ó', 278925635));
            WithAttribute(DaemonDataSourceFactory.ResolveName('J', 6, 1485164138, typeof(execmodel.SelectStatement.SourceMap.SourceNode)), MIMEPart.Ⴃ(null, 0, 'C', 278925634));
            WithAttribute(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 4, 675244043), MIMEPart.Ⴃ(null, 5, 'd', 278964024));
            WithAttribute(StringResolver.DecodeString(1L, null, 994085228, 4), MIMEPart.Ⴃ(null, 5, 'Q', 278964024));
            WithAttribute(ResponseParser.DecodeStringAlternate(3, 333553901, '¬'), MIMEPart.Ⴃ(null, 5, '\u0006', 278964024));
            WithAttribute(MIMEPart.Ⴃ(null, 3, 'q', 278938558), MIMEPart.Ⴃ(null, 8, 'Ö', 278925642));
            WithAttribute(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675244164), MIMEPart.Ⴃ(null, 4, '¤', 278925638));
            WithAttribute(ResponseParser.DecodeStringFromTable(1, 851934215, 'W'), MIMEPart.Ⴃ(null, 5, '\'', 278925639));
            WithAttribute(ReturnValueCommand.DecodeTableEntry(1079322652, 1, 4, 11L), MIMEPart.Ⴃ(null, 7, '½', 278925637));
            WithAttribute(TDS.Core.TDS_Token.DecodeCachedString(typeof(MySqlDbFactory), 0, 1094136724), MIMEPart.Ⴃ(null, 8, '\u0006', 278925642));
            // These entries pass the integer 0, which the base builder stores as its text form,
            // because only string values are stored unchanged.
            WithAttribute(ReturnValueCommand.DecodeTableEntry(1079322672, 18, 2, 8L), 0);
            WithAttribute(ResponseParser.DecodeStringAlternate(7, 333553818, '±'), 0);
            WithAttribute(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675244216), 0);
            WithAttribute(MelmeTro.Formatters.toitalic.Ⴃ(991494486, 'g', 7), 0);
            // If this value is not a string it is stored through ToString, and if it is null the
            // attribute is left out of the item.
            WithAttribute(DaemonDataSourceFactory.ResolveName('\u0004', 4, 1485164111, typeof(ProbeTypeFour)), PacketSerializer.LegacyOptionKey);
            WithAttribute(MIMEPart.Ⴃ(null, 2, 'ñ', 278938594), MIMEPart.Ⴃ(null, 3, 'A', 278925633));
            WithAttribute(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 8, 675244193), MIMEPart.Ⴃ(null, 7, 'Ù', 278925637));
            WithAttribute(ResponseParser.DecodeStringFromTable(3, 851934254, '\u001B'), MIMEPart.Ⴃ(null, 1, '\u008C', 278925635));
            // The base call turns the table into the item and empties it, so a later call adds the
            // same pairs again to an empty table.
            item = base.BuildItem();
            return (MIRORELItem)item;
        }

        /// <summary>
        /// Calls QueryNormalizer2.RegisterResourceResolver once for this type, before it is first
        /// used.
        /// </summary>
        static ExtendedItemBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
