namespace App.Messaging
{
    internal sealed class EncryptedType : XmlAlgorithmMapper, System.ICloneable
    {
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
        public StringList ReferenceUris = new StringList();
        public ByteBuffer2 CarriedKeyName = new ByteBuffer2();
        public EncryptedType()
        {
            this.FinishDocument();
        }

        public override void FinishDocument()
        {
            this.Id.u();
            EncryptionAlgorithm.u();
            DigestAlgorithm.u();
            Type.u();
            CipherValue.u();
            CarriedKeyName.u();
            KeyInfo.FinishDocument();
            this.MgfAlgorithm.u();
            this.OaepParams.u();
            ReferenceUris.Clear();
            IsEncryptedKey = false;
        }

        public void ReadXml(string xml, bool encryptedKey)
        {
            IsEncryptedKey = encryptedKey;
            ByteBuffer2 pathFormat = new ByteBuffer2();
            if (encryptedKey)
            {
                pathFormat.y("/EncryptedKey{0}");
            }
            else
            {
                pathFormat.y("/EncryptedData{0}");
            }

            XmlMarkupParser parser = new XmlMarkupParser(null, new object());
            parser.SetBuildDom(true);
            parser.WriteText(xml);
            ReadAttributeValue(parser, this.FormatWithArg(pathFormat.B(), ""), "Id", this.Id);
            ReadAttributeValue(parser, this.FormatWithArg(pathFormat.B(), ""), "Type", Type);
            if (!encryptedKey)
            {
                ReadAttributeValue(parser, this.FormatWithArg(pathFormat.B(), ""), "MimeType", MimeType);
            }

            ReadAttributeValue(parser, this.FormatWithArg(pathFormat.B(), "/EncryptionMethod"), "Algorithm", EncryptionAlgorithm);
            if (encryptedKey)
            {
                ReadAttributeValue(parser, this.FormatWithArg(pathFormat.B(), "/EncryptionMethod/DigestMethod"), "Algorithm", DigestAlgorithm);
                ReadAttributeValue(parser, this.FormatWithArg(pathFormat.B(), "/EncryptionMethod/MGF"), "Algorithm", this.MgfAlgorithm);
                ReadPrimaryValue(parser, this.FormatWithArg(pathFormat.B(), "/EncryptionMethod/OAEPparams"), this.OaepParams);
            }

            KeyInfo.ParseKeyInfo(null, parser, xml, this.FormatWithArg(pathFormat.B(), ""), null, false);
            ReadPrimaryValue(parser, this.FormatWithArg(pathFormat.B(), "/CipherData/CipherValue"), CipherValue);
            if (encryptedKey && parser.HasXPathMatch("/EncryptedKey/ReferenceList/DataReference"))
            {
                parser.ValidateXPath("/EncryptedKey/ReferenceList");
                for (int count = parser.GetNodeIndex(), i = 0; i < count; i++)
                {
                    ByteBuffer2 uri = new ByteBuffer2();
                    ReadAttributeValue(parser, this.FormatIntWith("/EncryptedKey/ReferenceList/[{0}]", i + 1), "URI", uri);
                    if (uri.w() > 0)
                    {
                        if (uri.wG(0) == '#')
                        {
                            uri.wq(1);
                        }

                        ReferenceUris.Append(uri.B());
                    }
                }
            }
        }

