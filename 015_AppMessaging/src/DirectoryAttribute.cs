/*
 * Holds one attribute change: a modification code, an attribute name, its value as bytes and, when
 * built from text, that text. When an LdapConnection is attached, GetConvertedBytes and
 * SetEncodedBytes translate between the stored binary value and a text form for names ending in
 * GUID or Sid, through the connection's EncodeValue and DecodeValue. Without a connection, or with
 * an empty name or empty bytes, the bytes pass through unchanged. Storing bytes by either setter
 * clears the remembered text.
 */
namespace App.Messaging {
    internal sealed class DirectoryAttribute : CloneableBase {
        /// <summary>
        /// SetModOp accepts only 0 to 2, the values of these three codes, but the constructors
        /// store any op without checking.
        /// </summary>
        public const int ModOpAdd = 0x0000;

        public const int ModOpDelete = 0x0001;

        public const int ModOpReplace = 0x0002;

        private int modOp;
        private string attributeName;
        /// <summary>
        /// Assigned directly from the constructor or setter argument, so it can be the caller's own
        /// array or the shared EmptyArrays.Bytes.
        /// </summary>
        private byte[] value;
        /// <summary>
        /// Only the text constructors set this, and SetRawBytes clears it, so it is null for
        /// attributes built from bytes.
        /// </summary>
        private string stringValue;
        // optional Object to interpret UTF8 strings or byte strings and perform conversions
        private LdapConnection connection;

