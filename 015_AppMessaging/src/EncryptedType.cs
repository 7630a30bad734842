/*
 * Holds one EncryptedData or EncryptedKey as strings. ReadXml fills the fields from XML through
 * path lookups, and WriteStartTag and WriteEndTag serialize the element around a gap where cipher
 * text is written. Clone copies the element. EncryptedDataDecryptor reads the Id, algorithms,
 * KeyInfo, CipherValue and ReferenceUris to pair data with keys and to recover the key. Serialized
 * names are written back in the forms ReadXml strips or expects, so a read followed by a write
 * keeps references and algorithms consistent.
 */
namespace App.Messaging
{
    internal sealed class EncryptedType : XmlAlgorithmMapper, System.ICloneable
    {
        /// <summary>
        /// Chooses the element name for reading and writing, and which key-only parts are read or
        /// written.
        /// </summary>
        public bool IsEncryptedKey;
        public KeyInfoBuilder KeyInfo = new KeyInfoBuilder();
        public ByteBuffer2 Id = new ByteBuffer2();
        public ByteBuffer2 DigestAlgorithm = new ByteBuffer2();
        public ByteBuffer2 EncryptionAlgorithm = new ByteBuffer2();
        public ByteBuffer2 Type = new ByteBuffer2();
        public ByteBuffer2 CipherValue = new ByteBuffer2();
        public ByteBuffer2 MimeType = new ByteBuffer2();
        public ByteBuffer2 MgfAlgorithm = new ByteBuffer2();
        public ByteBuffer2 OaepParams = new ByteBuffer2();
        /// <summary>
        /// Ids of the EncryptedData elements this key covers, stored without the leading '#'.
        /// </summary>
        public StringList ReferenceUris = new StringList();
        public ByteBuffer2 CarriedKeyName = new ByteBuffer2();
        public EncryptedType()
        {
            this.FinishDocument();
        }

        /// <summary>
        /// Resets the fields for reuse; the constructor calls this too.
        /// </summary>
        public override void FinishDocument()
        {
            this.Id.Reset();
            EncryptionAlgorithm.Reset();
            DigestAlgorithm.Reset();
            Type.Reset();
            CipherValue.Reset();
            CarriedKeyName.Reset();
            KeyInfo.FinishDocument();
            this.MgfAlgorithm.Reset();
            this.OaepParams.Reset();
            ReferenceUris.Clear();
            IsEncryptedKey = false;
        }