        public void WriteStartTag(ByteBuffer2 output)
        {
            ByteBuffer2 elementName = new ByteBuffer2();
            if (IsEncryptedKey)
            {
                elementName.y("EncryptedKey");
            }
            else
            {
                elementName.y("EncryptedData");
            }

            ByteBuffer2 idAttribute = new ByteBuffer2();
            if (this.Id.w() > 0)
            {
                idAttribute.y(this.FormatWithArg("Id=\"{0}\" ", this.Id.B()));
            }

            ByteBuffer2 typeAttribute = new ByteBuffer2();
            if (Type.w() > 0)
            {
                typeAttribute.y(this.FormatWithArg("Type=\"{0}\"", Type.B()));
            }

            output.w(this.FormatWithTwoArgs("<{0} {1}", elementName.B(), idAttribute.B()));
            if (typeAttribute.w() == 0)
            {
                output.w(this.FormatWithArg("xmlns='{0}'", XmlAlgorithmMapper.XmlEncNamespace));
            }
            else
            {
                output.w(this.FormatWithTwoArgs("xmlns='{0}' {1}", XmlAlgorithmMapper.XmlEncNamespace, typeAttribute.B()));
            }

            if (!IsEncryptedKey && MimeType.w() > 0)
            {
                output.w(this.FormatWithArg(" MimeType=\"{0}\"", MimeType.B()));
            }

            output.w(" >");
            if (EncryptionAlgorithm.w() > 0)
            {
                if (IsEncryptedKey)
                {
                    ByteBuffer2 algorithm = new ByteBuffer2();
                    algorithm.y(EncryptionAlgorithm.B());
                    if (XmlAlgorithmMapper.MatchesPattern(algorithm.B(), XmlAlgorithmMapper.RsaOaepMgf1pUri))
                    {
                        if (XmlAlgorithmMapper.MatchesPattern(DigestAlgorithm.B(), Sha384DigestUri) || XmlAlgorithmMapper.MatchesPattern(DigestAlgorithm.B(), ""))
                        {
                            algorithm.y(RsaOaepUri);
                        }

                        if (this.MgfAlgorithm.w() > 0 && !XmlAlgorithmMapper.MatchesPattern(this.MgfAlgorithm.B(), ""))
                        {
                            algorithm.y(RsaOaepUri);
                        }
                    }

                    output.w(this.FormatWithArg("<EncryptionMethod Algorithm=\"{0}\">", algorithm.B()));
                    if (DigestAlgorithm.w() > 0 && !XmlAlgorithmMapper.MatchesPattern(DigestAlgorithm.B(), XmlAlgorithmMapper.Sha1DigestUri))
                    {
                        output.w(this.FormatWithTwoArgs("<ds:DigestMethod xmlns:ds=\"{0}\" Algorithm=\"{1}\"/>", XmlDsigNamespace, DigestAlgorithm.B()));
                    }

                    if (this.MgfAlgorithm.w() > 0 && !XmlAlgorithmMapper.MatchesPattern(this.MgfAlgorithm.B(), ""))
                    {
                        ByteBuffer2 mgf = new ByteBuffer2();
                        mgf.y(this.FormatWithTwoArgs("<xenc11:MGF xmlns:xenc11=\"{0}\" Algorithm=\"{1}\"/>", "http://www.w3.org/2009/xmlenc11#", this.MgfAlgorithm.B()));
                        output.w(mgf.B());
                    }

                    if (this.OaepParams.w() > 0)
                    {
                        output.w(this.FormatWithArg("<OAEPparams>{0}</OAEPparams>", this.OaepParams.B()));
                    }

                    output.w("</EncryptionMethod>");
                }
                else
                {
                    output.w(this.FormatWithArg("<EncryptionMethod Algorithm='{0}'/>", EncryptionAlgorithm.B()));
                }
            }

            ByteBuffer2 keyInfo = new ByteBuffer2();
            KeyInfo.BuildKeyInfoXml(keyInfo, true);
            output.w(keyInfo.B());
            output.w("<CipherData><CipherValue>");
        }

        public void WriteEndTag(ByteBuffer2 output)
        {
            ByteBuffer2 elementName = new ByteBuffer2();
            if (IsEncryptedKey)
            {
                elementName.y("EncryptedKey");
            }
            else
            {
                elementName.y("EncryptedData");
            }

            output.w("</CipherValue></CipherData>");
            if (IsEncryptedKey && ReferenceUris.Size() > 0)
            {
                output.w("<ReferenceList>");
                for (int i = 0; i < ReferenceUris.Size(); i++)
                {
                    output.w(this.FormatWithArg("<DataReference URI=\"#{0}\" />", ReferenceUris.Get(i)));
                }

                output.w("</ReferenceList>");
            }

            output.w(this.FormatWithArg("</{0}>", elementName.B()));
        }

        public void WriteXml(ByteBuffer2 output)
        {
            WriteStartTag(output);
            output.w(CipherValue.B());
            WriteEndTag(output);
        }

        public object Clone()
        {
            EncryptedType clone = new EncryptedType();
            clone.Id.y(this.Id.B());
            clone.EncryptionAlgorithm.y(EncryptionAlgorithm.B());
            clone.DigestAlgorithm.y(DigestAlgorithm.B());
            clone.MgfAlgorithm.y(this.MgfAlgorithm.B());
            clone.OaepParams.y(this.OaepParams.B());
            clone.Type.y(Type.B());
            clone.MimeType.y(MimeType.B());
            clone.CipherValue.y(CipherValue.B());
            for (int i = 0; i < ReferenceUris.Size(); i++)
            {
                clone.ReferenceUris.Append(ReferenceUris.Get(i));
            }

            clone.CarriedKeyName.y(CarriedKeyName.B());
            clone.IsEncryptedKey = IsEncryptedKey;
            clone.KeyInfo.KeyInfoId.y(KeyInfo.KeyInfoId.B());
            clone.KeyInfo.KeyName.y(KeyInfo.KeyName.B());
            clone.KeyInfo.KeyValue.y(KeyInfo.KeyValue.B());
            clone.KeyInfo.X509Data.y(KeyInfo.X509Data.B());
            clone.KeyInfo.RetrievalType.y(KeyInfo.RetrievalType.B());
            clone.KeyInfo.RetrievalUri.y(KeyInfo.RetrievalUri.B());
            clone.KeyInfo.Transforms.y(KeyInfo.Transforms.B());
            clone.KeyInfo.CachedXml.y(KeyInfo.CachedXml.B());
            clone.KeyInfo.AppendedXml.y(KeyInfo.AppendedXml.B());
            clone.KeyInfo.ParseSucceeded = KeyInfo.ParseSucceeded;
            return clone;
        }
    }
}
