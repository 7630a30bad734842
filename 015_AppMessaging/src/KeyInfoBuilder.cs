/*
 * Holds the parts of a KeyInfo element as strings. ParseKeyInfo reads them from a parser under a
 * base path and can load a certificate from the key data. BuildKeyInfoXml writes them back as
 * markup in the XmlDsigNamespace. EncryptedType owns one of these per element and calls both
 * methods: it reads without a certificate and writes with the cache cleared.
 */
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
        /// <summary>
        /// One entry per X509Certificate child, taken from parser.GetCurrentNodeName, in document
        /// order.
        /// </summary>
        public StringList Certificates = new StringList();
        /// <summary>
        /// Set by ParseKeyInfo only when a certificate is passed in: true when it loaded, false
        /// when loading failed or required key data was missing.
        /// </summary>
        public bool ParseSucceeded;
        public KeyInfoBuilder()
        {
            this.FinishDocument();
        }

        /// <summary>
        /// Clears every part except AppendedXml, which keeps its value across resets.
        /// </summary>
        public override void FinishDocument()
        {
            KeyInfoId.Reset();
            this.KeyName.Reset();
            KeyValue.Reset();
            this.X509Data.Reset();
            RetrievalType.Reset();
            RetrievalUri.Reset();
            Transforms.Reset();
            this.CachedXml.Reset();
            Certificates.Clear();
            ParseSucceeded = false;
        }

        public void ParseKeyInfo(SignatureContext context, XmlMarkupParser parser, string xml, string basePath, CertificateHolder certificate, bool required)
        {
            this.TraceDebug("Parsing KeyInfo element:");
            this.TraceDebug(xml);
            parser.SetBuildDom(true);
            parser.WriteText(xml);
            // PGPData is rejected with code 602 before anything is read.
            if (parser.HasXPathMatch(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/PGPData")))
            {
                throw new CodedException(602, "PGPData format is not supported.");
            }

            ReadAttributeValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo"), "id", KeyInfoId);
            ReadPrimaryValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/KeyName"), this.KeyName);
            ReadAttributeValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod"), "URI", RetrievalUri);
            ReadAttributeValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod"), "Type", RetrievalType);
            // X509Data and KeyValue are read with ReadSecondaryValue. X509Data is then wrapped in
            // its own element, so it can be written or loaded as a whole.
            this.ReadSecondaryValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/X509Data"), this.X509Data);
            this.ReadSecondaryValue(parser, this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/KeyValue"), KeyValue);
            if (this.X509Data.CountBytes() > 0)
            {
                this.X509Data.SetText(this.FormatWithArg("<X509Data>{0}</X509Data>", this.X509Data.GetText()));
            }

            Certificates.Clear();
            string certificatePath = this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/X509Data/X509Certificate");
            if (parser.HasXPathMatch(certificatePath))
            {
                // Certificates are addressed by 1-based index ([1], [2] and so on) until a path no
                // longer matches.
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

            // -1 marks that there is no Transforms element, so the loop below does not run.
            // Otherwise GetNodeIndex after ValidateXPath gives the number of Transform children.
            int transformCount = -1;
            if (parser.HasXPathMatch(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms")))
            {
                parser.ValidateXPath(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms"));
                transformCount = parser.GetNodeIndex();
            }

            ByteBuffer2 transformPath = new ByteBuffer2();
            transformPath.SetText(this.FormatWithTwoArgs("{0}{1}", basePath, "/KeyInfo/RetrievalMethod/Transforms"));
            // Each pass cuts the path back to the Transforms prefix and appends the 1-based child
            // index, so ".../Transforms" becomes ".../Transforms/[1]", then ".../Transforms/[2]".
            int prefixLength = transformPath.CountBytes();
            for (int i = 0; i < transformCount; i++)
            {
                transformPath.RemoveFrom(prefixLength);
                transformPath.AppendString(this.FormatIntWith("/[{0}]", i + 1));
                parser.ValidateXPath(transformPath.GetText());
                string algorithm = parser.GetAttributeValueByName("Algorithm");
                ByteBuffer2 transformUri = new ByteBuffer2();
                // Each Algorithm is mapped through MapTransformNameToUri and joined with commas,
                // giving the list that BuildKeyInfoXml splits on ','.
                MapTransformNameToUri(algorithm, transformUri);
                if (Transforms.CountBytes() > 0)
                {
                    Transforms.AppendString(",");
                }

                Transforms.AppendString(transformUri.GetText());
            }

            if (certificate != null)
            {
                // X509Data is preferred over KeyValue as the certificate source. Either one is
                // loaded into the holder as Latin-1 bytes, with store type 17 and alias "*".
                if (this.X509Data.CountBytes() > 0 || KeyValue.CountBytes() > 0)
                {
                    ByteBuffer2 keyData = new ByteBuffer2();
                    if (this.X509Data.CountBytes() > 0)
                    {
                        keyData.AppendString(this.X509Data.GetText());
                    }
                    else
                    {
                        keyData.AppendString(KeyValue.GetText());
                    }

                    try
                    {
                        certificate.SetStoreBytes(StringUtil2.GetLatin1Bytes(keyData.GetText()));
                        certificate.SetStoreType(17);
                        certificate.SetAlias("*");
                    }
                    catch (SystemX.Exception ex)
                    {
                        // A load failure is reported with code 611 through the context when there
                        // is one, and ParseSucceeded is set to false instead of rethrowing.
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
                // Missing key data is an error only when required is set; otherwise ParseSucceeded
                // keeps its previous value.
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
            // Cached markup, when present, is written instead of building from the fields;
            // clearCache makes that cache single-use.
            if (this.CachedXml.CountBytes() > 0)
            {
                output.AppendBuffer(this.CachedXml);
                if (clearCache)
                {
                    this.CachedXml.Reset();
                }

                return;
            }

            ByteBuffer2 startTag = new ByteBuffer2();
            ByteBuffer2 endTag = new ByteBuffer2();
            ByteBuffer2 content = new ByteBuffer2();
            // With an Id, the opening tag goes into content and startTag stays empty; either way
            // the opening tag is written first. Without an Id and without other parts, content
            // stays empty and no KeyInfo is written at all.
            if (KeyInfoId.CountBytes() > 0)
            {
                content.AppendString(this.FormatWithTwoArgs("<KeyInfo xmlns=\"{0}\" Id=\"{1}\">", XmlDsigNamespace, KeyInfoId.GetText()));
            }
            else
            {
                startTag.AppendString(this.FormatWithArg("<KeyInfo xmlns=\"{0}\">", XmlDsigNamespace));
            }

            if (this.KeyName.CountBytes() > 0)
            {
                content.AppendString(this.FormatWithArg("<KeyName>{0}</KeyName>", this.KeyName.GetText()));
            }

            if (KeyValue.CountBytes() > 0)
            {
                content.AppendString(this.FormatWithArg("<KeyValue>{0}</KeyValue>", KeyValue.GetText()));
            }

            // RetrievalMethod is written when any of its parts is set, and it self-closes unless
            // there are transforms.
            if (RetrievalUri.CountBytes() > 0 || RetrievalType.CountBytes() > 0 || Transforms.CountBytes() > 0)
            {
                content.AppendString("<RetrievalMethod");
                if (RetrievalUri.CountBytes() > 0)
                {
                    content.AppendString(this.FormatWithArg(" URI=\"{0}\"", RetrievalUri.GetText()));
                }

                if (RetrievalType.CountBytes() > 0)
                {
                    content.AppendString(this.FormatWithArg(" Type=\"{0}\"", RetrievalType.GetText()));
                }

                if (Transforms.CountBytes() > 0)
                {
                    content.AppendString(">");
                    StringList transformNames = new StringList();
                    // Transforms holds the comma-joined list from ParseKeyInfo, and each entry
                    // goes through MapTransformNameToUri again before it is written.
                    TokenizeIntoList(Transforms.GetText(), ",", transformNames);
                    if (transformNames.Size() > 0)
                    {
                        content.AppendString("<Transforms>");
                        for (int i = 0; i < transformNames.Size(); i++)
                        {
                            ByteBuffer2 transformUri = new ByteBuffer2();
                            MapTransformNameToUri(transformNames.Get(i), transformUri);
                            content.AppendString(this.FormatWithArg("<Transform Algorithm=\"{0}\"></Transform>", transformUri.GetText()));
                        }

                        content.AppendString("</Transforms>");
                    }

                    content.AppendString("</RetrievalMethod>");
                }
                else
                {
                    content.AppendString("/>");
                }
            }

            if (this.X509Data.CountBytes() > 0)
            {
                content.AppendString(this.X509Data.GetText());
            }

            // AppendedXml is written last, after X509Data, as raw markup.
            if (this.AppendedXml.CountBytes() > 0)
            {
                content.AppendString(this.AppendedXml.GetText());
            }

            endTag.AppendString("</KeyInfo>");
            // For example, KeyName "k1" alone with no Id writes <KeyInfo
            // xmlns="..."><KeyName>k1</KeyName></KeyInfo>.
            if (content.CountBytes() > 0)
            {
                output.AppendString(startTag.GetText());
                output.AppendString(content.GetText());
                output.AppendString(endTag.GetText());
            }
        }
    }
}
