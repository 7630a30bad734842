/*
 * Holds one DNS resource record and renders its fields as text bytes on demand. A record is built
 * either over a raw packet, given the RDATA offset and length, or over a list of prebuilt field
 * values; FormatField takes the values path whenever that list is non-empty. A static table
 * indexed by type number gives each type's name and ordered field names, and SetFieldIndex selects
 * which field later calls format. The formatted text is cached in buffer, which SetFieldIndex
 * clears when the field changes. Domain names inside the data are expanded by ReadLabels, which
 * follows message compression pointers.
 */
using System;

namespace App.Messaging
{
    internal sealed class DnsResourceRecord : CloneableBase
    {
        public const int TypeA = 1;
        public const int TypeNs = 2;
        public const int TypeMd = 3;
        public const int TypeMf = 4;
        public const int TypeCname = 5;
        public const int TypeSoa = 6;
        public const int TypeMb = 7;
        public const int TypeMg = 8;
        public const int TypeMr = 9;
        public const int TypeNull = 10;
        public const int TypeWks = 11;
        public const int TypePtr = 12;
        public const int TypeHinfo = 13;
        public const int TypeMinfo = 14;
        public const int TypeMx = 15;
        public const int TypeTxt = 16;
        public const int TypeRp = 17;
        public const int TypeAfsdb = 18;
        public const int TypeX25 = 19;
        public const int TypeIsdn = 20;
        public const int TypeRt = 21;
        public const int TypeAaaa = 28;
        public const int TypeSrv = 33;
        public const int TypeNaptr = 35;
        public const int TypeCert = 37;
        public const int TypeA6 = 38;
        public const int TypeDname = 39;
        public const int MaxCachedTypes = 100;
        public const int TypeAxfr = 252;
        /// <summary>
        /// 256 sizes the type table and is also the high-byte multiplier for compression pointers
        /// in ReadLabels.
        /// </summary>
        public const int TypeTableSize = 256;

        /// <summary>
        /// Indexed directly by type number; types without an entry stay null, and IsValidType
        /// treats them as unknown.
        /// </summary>
        private static readonly RecordTypeDescriptor[] recordTypes;

        /// <summary>
        /// ReadLabels treats pointer targets as indexes into this array, so compressed names
        /// resolve only when it holds the full message.
        /// </summary>
        private byte[]      data;
        /// <summary>
        /// Offset of the RDATA in data. dataLength is the RDATA length, which WKS and CERT use to
        /// find where their variable tail ends.
        /// </summary>
        private int         position;
        private string      name = "";
        private int         ttl;
        private int         recordType;
        private int         dataLength;

