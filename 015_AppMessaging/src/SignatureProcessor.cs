using System;

namespace App.Messaging
{
    /// <summary>
    /// Stores the user processed signature element.
    /// </summary>
    internal sealed class SignatureProcessor : XmlAlgorithmMapper
    {
        /// <summary>
        /// StringBuilder variable to hold the processed element name or path.
        /// </summary>
        private ByteBuffer2 pathBuffer = new ByteBuffer2();

        /// <summary>
        /// Signature ID value.
        /// </summary>
        public ByteBuffer2 signatureId = new ByteBuffer2();
        /// <summary>
        /// Canonicalization algorithm name.
        /// </summary>
        public ByteBuffer2 canonicalizationMethod = new ByteBuffer2();
        /// <summary>
        /// Signature algorithm name.
        /// </summary>
        public ByteBuffer2 signatureMethod = new ByteBuffer2();
        /// <summary>
        /// Signature value.
        /// </summary>
        public ByteBuffer2 signatureValue = new ByteBuffer2();
        /// <summary>
        /// Loaded signature element.
        /// </summary>
        public ByteBuffer2 signatureXml = new ByteBuffer2();
        /// <summary>
        /// Namespaces for InclusiveNamespaces element.
        /// </summary>
        public ByteBuffer2 inclusiveNamespaces = new ByteBuffer2();

        /// <summary>
        /// Signed elements.
        /// </summary>
        public ObjectList references = new ObjectList();

        /// <summary>
        /// Key information of the signature.
        /// </summary>
        public KeyInfoBuilder referenceStore = new KeyInfoBuilder();

        /// <summary>
        /// Constructs SignatureProcessor object.
        /// </summary>
        public SignatureProcessor()
        {
            this.FinishDocument();
        }

        /// <summary>
        /// Resets all functions.
        /// </summary>
        public override void FinishDocument()
        {
            this.ResetSignature(false);
        }

        /// <summary>
        /// Resets all parameters and optionally the key information.
        /// </summary>
        /// <param name="innerOnly">True to erase only 'inner' parameters.</param>
        public void ResetSignature(bool innerOnly)
        {
            this.signatureId.u();
            this.canonicalizationMethod.y(C14nName);
            this.signatureMethod.y(RsaSha1Name);
            this.signatureValue.u();
            this.signatureXml.u();
            this.references.Clear();
            this.inclusiveNamespaces.u();

            if (!innerOnly)
            {
                this.referenceStore.FinishDocument();
            }
        }

