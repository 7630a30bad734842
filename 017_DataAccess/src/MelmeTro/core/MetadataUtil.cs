/*
 * Turns a list of MIROREL schema items into a ColumnCollection of ColumnInfo entries for an
 * EvdeFen connection. Each item is filtered by its kind attribute, and the item's own attributes
 * fill in name, type, size, flags, description and a flat key/value list of extra metadata. The
 * connection decides whether names are lowercased and is passed on when resolving column sizes.
 * Two private helpers shorten a name by appending its original length, or reduce a string to a
 * 16-bit rolling hash given as two bytes.
 */
using System;


namespace MelmeTro.core
{
    using EvdeFen.Sql;
    using MelmeTro.core.j2cs;

    /// <summary>
    /// Provides various utilities to allow for the EvdeFen.Sql<->MIROREL metadata
    /// conversions.
    /// </summary>
    public partial class MetadataUtil
    {
        /// <summary>
        /// Converts raw MIROREL schema information to EvdeFen.Sql column metadata.
        /// </summary>
        /// <param name="info">The raw MIROREL schema information.</param>
        /// <param name="conn">The connection for which the metadata will be fetched.</param>
        /// <returns>The set of EvdeFen.Sql.ColumnInfo constructed from the
        /// provided MIROREL data.</returns>
        internal static ColumnCollection InfoToExtensionColumns(JavaArrayList<MIRORELItem> info, EvdeFenConnection conn)
        {
            ColumnCollection result = new ColumnCollection();
            // pos counts only emitted columns, so ordinals stay gapless when items are skipped;
            // the first column gets 0 because of the post-increment below.
            int pos = 0;
            for (int i = 0; i < info.Size(); i++)
            {
                MIRORELItem cur = (MIRORELItem)info.Get(i);

                bool isInput = false;
                // Lowercasing makes the kind checks below case-insensitive.
                String kind = ((String)cur.GetAttr("kind")).ToLower();
                if ("output".Equals(kind))
                {
                    continue;
                }

                // Only attr, column and input kinds become columns; input is flagged, and output
                // and any other kind are skipped.
                if (!"attr".Equals(kind) && !"column".Equals(kind))
                {
                    if ("input".Equals(kind))
                    {
                        isInput = true;
                    }
                    else
                    {
                        continue;
                    }
                }

                String name = (String)cur.GetAttr(MIRORELInfo_Fields.NAME);
                String type = (String)cur.GetAttr(MIRORELInfo_Fields.DATA_TYPE);
                // A missing type or the literal text null falls back to string before GetTypeCode
                // is called.
                if (type == null || "null".Equals(type))
                {
                    type = "string";
                }

                String nativeType = (String)cur.GetAttr("nativetype");
                bool hasNativeType = !Utilities.IsNullOrEmpty(nativeType);
                bool detailOnly = Utilities.GetValueAsBool(cur.GetAttr(MIRORELInfo_Fields.DETAIL_ONLY), false);
                bool require = Utilities.GetValueAsBool(cur.GetAttr(MIRORELInfo_Fields.REQUIRED), false);
                // When the attribute is absent, readOnly defaults to the opposite of detailOnly,
                // so detail-only fields default to writable and all others to read-only.
                bool readOnly = Utilities.GetValueAsBool(cur.GetAttr(MIRORELInfo_Fields.READ_ONLY), !detailOnly);

                String description = cur.GetAttr(MIRORELInfo_Fields.DESCRIPTION) as String;
                // The description falls back to the name before any lowercasing, so it keeps the
                // original case.
                if (description == null || description.Length == 0)
                {
                    description = name;
                }

                int sqlType = GetTypeCode(type);
                // Detail-only items and items with a native type both set the last flag; the three
                // returned slots are used as precision, scale and scale2.
                int[] len = (int[])ResolveColumnSize((IDataConnection)conn, sqlType, cur.GetAttr(MIRORELInfo_Fields.COLUMN_SIZE), cur.GetAttr("precision"), cur.GetAttr(MIRORELInfo_Fields.DECIMAL_DIGITS), detailOnly || hasNativeType);
                int precision = len[0];
                int scale = len[1];
                int scale2 = len[2];

                if (conn.UseLowerCaseIdentifiers())
                {
                    name = name.ToLower();
                }

                // A flat list of alternating key and value entries; input columns start with the
                // mimeType/input pair.
                JavaArrayList<String> nativeTypeMetadata = new JavaArrayList<String>();

                if (isInput)
                {
                    nativeTypeMetadata.Add("mimeType");
                    nativeTypeMetadata.Add("input");
                }

                String[] keylist = cur.ListAttrs("keywords_etc");
                for (int i2 = 0; i2 < keylist.Length; i2++)
                {
                    int count = cur.GetAttrCount(keylist[i2]);
                    String value;
                    // Multi-valued keywords are joined with commas, e.g. three values a, b, c give
                    // "a,b,c".
                    if (count <= 1)
                    {
                        value = (String)cur.GetAttr(keylist[i2]);
                    }
                    else
                    {
                        ByteBuffer buf = new ByteBuffer();
                        for (int j = 0; j < count; j++)
                        {
                            if (buf.Length > 0)
                            {
                                buf.Append(",");
                            }
                            buf.Append(cur.GetAttr(keylist[i2], j));
                        }
                        value = buf.ToString();
                    }
                    nativeTypeMetadata.Add(keylist[i2]);
                    nativeTypeMetadata.Add(value);
                }

                // These attributes are added with a single GetAttr call each, without the
                // multi-value join used for keywords.
                String[] attrlist = cur.ListAttrs("other_etc");
                for (int i2 = 0; i2 < attrlist.Length; i2++)
                {
                    nativeTypeMetadata.Add(attrlist[i2]);
                    nativeTypeMetadata.Add((String)cur.GetAttr(attrlist[i2]));
                }

                String ids = (String)cur.GetAttr(MIRORELType.NATIVE_TYPE_REFERENCE);
                // A missing, empty or case-insensitive null native type reference becomes varchar.
                if (Utilities.IsNullOrEmpty(ids) || Utilities.EqualIgnoreCase("null", ids))
                {
                    ids = "varchar";
                }

                int format = GetBinaryDataFormat(type);
                // A column is marked unique only when it is both detail-only and required.
                bool isUnique = detailOnly && require;
                result.Add(new ColumnInfo(pos++, "NAME", "", ids, name, sqlType, format, precision, scale, scale2, false, isUnique, false, readOnly, require, detailOnly, false, description, nativeType, nativeTypeMetadata));
            }
            return result;
        }

        private static String TruncateWithSuffix(String name, int maxLength)
        {
            String result;
            // With length 40 and maxLength 30, the suffix is "_40", so the first 27 characters
            // plus "_40" give exactly 30.
            if (name.Length > maxLength)
            {
                String suffix = String.Concat("_", name.Length);
                result = MelmeTro.core.j2cs.Converter.GetSubstring(name, 0, maxLength - suffix.Length) + suffix;
            }
            else
            {
                result = name;
            }
            return result;
        }

        private static String ComputeShortHash(String str)
        {
            short hash = 0;
            for (int i = 0; i < str.Length; i++)
            {
                // The short cast keeps only the low 16 bits after each step, e.g. "a" gives 97,
                // which is 0x0061.
                hash = (short)(hash * 31 + str[i]);
            }
            // The high byte is passed first, then the low byte.
            return Utilities.ToHexString(new byte[] { (byte)(hash >> 8), (byte)hash }, 2, true) as String;
        }
    }
}