        static DnsResourceRecord()
        {
            recordTypes = new RecordTypeDescriptor[TypeTableSize];
            for (int i = 0; i < TypeTableSize; ++i)
            {
                recordTypes[i] = null;
            }
            recordTypes[1] = new RecordTypeDescriptor("A", new string[] { "ADDRESS" });
            recordTypes[2] = new RecordTypeDescriptor("NS", new string[] { "DNAME" });
            recordTypes[3] = new RecordTypeDescriptor("MD", new string[] { "MADNAME" });
            recordTypes[4] = new RecordTypeDescriptor("MF", new string[] { "MADNAME" });
            recordTypes[5] = new RecordTypeDescriptor("CNAME", new string[] { "CNAME" });
            recordTypes[6] = new RecordTypeDescriptor("SOA", new string[] { "MNAME", "RNAME", "SERIAL", "REFRESH", "RETRY", "EXPIRE", "MINIMUM" });
            recordTypes[7] = new RecordTypeDescriptor("MB", new string[] { "MADNAME" });
            recordTypes[8] = new RecordTypeDescriptor("MG", new string[] { "MGMNAME" });
            recordTypes[9] = new RecordTypeDescriptor("MR", new string[] { "NEWNAME" });
            recordTypes[TypeNull] = new RecordTypeDescriptor("NULL", new string[0]);
            recordTypes[TypeWks] = new RecordTypeDescriptor("WKS", new string[] { "ADDRESS", "PROTOCOL", "SERVICEMAP" });
            recordTypes[TypePtr] = new RecordTypeDescriptor("PTR", new string[] { "PTRDNAME" });
            recordTypes[TypeHinfo] = new RecordTypeDescriptor("HINFO", new string[] { "CPU", "OS" });
            recordTypes[TypeMinfo] = new RecordTypeDescriptor("MINFO", new string[] { "RMAILBX", "EMAILBX" });
            recordTypes[TypeMx] = new RecordTypeDescriptor("MX", new string[] { "PREFERENCE", "EXCHANGE" });
            recordTypes[16] = new RecordTypeDescriptor("TXT", new string[] { "TXT" });
            recordTypes[TypeRp] = new RecordTypeDescriptor("RP", new string[] { "MBOXDNAME", "TXTDNAME" });
            recordTypes[TypeAfsdb] = new RecordTypeDescriptor("AFSDB", new string[] { "SUBTYPE", "HOSTNAME" });
            recordTypes[TypeX25] = new RecordTypeDescriptor("X25", new string[] { "PSDNADDRESS" });
            recordTypes[TypeIsdn] = new RecordTypeDescriptor("ISDN", new string[] { "ISDNADDRESS" });
            recordTypes[TypeRt] = new RecordTypeDescriptor("RT", new string[] { "PREFERENCE", "INTERMEDIATE" });
            recordTypes[TypeAaaa] = new RecordTypeDescriptor("AAAA", new string[] { "ADDRESS" });
            recordTypes[TypeSrv] = new RecordTypeDescriptor("SRV", new string[] { "PRIORITY", "WEIGHT", "PORT", "TARGET" });
            recordTypes[TypeNaptr] = new RecordTypeDescriptor("NAPTR", new string[] { "ORDER", "PRIORITY", "FLAGS", "SERVICES", "REGEXP", "REPLACEMENT" });
            recordTypes[TypeCert] = new RecordTypeDescriptor("CERT", new string[] { "TYPE", "KEYTAG", "ALGORITHM", "CERTIFICATE" });
            recordTypes[TypeA6] = new RecordTypeDescriptor("A6", new string[] { "PREFIX_LEN", "ADDRESS_SUFFIX", "PREFIX_NAME" });
            recordTypes[TypeDname] = new RecordTypeDescriptor("DNAME", new string[] { "DNAME" });
        }

        /// <summary>
        /// -1 means no field is selected yet, so callers call SetFieldIndex before GetFieldName,
        /// GetFieldBytes or GetFieldText.
        /// </summary>
        private int                 fieldIndex = -1;
        private DeviceList          values = new DeviceList();
        /// <summary>
        /// Caches the formatted text of the current field; an empty buffer means it has not been
        /// formatted yet.
        /// </summary>
        private ByteBuffer4         buffer = new ByteBuffer4();

        public DnsResourceRecord()
        {
        }

        /// <summary>
        /// pPacketLen is kept as dataLength, the length of the RDATA at pPos.
        /// </summary>
        public DnsResourceRecord(byte[] pPacket, int pPos, int pPacketLen, string pLabel, int pTtl, int pType)
        {
            data = pPacket;
            position = pPos;
            name = pLabel;
            ttl = pTtl;
            recordType = pType;
            dataLength = pPacketLen;
        }

        /// <summary>
        /// Records built this way have no packet, so the values list has to be non-empty for
        /// FormatField to use it.
        /// </summary>
        public DnsResourceRecord(DeviceList pDataValues, int pPacketLen, string pLabel, int pTtl, int pType)
        {
            values = pDataValues;
            name = pLabel;
            ttl = pTtl;
            recordType = pType;
            dataLength = pPacketLen;
        }

        public byte[] GetRawData()
        {
            return data;
        }

        public string GetName()
        {
            return name;
        }

        private bool IsValidType()
        {
            // Type 0, numbers of 256 and above, and numbers without a table entry all count as
            // unknown, which gives zero fields and empty names.
            return (recordType > 0 && recordType < TypeTableSize && recordTypes[recordType] != null);
        }

        public int GetFieldCount()
        {
            if (!IsValidType())
            {
                return 0;
            }
            return recordTypes[recordType].FieldCount;
        }