        public void ReadXml(string xml, bool encryptedKey)
        {
            IsEncryptedKey = encryptedKey;
            ByteBuffer2 pathFormat = new ByteBuffer2();
            // Every path is this prefix plus a suffix; "/EncryptedKey{0}" with "/EncryptionMethod"
            // gives "/EncryptedKey/EncryptionMethod".
            if (encryptedKey)
            {
                pathFormat.SetText("/EncryptedKey{0}");
            }
            else
            {
                pathFormat.SetText("/EncryptedData{0}");
            }

            XmlMarkupParser parser = new XmlMarkupParser(null, new object());
            parser.SetBuildDom(true);
            parser.WriteText(xml);
            ReadAttributeValue(parser, this.FormatWithArg(pathFormat.GetText(), ""), "Id", this.Id);
            ReadAttributeValue(parser, this.FormatWithArg(pathFormat.GetText(), ""), "Type", Type);
            // MimeType is read only for EncryptedData, and DigestMethod, MGF and OAEPparams only
            // for EncryptedKey, matching what WriteStartTag emits for each.
            if (!encryptedKey)
            {
                ReadAttributeValue(parser, this.FormatWithArg(pathFormat.GetText(), ""), "MimeType", MimeType);
            }

            ReadAttributeValue(parser, this.FormatWithArg(pathFormat.GetText(), "/EncryptionMethod"), "Algorithm", EncryptionAlgorithm);
            if (encryptedKey)
            {
                ReadAttributeValue(parser, this.FormatWithArg(pathFormat.GetText(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestAlgorithm);
                ReadAttributeValue(parser, this.FormatWithArg(pathFormat.GetText(), "/EncryptionMethod/MGF"), "Algorithm", this.MgfAlgorithm);
                ReadPrimaryValue(parser, this.FormatWithArg(pathFormat.GetText(), "/EncryptionMethod/OAEPparams"), this.OaepParams);
            }

            // KeyInfo is parsed with no context, no certificate and required set to false, so no
            // certificate is loaded and no error is reported from it.
            KeyInfo.ParseKeyInfo(null, parser, xml, this.FormatWithArg(pathFormat.GetText(), ""), null, false);
            ReadPrimaryValue(parser, this.FormatWithArg(pathFormat.GetText(), "/CipherData/CipherValue"), CipherValue);
            // ReferenceList is read only for keys, and only when it has a DataReference.
            // GetNodeIndex after ValidateXPath gives the child count, and children are addressed
            // from 1.
            if (encryptedKey && parser.HasXPathMatch("/EncryptedKey/ReferenceList/DataReference"))
            {
                parser.ValidateXPath("/EncryptedKey/ReferenceList");
                for (int count = parser.GetNodeIndex(), i = 0; i < count; i++)
                {
                    ByteBuffer2 uri = new ByteBuffer2();
                    ReadAttributeValue(parser, this.FormatIntWith("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", uri);
                    if (uri.CountBytes() > 0)
                    {
                        // A leading '#' is stripped, so "#ED1" is stored as "ED1", the form
                        // FindEncryptedKey compares with an EncryptedData Id. Empty URIs are
                        // skipped.
                        if (uri.CharAt(0) == '#')
                        {
                            uri.RemoveHead(1);
                        }

                        ReferenceUris.Append(uri.GetText());
                    }
                }
            }
        }

        public void WriteStartTag(ByteBuffer2 output)
        {
            ByteBuffer2 elementName = new ByteBuffer2();
            if (IsEncryptedKey)
            {
                elementName.SetText("EncryptedKey");
            }
            else
            {
                elementName.SetText("EncryptedData");
            }

            // The Id attribute text ends with a space, so the xmlns that follows stays separated.
            // Without an Id the tag reads "<EncryptedData xmlns=...".
            ByteBuffer2 idAttribute = new ByteBuffer2();
            if (this.Id.CountBytes() > 0)
            {
                idAttribute.SetText(this.FormatWithArg("Id=\"{0}\" ", this.Id.GetText()));
            }

            ByteBuffer2 typeAttribute = new ByteBuffer2();
            if (Type.CountBytes() > 0)
            {
                typeAttribute.SetText(this.FormatWithArg("Type=\"{0}\"", Type.GetText()));
            }

            // The xmlenc namespace is declared on this element in both branches, with Type after
            // it when Type is set.
            output.AppendString(this.FormatWithTwoArgs("<{0} {1}", elementName.GetText(), idAttribute.GetText()));
            if (typeAttribute.CountBytes() == 0)
            {
                output.AppendString(this.FormatWithArg("xmlns='{0}'", XmlAlgorithmMapper.XmlEncNamespace));
            }
            else
            {
                output.AppendString(this.FormatWithTwoArgs("xmlns='{0}' {1}", XmlAlgorithmMapper.XmlEncNamespace, typeAttribute.GetText()));
            }

            // MimeType goes on the start tag of EncryptedData only, and only when it is set.
            if (!IsEncryptedKey && MimeType.CountBytes() > 0)
            {
                output.AppendString(this.FormatWithArg(" MimeType=\"{0}\"", MimeType.GetText()));
            }

            output.AppendString(" >");
            if (EncryptionAlgorithm.CountBytes() > 0)
            {
                if (IsEncryptedKey)
                {
                    ByteBuffer2 algorithm = new ByteBuffer2();
                    algorithm.SetText(EncryptionAlgorithm.GetText());
                    // For an RSA OAEP MGF1P key, the written URI becomes RsaOaepUri in two cases:
                    // when DigestAlgorithm matches Sha384DigestUri or "", or when an MGF algorithm
                    // is set. Otherwise the URI is written as stored.
                    if (XmlAlgorithmMapper.MatchesPattern(algorithm.GetText(), XmlAlgorithmMapper.RsaOaepMgf1pUri))
                    {
                        if (XmlAlgorithmMapper.MatchesPattern(DigestAlgorithm.GetText(), Sha384DigestUri) || XmlAlgorithmMapper.MatchesPattern(DigestAlgorithm.GetText(), ""))
                        {
                            algorithm.SetText(RsaOaepUri);
                        }

                        if (this.MgfAlgorithm.CountBytes() > 0 && !XmlAlgorithmMapper.MatchesPattern(this.MgfAlgorithm.GetText(), ""))
                        {
                            algorithm.SetText(RsaOaepUri);
                        }
                    }

                    output.AppendString(this.FormatWithArg("<EncryptionMethod Algorithm=\"{0}\">", algorithm.GetText()));
                    // DigestMethod is left out when it is the SHA-1 URI, so a reader falls back to
                    // SHA1, as EncryptedDataDecryptor does.
                    if (DigestAlgorithm.CountBytes() > 0 && !XmlAlgorithmMapper.MatchesPattern(DigestAlgorithm.GetText(), XmlAlgorithmMapper.Sha1DigestUri))
                    {
                        output.AppendString(this.FormatWithTwoArgs("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", XmlDsigNamespace, DigestAlgorithm.GetText()));
                    }

                    if (this.MgfAlgorithm.CountBytes() > 0 && !XmlAlgorithmMapper.MatchesPattern(this.MgfAlgorithm.GetText(), ""))
                    {
                        ByteBuffer2 mgf = new ByteBuffer2();
                        // The MGF element carries its own xmlenc11 namespace prefix.
                        mgf.SetText(this.FormatWithTwoArgs("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", "http://www.w3.org/2009/xmlenc11#", this.MgfAlgorithm.GetText()));
                        output.AppendString(mgf.GetText());
                    }

                    if (this.OaepParams.CountBytes() > 0)
                    {
                        // OAEPparams text is written as stored, with no encoding step here.
                        output.AppendString(this.FormatWithArg("<OAEPparams>{0}</OAEPparams>", this.OaepParams.GetText()));
                    }

                    output.AppendString("</EncryptionMethod>");
                }
                else
                {
                    // EncryptedData writes a self-closing EncryptionMethod that carries only the
                    // algorithm.
                    output.AppendString(this.FormatWithArg("<EncryptionMethod Algorithm='{0}'/>", EncryptionAlgorithm.GetText()));
                }
            }

            ByteBuffer2 keyInfo = new ByteBuffer2();
            // Passing true makes KeyInfoBuilder drop any cached KeyInfo markup after writing it,
            // so the next write builds it from the fields.
            KeyInfo.BuildKeyInfoXml(keyInfo, true);
            output.AppendString(keyInfo.GetText());
            // The start tag ends open inside CipherValue: the caller writes cipher text next, then
            // calls WriteEndTag.
            output.AppendString("<CipherData><CipherValue>");
        }

        public void WriteEndTag(ByteBuffer2 output)
        {
            ByteBuffer2 elementName = new ByteBuffer2();
            if (IsEncryptedKey)
            {
                elementName.SetText("EncryptedKey");
            }
            else
            {
                elementName.SetText("EncryptedData");
            }

            output.AppendString("</CipherValue></CipherData>");
            // The '#' that ReadXml removes is restored on each DataReference URI.
            if (IsEncryptedKey && ReferenceUris.Size() > 0)
            {
                output.AppendString("<ReferenceList>");
                for (int i = 0; i < ReferenceUris.Size(); i++)
                {
                    output.AppendString(this.FormatWithArg("<DataReference URI=\"#{0}\" />", ReferenceUris.Get(i)));
                }

                output.AppendString("</ReferenceList>");
            }

            output.AppendString(this.FormatWithArg("</{0}>", elementName.GetText()));
        }

        public void WriteXml(ByteBuffer2 output)
        {
            WriteStartTag(output);
            // The stored CipherValue fills the gap between the two halves.
            output.AppendString(CipherValue.GetText());
            WriteEndTag(output);
        }

        public object Clone()
        {
            // The new instance starts reset by its constructor, so anything not copied below stays
            // empty.
            EncryptedType clone = new EncryptedType();
            clone.Id.SetText(this.Id.GetText());
            clone.EncryptionAlgorithm.SetText(EncryptionAlgorithm.GetText());
            clone.DigestAlgorithm.SetText(DigestAlgorithm.GetText());
            clone.MgfAlgorithm.SetText(this.MgfAlgorithm.GetText());
            clone.OaepParams.SetText(this.OaepParams.GetText());
            clone.Type.SetText(Type.GetText());
            clone.MimeType.SetText(MimeType.GetText());
            clone.CipherValue.SetText(CipherValue.GetText());
            for (int i = 0; i < ReferenceUris.Size(); i++)
            {
                clone.ReferenceUris.Append(ReferenceUris.Get(i));
            }

            clone.CarriedKeyName.SetText(CarriedKeyName.GetText());
            clone.IsEncryptedKey = IsEncryptedKey;
            // KeyInfo is copied field by field; its Certificates list is not copied.
            clone.KeyInfo.KeyInfoId.SetText(KeyInfo.KeyInfoId.GetText());
            clone.KeyInfo.KeyName.SetText(KeyInfo.KeyName.GetText());
            clone.KeyInfo.KeyValue.SetText(KeyInfo.KeyValue.GetText());
            clone.KeyInfo.X509Data.SetText(KeyInfo.X509Data.GetText());
            clone.KeyInfo.RetrievalType.SetText(KeyInfo.RetrievalType.GetText());
            clone.KeyInfo.RetrievalUri.SetText(KeyInfo.RetrievalUri.GetText());
            clone.KeyInfo.Transforms.SetText(KeyInfo.Transforms.GetText());
            clone.KeyInfo.CachedXml.SetText(KeyInfo.CachedXml.GetText());
            clone.KeyInfo.AppendedXml.SetText(KeyInfo.AppendedXml.GetText());
            clone.KeyInfo.ParseSucceeded = KeyInfo.ParseSucceeded;
            return clone;
        }
    }
}