        /// <summary>
        /// Goes through the text constructor, so the name is empty, the value is the Latin-1 bytes
        /// of an empty string and the remembered text is empty rather than null.
        /// </summary>
        public DirectoryAttribute()
            : this("", "", 0) {

        }
        public DirectoryAttribute(string name)
            : this(name, EmptyArrays.Bytes, 0) {

        }
        public DirectoryAttribute(string name, string text)
            : this(name, text, 0) {

        }
        /// <summary>
        /// Stores the Latin-1 bytes of text as the value and keeps the text itself for
        /// GetOriginalString.
        /// </summary>
        public DirectoryAttribute(string name, string text, int op)
            : this(name, StringUtil2.GetLatin1Bytes(text), op) {
            stringValue = text;
        }
        public DirectoryAttribute(string name, byte[] bytes, int op)
            : this(null, name, bytes, op) {

        }
        /// <summary>
        /// Every other constructor ends here; connection stays null unless given.
        /// </summary>
        public DirectoryAttribute(LdapConnection owner, string name, byte[] bytes, int op) {
            this.connection = owner;
            this.modOp = op;
            this.attributeName = name;
            this.value = bytes;
        }
        public int GetModOp() {
            return this.modOp;
        } // getOp
        /// <summary>
        /// Returns the attribute name.
        /// </summary>
        public string GetStringValue() {
            return attributeName;
        } // getAttrName
        public byte[] GetRawBytes() {
            return value;
        } // getValue
        /// <summary>
        /// With no connection, an empty name or empty bytes, ConvertBytes hands back the stored
        /// array itself.
        /// </summary>
        public byte[] GetConvertedBytes() {
            return this.ConvertBytes(this.GetRawBytes());
        } // getExtendedValue
        public string GetOriginalString() {
            return stringValue;
        } // getStringValue
        /// <summary>
        /// Anything outside 0 to 2 throws error 202 and leaves the current code unchanged.
        /// </summary>
        public void SetModOp(int op) {
            if (op < 0 || op > 2) {
                throw new CodedException(202, "Invalid ModOp value.");
            }
            this.modOp = op;
        } // setOp
        public void SetStringValue(string name) {
            this.attributeName = name;
        } // setAttrName
        // this method is naturally paired with GetRawBytes.
        // setting via this method clears any stringValue since we just
        // can't tell if value is a UTF8 encoding of a String or binary data ...
        public void SetRawBytes(byte[] bytes) {
            this.value = bytes;
            this.stringValue = null;
        } // setValue
        /// <summary>
        /// Inverse of GetConvertedBytes: a text form is turned back into binary before storing, and
        /// the remembered text is cleared as in SetRawBytes.
        /// </summary>
        public void SetEncodedBytes(byte[] bytes) {
            this.SetRawBytes(this.UnconvertBytes(bytes));
        } // setExtendedValue
        /// <summary>
        /// Takes length bytes starting at offset and stores them as SetEncodedBytes does.
        /// </summary>
        public void SetBytesRange(byte[] bytes, int offset, int length) {
            this.SetEncodedBytes(StringUtil2.CopyRange(bytes, offset, length));
        } // setExtendedValue
        public void SetConnection(LdapConnection owner) {
            this.connection = owner;
        }
        /// <summary>
        /// The GUID test comes first, so a name ending in GUID never reaches the Sid branch; if a
        /// conversion step throws, the raw bytes are returned unchanged.
        /// </summary>
        private byte[] ConvertBytes(byte[] bytes) {
            byte[] result = bytes;
            try {
                if (this.connection != null && !StringUtil2.IsNullOrEmpty(this.attributeName) && bytes != null && bytes.Length != 0) {
                    if (this.connection.IsFriendlyGuidEnabled() && attributeName.EndsWith("GUID"))
                        // decode binary GUID into 36 char format
                        result = this.connection.EncodeValue(StringUtil2.ToGuidString(bytes));
                    else if (this.connection.IsFriendlySidEnabled() && attributeName.EndsWith("Sid") && bytes.Length >= 28) {
                        // At least 28 bytes are needed: two single bytes, six skipped bytes and
                        // five 4-byte little-endian numbers, read as S-b0-b1-n1-n2-n3-n4-n5.
                        int pos = 0;
                        string sid = "S";
                        sid = sid + "-" + bytes[pos++]; // 0 always 1
                        sid = sid + "-" + bytes[pos++];
                        pos = pos + 6; // 6 bytes per sid spec
                        sid = sid + "-" + StringUtil2.ReadLittleEndian(bytes, pos, 4);
                        pos = pos + 4;
                        sid = sid + "-" + StringUtil2.ReadLittleEndian(bytes, pos, 4);
                        pos = pos + 4;
                        sid = sid + "-" + StringUtil2.ReadLittleEndian(bytes, pos, 4);
                        pos = pos + 4;
                        sid = sid + "-" + StringUtil2.ReadLittleEndian(bytes, pos, 4);
                        pos = pos + 4;
                        sid = sid + "-" + StringUtil2.ReadLittleEndian(bytes, pos, 4);
                        result = this.connection.EncodeValue(sid);
                    }
                }
            } catch (System.Exception) {

            }
            return result;
        }
        /// <summary>
        /// Reverses ConvertBytes for the same name suffixes and connection flags; any exception is
        /// swallowed, so this method never throws.
        /// </summary>
        private byte[] UnconvertBytes(byte[] bytes) {
            byte[] result = bytes;
            try {
                if (this.connection != null && !StringUtil2.IsNullOrEmpty(this.attributeName) && bytes != null && bytes.Length != 0) {
                if (this.connection.IsFriendlyGuidEnabled() && attributeName.EndsWith("GUID")) {
                    result = StringUtil2.ToGuidBytes(this.connection.DecodeValue(bytes));
                } else if (this.connection.IsFriendlySidEnabled() && attributeName.EndsWith("Sid")) {
                    var parts = StringUtil2.Split(this.connection.DecodeValue(bytes), "-", true, true);
                    // Text with fewer than eight dash-separated parts, or not starting with S, is
                    // stored as given.
                    if (parts != null && parts.Length >= 8 && parts[0].Equals("S")) {
                        int k = 0;
                        result = new byte[28];

                        // For S-1-5-21-10-20-30-40 the value 1 goes to index 0, 5 to index 1 and
                        // again to index 7, bytes 2 to 6 stay zero, and 21, 10, 20, 30 and 40 fill
                        // indexes 8, 12, 16, 20 and 24 as 4-byte numbers; ConvertBytes reads this
                        // back to the same text, and parts past the eighth are ignored.
                        for (int i = 1; i < 8; i++) {
                            if (i == 1) {
                                // rev
                                result[k++] = (byte)(int.Parse(parts[i]) & 0xFF);
                            } else if (i == 2) {
                                // auth
                                result[k++] = (byte)(int.Parse(parts[i]) & 0xFF);

                                // reserved
                                k += 5;

                                // subauth
                                result[k++] = (byte)(int.Parse(parts[i]) & 0xFF);
                            } else {
                                StringUtil2.WriteLittleEndian(long.Parse(parts[i]), result, k, 4);
                                k += 4;
                            }
                        }
                    }
                } // ends sid mod
            }
            } catch (System.Exception) {
                // Ignore.
            }
            return result;
        }
        /// <summary>
        /// Shallow copy: the clone shares the value array and the connection with this object.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        } // clone
        /// <summary>
        /// UTF-8 is reported only when a connection is attached and its GetDecryptedKeyName result
        /// is at least 3; otherwise the base class decides.
        /// </summary>
        public override string GetEncodingName() {
            if (this.connection != null && this.connection.GetDecryptedKeyName() >= 3) {
                return "UTF-8";
            }
            return base.GetEncodingName();
        } // getOctetStringEncoding
    }
}