        public int GetFieldIndex()
        {
            return fieldIndex;
        }
        
        public void SetFieldIndex(int pField)
        {
            // Valid range is 0 to field count minus 1. An unknown type has count 0, so every index
            // fails with code 221.
            if (pField < 0 || pField >= GetFieldCount())
            {
                throw new CodedException(221, "Field index out of range.");
            }
            // The cache is cleared only on a real change, so selecting the same field again keeps
            // the formatted text.
            if (fieldIndex != pField)
            {
                fieldIndex = pField;
                buffer.Reset();
            }
        }

        public string GetFieldName()
        {
            if (!IsValidType())
            {
                return "";
            }
            return recordTypes[recordType].FieldNames[fieldIndex];
        }

        public int GetTtl()
        {
            return ttl;
        }

        public int GetRecordType()
        {
            return recordType;
        }

        public string GetTypeName()
        {
            if (!IsValidType())
            {
                return "";
            }
            return recordTypes[recordType].TypeName;
        }

        public byte[] GetFieldBytes()
        {
            return FormatField(fieldIndex);
        }

        public byte[] GetFieldBytesByName(string fieldName)
        {
            // The match ignores case. SetFieldIndex runs before formatting so the cache can't
            // return another field's text.
            string[] fields = recordTypes[recordType].FieldNames;
            for (int i = 0; i < fields.Length; i++)
            {
                if (StringUtil2.EqualsIgnoreCase(fieldName, fields[i]))
                {
                    SetFieldIndex(i);
                    return FormatField(i);
                }
            }
            throw new CodedException(221, "No such field exists for this record type.");
        }