        /// <summary>
        /// Loads the signature information from the loaded signature element and its key information.
        /// </summary>
        /// <param name="context">Object for the user to access the loaded user-read only parameters.</param>
        /// <param name="certificate">Certificate used for the key information.</param>
        public void ParseSignature(SignatureContext context, CertificateHolder certificate)
        {
            XmlMarkupParser parser = new XmlMarkupParser(null, new object());

            this.TraceDebug("Parsing signature element:");
            this.TraceDebug(this.signatureXml.B());

            parser.SetBuildDom(true);
            parser.WriteText(this.signatureXml.B());

            this.ReadAttributeValue(parser, "/Signature", "id", this.signatureId);
            this.ReadAttributeValue(parser, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", this.canonicalizationMethod);
            this.ReadAttributeValue(parser, "/Signature/SignedInfo/CanonicalizationMethod/InclusiveNamespaces", "PrefixList", this.inclusiveNamespaces);
            this.ReadAttributeValue(parser, "/Signature/SignedInfo/SignatureMethod", "Algorithm", this.signatureMethod);
            this.ReadPrimaryValue(parser, "/Signature/SignatureValue", this.signatureValue);
            this.ParseReferences(parser);

            this.MapC14nUriToName(this.canonicalizationMethod.B(), this.canonicalizationMethod);
            this.MapSignatureUriToName(this.signatureMethod.B(), this.signatureMethod);

            this.TraceDebug("Finished parsing signature element:");
            this.TraceDebug(this.AppendAndGet("SignatureId            =", this.signatureId.B()));
            this.TraceDebug(this.AppendAndGet("CanonicalizationMethod =", this.canonicalizationMethod.B()));
            this.TraceDebug(this.AppendAndGet("SignatureMethod        =", this.signatureMethod.B()));
            this.TraceDebug(this.AppendAndGet("SignatureValue         =", this.signatureValue.B()));

            //Detailed info
            this.GetContentText();

            this.referenceStore.ParseKeyInfo(context, parser, this.signatureXml.B(), "/Signature", certificate, !XmlAlgorithmMapper.MatchesPattern(this.signatureMethod.B(), HmacSha1Name));
        }

        /// <summary>
        /// Processes the signature element and stores it in an XML string.
        /// </summary>
        public void BuildSignatureXml()
        {
            ByteBuffer2 xml = new ByteBuffer2();
            ByteBuffer2 idAttribute = new ByteBuffer2();
            ByteBuffer2 canonicalization = new ByteBuffer2();
            ByteBuffer2 signatureAlgorithm = new ByteBuffer2();
            ByteBuffer2 keyInfo = new ByteBuffer2();

            if (this.signatureId.w() > 0)
            {
                idAttribute.y(this.FormatWithArg("Id=\"{0}\" ", this.signatureId.B()));
            }

            this.MapC14nNameToBlank(this.canonicalizationMethod.B(), canonicalization);
            this.MapSignatureNameToBlank(this.signatureMethod.B(), signatureAlgorithm);
            this.referenceStore.BuildKeyInfoXml(keyInfo, (this.signatureValue.w() > 0));

            xml.w(this.FormatWithTwoArgs("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.B(), XmlDsigNamespace));
            xml.w("<ds:SignedInfo>");

            xml.w(this.FormatWithArg("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", canonicalization.B()));
            xml.w(this.FormatWithArg("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureAlgorithm.B()));

            int index;
            for (index = 0; index < this.references.F(); index++)
            {
                SignatureReference reference = (SignatureReference)this.references.s(index);

                StringList transforms = new StringList();
                StringList prefixes = new StringList();

                ByteBuffer2 digestUri = new ByteBuffer2();

                this.TokenizeIntoList(reference.GetTransform(), ",", transforms);
                this.TokenizeStrictIntoList(reference.GetInclusivePrefixes(), ",", prefixes);

                for (int transformIndex = 0; transformIndex < transforms.Size(); transformIndex++)
                {
                    ByteBuffer2 transformUri = new ByteBuffer2();

                    this.MapTransformNameToUri(transforms.Get(transformIndex), transformUri);
                    transforms.SetText(transformIndex, transformUri.B());
                }

                this.MapDigestNameToUri(reference.GetDigestAlgorithm(), digestUri);

                if (this.g(reference.GetUri()) > 0)
                    if (reference.IsDigestComputed())
                        xml.w(this.FormatWithArg("<ds:Reference URI=\"{0}\">", reference.GetUri()));
                    else
                        xml.w(this.FormatWithArg("<ds:Reference URI=\"#{0}\">", reference.GetUri()));
                else
                    xml.w("<ds:Reference URI=\"\">");

                xml.w("<ds:Transforms>");
                xml.w(this.FormatWithArg("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", "http://www.w3.org/2000/09/xmldsig#enveloped-signature"));

                int position;
                for (position = 0; position < transforms.Size(); position++)
                {
                    if (XmlAlgorithmMapper.MatchesPattern(transforms.Get(position), "http://www.w3.org/2000/09/xmldsig#enveloped-signature") == false)
                    {
                        xml.w(this.FormatWithArg("<ds:Transform Algorithm=\"{0}\">", transforms.Get(position)));
                        if (transforms.Size() == prefixes.Size())
                        {
                            ByteBuffer2 prefixList = new ByteBuffer2();
                            prefixList.y(prefixes.Get(position));
                            prefixList.O();
                            if (prefixList.w() > 0)
                                xml.w(this.FormatWithArg("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", prefixes.Get(position)));
                        }
                        xml.w("</ds:Transform>");
                    }
                }

                xml.w("</ds:Transforms>");

                xml.w(this.FormatWithArg("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", digestUri.B()));
                xml.w(this.FormatWithArg("<ds:DigestValue>{0}</ds:DigestValue>", reference.GetDigestValue()));

                xml.w("</ds:Reference>");
            }

            xml.w("</ds:SignedInfo>");

            xml.w(this.FormatWithArg("<ds:SignatureValue>{0}</ds:SignatureValue>", this.signatureValue.B()));

            xml.w(keyInfo.B());

            xml.w("</ds:Signature>");

            this.signatureXml.y(xml.B());
        }

        /// <summary>
        /// Executes the Debug function to log all references in the processed signature element.
        /// </summary>
        public void GetContentText()
        {
            this.TraceDebug(this.FormatIntWith("{0} references in the signature:", this.references.F()));

            int index;
            for (index = 0; index < this.references.F(); index++)
            {
                SignatureReference reference = (SignatureReference)this.references.s(index);
                this.TraceDebug(this.FormatIntWith("Reference {0}:", index));

                this.TraceDebug(this.AppendAndGet("XMLElement      =", reference.GetXPath()));
                this.TraceDebug(this.AppendAndGet("URI             =", reference.GetUri()));
                this.TraceDebug(this.AppendAndGet("DigestAlgorithm =", reference.GetDigestAlgorithm()));
                this.TraceDebug(this.AppendAndGet("DigestValue     =", reference.GetDigestValue()));
                this.TraceDebug(this.AppendAndGet("Transforms      =", reference.GetTransform()));
            }
        }

        /// <summary>
        /// Reads the references of the signature element.
        /// </summary>
        /// <param name="parser">XmlMarkupParser object for parsing/reading the loaded XML document.</param>
        private void ParseReferences(XmlMarkupParser parser)
        {
            string signedInfoPath = "/Signature/SignedInfo";

            if (parser.HasXPathMatch(signedInfoPath))
            {
                parser.ValidateXPath(signedInfoPath);
                int count = parser.GetNodeIndex();

                int index;
                for (index = 0; index < count; index++)
                {
                    parser.ValidateXPath(signedInfoPath);

                    if (XmlAlgorithmMapper.MatchesPattern(this.GetElementLocalName(parser, index), "Reference"))
                    {
                        SignatureReference reference = new SignatureReference();

                        ByteBuffer2 referencePath = new ByteBuffer2();
                        ByteBuffer2 uri = new ByteBuffer2();
                        ByteBuffer2 digestAlgorithm = new ByteBuffer2();
                        ByteBuffer2 digestValue = new ByteBuffer2();
                        ByteBuffer2 transforms = new ByteBuffer2();
                        ByteBuffer2 prefixes = new ByteBuffer2();
                        ByteBuffer2 transformAlgorithm = new ByteBuffer2();
                        ByteBuffer2 prefixList = new ByteBuffer2();

                        referencePath.y(this.BuildIndexedPath(signedInfoPath, "/", index));
                        this.ReadAttributeValue(parser, referencePath.B(), "URI", uri);
                        this.ReadAttributeValue(parser, this.AppendAndGet(referencePath.B(), "/DigestMethod"), "Algorithm", digestAlgorithm);
                        this.ReadPrimaryValue(parser, this.AppendAndGet(referencePath.B(), "/DigestValue"), digestValue);

                        this.MapDigestUriToName(digestAlgorithm.B(), digestAlgorithm);
                        string transformsPath = this.AppendAndGet(referencePath.B(), "/Transforms");

                        if (parser.HasXPathMatch(transformsPath))
                        {
                            parser.ValidateXPath(transformsPath);
                            int transformCount = parser.GetNodeIndex();
                            int transformIndex;
                            for (transformIndex = 0; transformIndex < transformCount; transformIndex++)
                            {
                                parser.ValidateXPath(this.AppendAndGet(referencePath.B(), "/Transforms"));
                                if (XmlAlgorithmMapper.MatchesPattern(this.GetElementLocalName(parser, transformIndex), "Transform"))
                                {
                                    ByteBuffer2 transformPath = new ByteBuffer2();

                                    transformPath.y(this.BuildIndexedPath(referencePath.B(), "/Transforms/", transformIndex));
                                    parser.ValidateXPath(transformPath.B());
                                    this.ReadAttributeValue(parser, transformPath.B(), "Algorithm", transformAlgorithm);

                                    this.ToTransformName(transformAlgorithm.B(), transformAlgorithm);

                                    if (transformIndex > 0)
                                    {
                                        transforms.w(",");
                                        prefixes.w(",");
                                    }

                                    transforms.w(transformAlgorithm.B());

                                    transformPath.w("/InclusiveNamespaces");

                                    prefixList.u();
                                    this.ReadAttributeValue(parser, transformPath.B(), "PrefixList", prefixList);
                                    prefixes.w(prefixList.B());
                                }
                            }
                        }

                        reference.SetUri(uri.B());
                        reference.SetDigestAlgorithm(digestAlgorithm.B());
                        reference.SetDigestValue(digestValue.B());
                        reference.SetTransform(transforms.B());
                        reference.SetInclusivePrefixes(prefixes.B());

                        this.references.Add(reference);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the name of the XML element (no prefix).
        /// </summary>
        /// <param name="parser">XmlMarkupParser object for parsing/reading the loaded XML document.</param>
        /// <param name="index">Index of the element retrieved, index starts from 0.</param>
        /// <returns>Name of the element.</returns>
        private string GetElementLocalName(XmlMarkupParser parser, int index)
        {
            XmlNode2 node = (XmlNode2)parser.GetElementChildren().s(index);

            this.pathBuffer.y(node.GetName());

            int colon = this.pathBuffer.wC(":");

            if (colon >= 0)
            {
                this.pathBuffer.wq(colon + 1);
            }

            return this.pathBuffer.B();
        }

        /// <summary>
        /// Builds the XPath of an indexed child element.
        /// </summary>
        /// <param name="parentPath">XPath of the parent element.</param>
        /// <param name="separator">Path part appended to the parent path.</param>
        /// <param name="index">Index of the element, starting from 0.</param>
        /// <returns>XPath of the element.</returns>
        private string BuildIndexedPath(string parentPath, string separator, int index)
        {
            this.pathBuffer.y(parentPath);
            this.pathBuffer.w(separator);
            this.pathBuffer.w("[");
            this.pathBuffer.M(index + 1);
            this.pathBuffer.w("]");

            return this.pathBuffer.B();
        }
    }
}
