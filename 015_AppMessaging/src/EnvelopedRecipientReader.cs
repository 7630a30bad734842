/*
 * Reads a CMS stream just far enough to report the issuer name and serial of each entry in its
 * SignerInfos set. DecodeStream looks for a PEM begin line; if it finds one, it strips that line
 * and the end line and base64-decodes the body. Without PEM, it decodes base64 only if the first
 * chunk looks like plain text. Decoded bytes are fed incrementally to an EncapsulatedContent
 * parser, and unparsed bytes are carried over between chunks. Once the parse reaches the state
 * DecodeStream waits for, ReportRecipients passes each entry to settings.NotifyStatus and reading
 * stops.
 */
using System;

namespace App.Messaging
{
    internal sealed class EnvelopedRecipientReader
    {
        private static byte[] pemBegin = StringUtil2.GetLatin1Bytes("-----BEGIN CMS-----\r\n");
        private static byte[] pemEnd = StringUtil2.GetLatin1Bytes("-----END CMS-----\r\n");
        private CmsSettings settings;
        private EncapsulatedContent content = null;
        private bool inPem = false;
        private byte[] pending = new byte[0];
        /// <summary>
        /// Maps attribute-type OIDs to the short labels used in issuer text; OIDs not in the map
        /// appear as the dotted OID itself.
        /// </summary>
        protected internal CloneableDictionary oidNames = new CloneableDictionary();
        /// <summary>
        /// True until enough bytes have arrived to test for the PEM begin line. Meanwhile
        /// sniffBuffer holds those bytes, and later it holds a possible PEM end line.
        /// </summary>
        private bool sniffing = true;
        private ByteBuffer4 sniffBuffer = new ByteBuffer4();

        internal EnvelopedRecipientReader(CmsSettings settings)
        {
            this.settings = settings;
            content = new EncapsulatedContent();
            Platform.SetValue(oidNames, "1.2.840.113549.1.9.1", "E");
            Platform.SetValue(oidNames, "2.5.4.3", "CN");
            Platform.SetValue(oidNames, "2.5.4.6", "C");
            Platform.SetValue(oidNames, "2.5.4.7", "L");
            Platform.SetValue(oidNames, "2.5.4.8", "S");
            Platform.SetValue(oidNames, "2.5.4.9", "STREET");
            Platform.SetValue(oidNames, "2.5.4.10", "O");
            Platform.SetValue(oidNames, "2.5.4.11", "OU");
            Platform.SetValue(oidNames, "2.5.4.12", "T");
            Platform.SetValue(oidNames, "2.5.4.17", "PostalCode");
        }

        public void DecodeStream(string headers, ByteStream input)
        {
            Base64Decoder decoder = null;
            bool detectEncoding = true;
            int read = 0;
            byte[] readBuffer = new byte[4096];
            byte[] buffer = readBuffer;
            try
            {
                while ((read = input.ReadOrMinusOne(readBuffer)) > 0)
                {
                    buffer = readBuffer;
                    // The first reads are held until at least the begin line's length has arrived.
                    // For example, a 10-byte first read is buffered and the loop reads again.
                    if (sniffing)
                    {
                        sniffBuffer.AppendRange(buffer, 0, read);
                        if (sniffBuffer.GetLength() < pemBegin.Length)
                        {
                            continue;
                        }
                        if (sniffBuffer.StartsWith(pemBegin))
                        {
                            // The begin line is dropped and the remainder is base64-decoded, and
                            // the plain-text test is skipped.
                            buffer = sniffBuffer.GetRangeFrom(pemBegin.Length);
                            sniffing = false;
                            inPem = true;
                            detectEncoding = false;
                            decoder = new Base64Decoder();
                        }
                        else
                        {
                            // Not PEM: all held bytes are passed on together as one buffer.
                            buffer = sniffBuffer.ToArray();
                            sniffing = inPem = false;
                        }
                        sniffBuffer.Reset();
                        read = buffer.Length;
                    }

                    // Base64 text contains no '-', so a '-' among a chunk's last pemEnd.Length
                    // bytes is taken as the start of the end line and held back from decoding.
                    if (inPem)
                    {
                        if (sniffBuffer.GetLength() > 0)
                        {
                            sniffBuffer.AppendRange(buffer, 0, read);
                            if (sniffBuffer.GetLength() < pemEnd.Length)
                            {
                                continue;
                            }
                            // Held bytes beyond the end line's length are rejected. Once exactly
                            // that length is held, the chunk feeds nothing further to the parser.
                            if (sniffBuffer.GetLength() > pemEnd.Length)
                            {
                                throw new CodedException(10000,
                                    "Invalid PEM data.");
                            }
                            read = 0;
                        }
                        else
                        {
                            for (int position = Math.Max(0, read - pemEnd.Length);
                                 position < read; position++)
                            {
                                if (buffer[position] == '-')
                                {
                                    sniffBuffer.AppendRange(buffer, position, read);
                                    read = position;
                                    break;
                                }
                            }
                        }
                    }

                    // Without PEM, the first chunk decides for the whole stream: plain-text bytes
                    // mean base64, anything else is fed as raw binary.
                    if (detectEncoding)
                    {
                        if (CmsStreamDecoder.IsPlainTextHeader(buffer, 0, read))
                        {
                            decoder = new Base64Decoder();
                        }
                        detectEncoding = false;
                    }

                    if (decoder != null)
                    {
                        buffer = decoder.Decode(buffer, 0, read);
                        read = buffer.Length;
                    }

                    FeedParser(buffer, 0, read);
                    // Reading stops at the first chunk after which the parsed content is
                    // SignedData and SignerInfos.U is true; any later input is never read.
                    if (content.ExplicitContent.g is SignedData && ((SignedData)content.ExplicitContent.g).SignerInfos.U)
                    {
                        ReportRecipients();
                        break;
                    }

                }
            } catch (System.IO.IOException ex) {
                throw new CodedException(ex);
            }
        }