        /// <summary>
        /// For WKS (11) and SRV (33), bytes are built fresh on each call and not cached: field 0 is
        /// the string value and later fields are a byte (WKS) or an int (SRV). For other types,
        /// values[index].ToString() goes into the cache, so reading another index without
        /// SetFieldIndex returns the first text.
        /// </summary>
        public byte[] FormatFromValues(int index)
        {
            if (buffer.GetLength() == 0)
            {
                ByteBuffer4 result = new ByteBuffer4();
                switch (recordType)
                {
                    case 11:
                        if (index == 0)
                        {
                            result.AppendString((string)values[index]);
                        }
                        else
                        {
                            result.AppendByte((byte)values[index]);
                        }
                        return result.ToArray();

                    case 33:
                        if (index == 0)
                        {
                            result.AppendString((string)values[index]);
                        }
                        else
                        {
                            result.AppendInt((int)values[index]);
                        }
                        return result.ToArray();
                }
                buffer.AppendString(values[index].ToString());
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Walks the RDATA from position on every call, stepping over earlier fields to reach the
        /// requested one. Each nested "index != n" test moves past field n and replaces the buffer
        /// with the next field. The result stays cached until SetFieldIndex changes the field, so
        /// index matters only when the buffer is empty.
        /// </summary>
        public byte[] FormatField(int index)
        {
            if (values.Count > 0)
            {
                return FormatFromValues(index);
            }
            if (buffer.GetLength() == 0)
            {
                int pos = position;
                int type = recordType;
                switch (type)
                {
                    case 1:
                        // A record: each of the four address bytes is printed as unsigned decimal
                        // (& 255), with byte 46 ('.') between them.
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString()));
                        break;

                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 7:
                    case 8:
                    case 9:
                    case 12:
                    case 19:
                    case 20:
                    case 39:
                        // Every type in this group has a single domain name as its only field.
                        pos = ReadDomainName(data, pos, buffer);
                        break;

                    case 28:
                        // AAAA: eight 16-bit groups. Example groups 1,0,0,0,0,0,0,1: after the
                        // first group the text ends in ':', the first zero adds one more ':' to
                        // make '::', the next five zeros add nothing, and the last group is
                        // appended with no separator after it.
                        byte[] sep1 = StringUtil2.GetLatin1Bytes(":");
                        byte[] sep2 = StringUtil2.GetLatin1Bytes("::");
                        bool zero = false;

                        for (int end = pos + 16; pos < end; pos += 2)
                        {
                            // If the text is exactly "::" when the seventh group is reached, the
                            // last four bytes are written in dotted decimal instead; pos then
                            // passes end and the loop stops.
                            if (pos == end - 4 && buffer.GetLength() == 2)
                            {
                                buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                                buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                                buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                                buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString()));
                            }
                            else if (StringUtil2.GetInt(data, pos, 2) == 0 && !zero)
                            {
                                if (buffer.GetLength() == 0)
                                {
                                    // A leading zero group starts the text with "::".
                                    buffer.Append(sep2);
                                }
                                else if (buffer.LastIndexOfAll(sep2) != buffer.GetLength() - 2)
                                {
                                    // If the text already ends in ':' a single ':' completes "::";
                                    // otherwise the full "::" is added.
                                    if (buffer.LastIndexOfAll(sep1) == buffer.GetLength() - 1)
                                    {
                                        buffer.Append(sep1);
                                    }
                                    else
                                    {
                                        buffer.Append(sep2);
                                    }
                                }
                            }
                            else
                            {
                                string value = StringUtil2.FormatUInt(StringUtil2.GetInt(data, pos, 2));
                                buffer.AppendString(value);
                                // No ':' follows the eighth group.
                                if (pos < end - 2)
                                {
                                    buffer.Append(sep1);
                                }
                                // Once "::" appears in the text, zero is set, and later zero
                                // groups are printed as numbers rather than compressed again.
                                zero = zero || buffer.GetEncodedString().Contains("::");
                            }
                        }
                        break;

                    // SOA: two domain names (MNAME, RNAME), then five 32-bit numbers from SERIAL
                    // to MINIMUM. Index 6 reads every earlier field first, and each deeper level
                    // resets the buffer so only the requested field is left.
                    case 6:
                        pos = ReadDomainName(data, pos, buffer);
                        if (index != 0)
                        {
                            pos = ReadDomainName(data, pos, buffer);
                            if (index != 1)
                            {
                                buffer.Reset();
                                buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 4).ToString()));
                                pos += 4;
                                if (index != 2)
                                {
                                    buffer.Reset();
                                    buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 4).ToString()));
                                    pos += 4;
                                    if (index != 3)
                                    {
                                        buffer.Reset();
                                        buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 4).ToString()));
                                        pos += 4;
                                        if (index != 4)
                                        {
                                            buffer.Reset();
                                            buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 4).ToString()));
                                            pos += 4;
                                            if (index != 5)
                                            {
                                                buffer.Reset();
                                                buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 4).ToString()));
                                                pos += 4;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    // TXT: only the first length-prefixed string is read. Its first byte is the
                    // length, so byte 3 followed by three characters gives those three characters.
                    case 16:
                        buffer.Reset();
                        buffer.Append(StringUtil2.CopyRange(data, pos + 1, data[pos] & 255));
                        pos += data[pos] + 1;
                        break;

                    // HINFO: two length-prefixed strings, CPU then OS.
                    case 13:
                        buffer.Reset();
                        buffer.Append(StringUtil2.CopyRange(data, pos + 1, data[pos] & 255));
                        pos += (data[pos] & 255) + 1;
                        if (index != 0)
                        {
                            buffer.Reset();
                            buffer.Append(StringUtil2.CopyRange(data, pos + 1, data[pos] & 255));
                            pos += (data[pos] & 255) + 1;
                        }
                        break;

                    // MINFO and RP: two domain names. ReadDomainName resets the buffer, so index 1
                    // leaves only the second name.
                    case 14:
                    case 17:
                        pos = ReadDomainName(data, pos, buffer);
                        if (index != 0)
                        {
                            pos = ReadDomainName(data, pos, buffer);
                        }
                        break;

                    // MX, AFSDB and RT: a 16-bit number, then a domain name. For index 1 the name
                    // replaces the number because ReadDomainName resets the buffer.
                    case 15:
                    case 18:
                    case 21:
                        buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                        pos += 2;
                        if (index != 0)
                        {
                            pos = ReadDomainName(data, pos, buffer);
                        }
                        break;

                    // WKS: dotted address, then the protocol byte, then the service bitmap.
                    case 11:
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString())).AppendByte(46);
                        buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString()));
                        if (index != 0)
                        {
                            buffer.Reset();
                            buffer.Append(StringUtil2.GetLatin1Bytes((data[pos++] & 255).ToString()));
                            if (index != 1)
                            {
                                buffer.Reset();

                                // Bit 7 of the first bitmap byte is number 0 and bit 0 is number
                                // 7; bit 7 of the next byte is 8, and so on. Every set bit adds
                                // its number, separated by spaces, so a first byte of 0x41 gives
                                // "1 7". The scan stops at the end of the RDATA or of the packet.
                                byte bits = 128;
                                int number = 0;
                                for (; pos < position + dataLength && pos < data.Length; ++pos)
                                {
                                    for (int i = 0; i < 8; ++i)
                                    {
                                        if ((data[pos] & (bits >> i)) != 0)
                                        {
                                            if (buffer.GetLength() > 0)
                                            {
                                                buffer.AppendByte(32);
                                            }
                                            buffer.Append(StringUtil2.GetLatin1Bytes(number.ToString()));
                                        }
                                        number++;
                                    }
                                }
                            }
                        }
                        break;

                    // SRV: PRIORITY, WEIGHT and PORT as 16-bit numbers, then the TARGET domain
                    // name.
                    case 33:
                        buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                        pos += 2;
                        if (index != 0)
                        {
                            buffer.Reset();
                            buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                            pos += 2;
                            if (index != 1)
                            {
                                buffer.Reset();
                                buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                                pos += 2;
                                if (index != 2)
                                {
                                    pos = ReadDomainName(data, pos, buffer);
                                }
                            }
                        }
                        break;

                    // NAPTR: ORDER and PRIORITY as 16-bit numbers, then three length-prefixed
                    // strings (FLAGS, SERVICES, REGEXP), then the REPLACEMENT domain name.
                    case 35:
                        buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                        pos += 2;
                        if (index != 0)
                        {
                            buffer.Reset();
                            buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                            pos += 2;
                            if (index != 1)
                            {
                                buffer.Reset();
                                buffer.Append(StringUtil2.CopyRange(data, pos + 1, data[pos] & 255));
                                pos += (data[pos] & 255) + 1;
                                if (index != 2)
                                {
                                    buffer.Reset();
                                    buffer.Append(StringUtil2.CopyRange(data, pos + 1, data[pos] & 255));
                                    pos += (data[pos] & 255) + 1;
                                    if (index != 3)
                                    {
                                        buffer.Reset();
                                        buffer.Append(StringUtil2.CopyRange(data, pos + 1, data[pos] & 255));
                                        pos += (data[pos] & 255) + 1;
                                        if (index != 4)
                                        {
                                            pos = ReadDomainName(data, pos, buffer);
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    // CERT: TYPE (16 bits), KEYTAG (16 bits) and ALGORITHM (8 bits), then the
                    // certificate as the remaining dataLength - 5 bytes, where 5 = 2 + 2 + 1
                    // header bytes.
                    case 37:
                        buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                        pos += 2;
                        if (index != 0)
                        {
                            buffer.Reset();
                            buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 2).ToString()));
                            pos += 2;
                            if (index != 1)
                            {
                                buffer.Reset();
                                buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetInt(data, pos, 1).ToString()));
                                pos++;
                                if (index != 2)
                                {
                                    buffer.Reset();
                                    buffer.AppendRange(data, pos, pos + dataLength - 5);
                                }
                            }
                        }
                        break;

                    // A6: the first byte is the prefix length. The prefix name starts after the
                    // address suffix, which takes (128 - prefix + 7) / 8 bytes; a prefix of 64
                    // gives (64 + 7) / 8 = 8 suffix bytes.
                    case 38:
                        int off = StringUtil2.GetInt(data, pos, 1);
                        buffer.Reset();
                        buffer.Append(StringUtil2.GetLatin1Bytes(off.ToString()));
                        if (index != 0)
                        {
                            pos++;
                            buffer.Reset();
                            // A null result from GetIPv6 becomes empty text.
                            buffer.Append(StringUtil2.GetLatin1Bytes(StringUtil2.GetIPv6(data, pos, 16 - off) ?? ""));
                            if (index != 1)
                            {
                                ReadDomainName(data, pos + (128 - off + 7) / 8, buffer);
                            }
                        }
                        break;
                    // Any type not listed here, including NULL (10), has no parser and fails with
                    // code 223 for packet-backed records.
                    default:
                        string msg = "Unknown record type (can't parse fields).";
                        throw new CodedException(223, msg);
                }
            }
            // On a second call for the same field nothing above runs and the cached bytes are
            // returned.
            return buffer.ToArray();
        }

        public string GetFieldText()
        {
            byte[] bytes = FormatField(fieldIndex);
            // The CERT certificate field is run through StringUtil2.Encode with mode 8 before
            // conversion; every other field is read directly as Latin-1.
            if (recordType == TypeCert && fieldIndex == 3)
            {
                return StringUtil2.ToLatin1String(StringUtil2.Encode(8, bytes));
            }
            return StringUtil2.ToLatin1String(bytes);
        }

        private static int ReadDomainName(byte[] pPacket, int pPos, ByteBuffer4 pSName)
        {
            // Clears the buffer first, so each name read replaces any earlier field text.
            pSName.Reset();
            return ReadLabels(pPacket, pPos, pSName, true);
        }

        /// <summary>
        /// Returns the offset just past the name in the record: after the terminating zero byte, or
        /// just after the first compression pointer if one was followed. Labels are joined with
        /// byte 46 ('.'). If the data runs out, the packet length is returned.
        /// </summary>
        private static int ReadLabels(byte[] pPacket, int pPos, ByteBuffer4 pSName, bool pErrMode)
        {
            // Compression pointers must refer to data before the name being read,
            // so each pointer followed moves strictly backwards in the packet.
            int limit = pPos;
            int result = -1;
            int pos = pPos;
            while (true)
            {
                if (pos >= pPacket.Length || pos < 0)
                {
                    return result >= 0 ? result : pPacket.Length;
                }
                if (pPacket[pos] == 0)
                {
                    return result >= 0 ? result : pos + 1;
                }
                // Any byte with either of its top two bits set is read as a pointer. Its target is
                // 256 times the low six bits plus the next byte, so 0xC0 0x0C points to offset 12.
                if ((pPacket[pos] & 192) != 0)
                {
                    if (pos + 1 >= pPacket.Length)
                    {
                        return result >= 0 ? result : pPacket.Length;
                    }
                    int index = TypeTableSize * (pPacket[pos] & 63) + pPacket[pos + 1];
                    // Only the first pointer sets the return value, because the caller continues
                    // right after it however many pointers follow.
                    if (result < 0)
                    {
                        result = pos + 2;
                    }
                    // A pointer that doesn't move backwards ends the name with what has been read
                    // so far.
                    if (index >= limit)
                    {
                        return result;
                    }
                    limit = index;
                    pos = index;
                    continue;
                }
                if (pSName.GetLength() > 0)
                {
                    pSName.AppendByte(46);
                }
                int next = pos + 1 + pPacket[pos];
                // The label end is clipped to the packet length, so an overrunning label is copied
                // in part and the next bounds check returns.
                pSName.AppendRange(pPacket, pos + 1, Math.Min(next, pPacket.Length));
                // With pErrMode false only one label is read; ReadDomainName always passes true.
                if (!pErrMode)
                {
                    return result >= 0 ? result : next;
                }
                pos = next;
            }
        }

        public override object Clone()
        {
            // MemberwiseClone is shallow, so the copy shares data, values and the buffer cache
            // with the original.
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Holds a type's name and its ordered field names; FieldCount is the length of the array
    /// given.
    /// </summary>
    internal sealed class RecordTypeDescriptor
    {
        public int FieldCount = 0;
        public string TypeName = "";
        public string[] FieldNames = new string[0];

        internal RecordTypeDescriptor(string pType, string[] pFields)
        {
            TypeName = pType;
            FieldCount = pFields.Length;
            FieldNames = pFields;
        }
    }
}
