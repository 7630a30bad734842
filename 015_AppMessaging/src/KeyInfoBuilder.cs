namespace App.Messaging
{
    using SystemX = System;

    internal sealed class KeyInfoBuilder : XmlAlgorithmMapper
    {
        public ByteBuffer2 KeyInfoId = new ByteBuffer2();
        public ByteBuffer2 KeyName = new ByteBuffer2();
        public ByteBuffer2 KeyValue = new ByteBuffer2();
        public ByteBuffer2 X509Data = new ByteBuffer2();
        public ByteBuffer2 RetrievalType = new ByteBuffer2();
        public ByteBuffer2 RetrievalUri = new ByteBuffer2();
        public ByteBuffer2 Transforms = new ByteBuffer2();
        public ByteBuffer2 CachedXml = new ByteBuffer2();
        public ByteBuffer2 AppendedXml = new ByteBuffer2();
        public StringList Certificates = new StringList();
        public bool ParseSucceeded;
        public KeyInfoBuilder()
        {
            this.FinishDocument();
        }

        public override void FinishDocument()
        {
            KeyInfoId.u();
            this.KeyName.u();
            KeyValue.u();
            this.X509Data.u();
            RetrievalType.u();
            RetrievalUri.u();
            Transforms.u();
            this.CachedXml.u();
            Certificates.Clear();
            ParseSucceeded = false;
        }

        public void ParseKeyInfo(SignatureContext context, XmlMarkupParser parser, string xml, string basePath, CertificateHolder certificate, bool required)
        {
            this.TraceDebug("Parsing KeyInfo element:");
            this.TraceDebug(xml);
            parser.SetBuildDom(true);
            parser.WriteText(xml);
            if (parser.HasXPathMatch(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/PGPData")))
            {
                throw new CodedException(602, "PGPData format is not supported.");
            }

            ReadAttributeValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo"), "id", KeyInfoId);
            ReadPrimaryValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/KeyName"), this.KeyName);
            ReadAttributeValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod"), "URI", RetrievalUri);
            ReadAttributeValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod"), "Type", RetrievalType);
            this.ReadSecondaryValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/X509Data"), this.X509Data);
            this.ReadSecondaryValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/KeyValue"), KeyValue);
            if (this.X509Data.w() > 0)
            {
                this.X509Data.y(this.FormatWithArg("<X509Data>{0}</X509Data>", this.X509Data.B()));
            }

            Certificates.Clear();
            string certificatePath = this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/X509Data/X509Certificate");
            if (parser.HasXPathMatch(certificatePath))
            {
                int index = 1;
                certificatePath = FormatWithIntArg("{0}{1}[{2}]", basePath, "/KeyInfo/X509Data/X509Certificate", index);
                while (parser.HasXPathMatch(certificatePath))
                {
                    parser.ValidateXPath(certificatePath);
                    Certificates.Append(parser.GetCurrentNodeName());
                    index++;
                    certificatePath = FormatWithIntArg("{0}{1}[{2}]", basePath, "/KeyInfo/X509Data/X509Certificate", index);
                }
            }

            int transformCount = -1;
            if (parser.HasXPathMatch(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms")))
            {
                parser.ValidateXPath(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms"));
                transformCount = parser.GetNodeIndex();
            }

            ByteBuffer2 transformPath = new ByteBuffer2();
            transformPath.y(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms"));
            int prefixLength = transformPath.w();
            for (int i = 0; i < transformCount; i++)
            {
                transformPath.wE(prefixLength);
                transformPath.w(this.FormatIntWith("/[{0}]", i + 1));
                parser.ValidateXPath(transformPath.B());
                string algorithm = parser.GetAttributeValueByName("Algorithm");
                ByteBuffer2 transformUri = new ByteBuffer2();
                MapTransformNameToUri(algorithm, transformUri);
                if (Transforms.w() > 0)
                {
                    Transforms.w(",");
                }

                Transforms.w(transformUri.B());
            }

            if (certificate != null)
            {
                if (this.X509Data.w() > 0 || KeyValue.w() > 0)
                {
                    ByteBuffer2 keyData = new ByteBuffer2();
                    if (this.X509Data.w() > 0)
                    {
                        keyData.w(this.X509Data.B());
                    }
                    else
                    {
                        keyData.w(KeyValue.B());
                    }

                    try
                    {
                        certificate.SetStoreBytes(StringUtil2.GetLatin1Bytes(keyData.B()));
                        certificate.SetStoreType(17);
                        certificate.SetAlias("*");
                    }
                    catch (SystemX.Exception ex)
                    {
                        if (context != null)
                        {
                            context.CC(611, "Failed to parse certificate: " + CodedException.GetMessage(ex));
                        }

                        ParseSucceeded = false;
                        return;
                    }

                    ParseSucceeded = true;
                    return;
                }
                if (required)
                {
                    if (context != null)
                    {
                        context.CC(611, "Failed to parse certificate: KeyInfo does not contain X509Data or KeyValue.");
                    }

                    ParseSucceeded = false;
                    return;
                }
            }
        }

        public void BuildKeyInfoXml(ByteBuffer2 output, bool clearCache)
        {
            if (this.CachedXml.w() > 0)
            {
                output.wJ(this.CachedXml);
                if (clearCache)
                {
                    this.CachedXml.u();
                }

                return;
            }

            ByteBuffer2 startTag = new ByteBuffer2();
            ByteBuffer2 endTag = new ByteBuffer2();
            ByteBuffer2 content = new ByteBuffer2();
            if (KeyInfoId.w() > 0)
            {
                content.w(this.FormatWithTwoArgs("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", XmlDsigNamespace, KeyInfoId.B()));
            }
            else
            {
                startTag.w(this.FormatWithArg("<KeyInfo xmlns=\"{0}\">", XmlDsigNamespace));
            }

            if (this.KeyName.w() > 0)
            {
                content.w(this.FormatWithArg("<KeyName>{0}</KeyName>", this.KeyName.B()));
            }

            if (KeyValue.w() > 0)
            {
                content.w(this.FormatWithArg("<KeyValue>{0}</KeyValue>", KeyValue.B()));
            }

            if (RetrievalUri.w() > 0 || RetrievalType.w() > 0 || Transforms.w() > 0)
            {
                content.w("<RetrievalMethod");
                if (RetrievalUri.w() > 0)
                {
                    content.w(this.FormatWithArg(" URI=\"{0}\"", RetrievalUri.B()));
                }

                if (RetrievalType.w() > 0)
                {
                    content.w(this.FormatWithArg(" Type=\"{0}\"", RetrievalType.B()));
                }

                if (Transforms.w() > 0)
                {
                    content.w(">");
                    StringList transformNames = new StringList();
                    TokenizeIntoList(Transforms.B(), ",", transformNames);
                    if (transformNames.Size() > 0)
                    {
                        content.w("<Transforms>");
                        for (int i = 0; i < transformNames.Size(); i++)
                        {
                            ByteBuffer2 transformUri = new ByteBuffer2();
                            MapTransformNameToUri(transformNames.Get(i), transformUri);
                            content.w(this.FormatWithArg("<Transform Algorithm=\"{0}\"></Transform>", transformUri.B()));
                        }

                        content.w("</Transforms>");
                    }

                    content.w("</RetrievalMethod>");
                }
                else
                {
                    content.w("/>");
                }
            }

            if (this.X509Data.w() > 0)
            {
                content.w(this.X509Data.B());
            }

            if (this.AppendedXml.w() > 0)
            {
                content.w(this.AppendedXml.B());
            }

            endTag.w("</KeyInfo>");
            if (content.w() > 0)
            {
                output.w(startTag.B());
                output.w(content.B());
                output.w(endTag.B());
            }
        }
    }
}