        /// <summary>
        /// Requires the inner content-type OID to equal the single value accepted here, and at
        /// least one entry. Any failure, including those two checks, is rethrown as
        /// CmsDecryptionException 192 with the original message, and its code if it had one,
        /// appended.
        /// </summary>
        private void ReportRecipients()
        {
            try
            {
                SignedData data = (SignedData) content.ExplicitContent.g;
                if (!(data.Content.j.o.Equals("1.2.840.113549.1.7.1")))
                {
                    throw new CodedException(193, "Unrecognized encrypted content type.");
                }
                if (data.SignerInfos.ChildCount() == 0)
                {
                    throw new CodedException(192, "No RecipientInfos specified!");
                }
                for (int recipientIndex = 0; recipientIndex < data.SignerInfos.ChildCount(); recipientIndex++)
                {
                    // The Issuer.n.w bytes are read as a positive big number and printed in
                    // upper-case hex, padded to an even length. For example, bytes 0A BC give
                    // "ABC", which becomes "0ABC".
                    byte[] serial = ((SignerInfo)data.SignerInfos.GetChild(recipientIndex)).Issuer.n.w;
                    string serialHex = new BigNumber2(1, serial).ToString(16).ToUpper();
                    serialHex = serialHex.Length % 2 == 1 ? "0" + serialHex : serialHex;
                    ObjectList names = ((SignerInfo)data.SignerInfos.GetChild(recipientIndex)).Issuer.H.n.w;
                    string issuer = "";
                    for (int nameIndex = 0; nameIndex < names.Size(); nameIndex++)
                    {
                        ObjectList attributes = ((RelativeDistinguishedName)names.Get(nameIndex)).w;
                        for (int attributeIndex = 0; attributeIndex < attributes.Size(); attributeIndex++)
                        {
                            AttributeTypeAndValue attribute = ((AttributeTypeAndValue)attributes.Get(attributeIndex));
                            string type = attribute.AttributeType.o;
                            string value = "";
                            // Values with tag 0x1e are decoded as UTF-16BE; all others are decoded
                            // as Latin-1.
                            if (attribute.AttributeValue.x == 0x1e)
                            {
                                value = StringUtil2.GetString(attribute.AttributeValue.w,
                                    "UTF-16BE");
                            }
                            else
                            {
                                value = StringUtil2.ToLatin1String(attribute.AttributeValue.w);
                            }

                            if (Platform.GetValue(oidNames, type) != null)
                            {
                                type = (string)Platform.GetValue(oidNames, type);
                            }

                            // Each pair is placed in front of the text built so far, so the name
                            // comes out in reverse order. For example, C=US followed by CN=Bob
                            // gives "CN=Bob\r\nC=US".
                            issuer = type + "=" + value +
                                (issuer.Length > 0 ? "\r\n" + issuer : issuer);
                        }
                    }
                    settings.NotifyStatus(issuer, serialHex, data.Content.B.D.o);
                }
            }
            catch (Exception ex)
            {
                string message = "Unable to decrypt message: get recipient info - "
                              + CodedException.GetMessage(ex);
                if (ex is CodedException)
                {
                    message += " (Code " + ((CodedException)ex).GetCode() + ")";
                }
                throw new CmsDecryptionException(192, message);
            }
        }

        /// <summary>
        /// Appends the chunk to the bytes left over from last time, lets content.JG consume what it
        /// can from the start, and keeps the rest for the next call. For example, 3 pending bytes
        /// plus 10 new ones with 8 consumed leaves 5.
        /// </summary>
        private int FeedParser(byte[] data, int offset, int length)
        {
            byte[] combined = new byte[pending.Length + length];
            ArrayUtil.Copy(pending, 0, combined, 0, pending.Length);
            ArrayUtil.Copy(data, offset, combined, pending.Length, length);
            int consumed = content.JG(combined, 0);
            pending = new byte[combined.Length - consumed];
            ArrayUtil.Copy(combined, consumed, pending, 0, combined.Length - consumed);
            return consumed;
        }
    }

}
