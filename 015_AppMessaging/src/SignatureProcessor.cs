/*
 * Holds one ds:Signature as separate fields and converts it in both directions. ParseSignature
 * reads the raw XML in signatureXml through an XmlMarkupParser DOM into the Id, algorithm, value
 * and inclusive-namespace fields. It fills references with one SignatureReference per Reference
 * element, then hands the key information to referenceStore. BuildSignatureXml goes the other way:
 * it renders the fields and references as ds:-prefixed XML and writes the result back into
 * signatureXml. GetElementLocalName and BuildIndexedPath both write into the shared pathBuffer, so
 * each call overwrites the text left by the previous one.
 */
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
            // A new object starts in the reset state through FinishDocument, so the algorithm
            // fields hold C14nName and RsaSha1Name rather than being empty.
            this.FinishDocument();
        }

        /// <summary>
        /// Resets all functions.
        /// </summary>
        public override void FinishDocument()
        {
            // A full reset passes false, so referenceStore's key information is cleared along with
            // the signature fields.
            this.ResetSignature(false);
        }

        /// <summary>
        /// Resets all parameters and optionally the key information.
        /// </summary>
        /// <param name="innerOnly">True to erase only 'inner' parameters.</param>
        public void ResetSignature(bool innerOnly)
        {
            this.signatureId.Reset();
            // The two algorithm fields get default names instead of being emptied, so
            // BuildSignatureXml always has a name to map to an Algorithm URI even when nothing was
            // loaded.
            this.canonicalizationMethod.SetText(C14nName);
            this.signatureMethod.SetText(RsaSha1Name);
            this.signatureValue.Reset();
            this.signatureXml.Reset();
            // ParseReferences only appends to this list, so this is the place where previously
            // parsed or added references are dropped.
            this.references.Clear();
            this.inclusiveNamespaces.Reset();

            // With innerOnly true, the key information in referenceStore is kept. Only the Id,
            // algorithms, value, XML, references and inclusive namespaces start over.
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
            // The parser works only on the text already in signatureXml, so that buffer must be
            // filled before this method is called.
            XmlMarkupParser parser = new XmlMarkupParser(null, new object());

            this.TraceDebug("Parsing signature element:");
            this.TraceDebug(this.signatureXml.GetText());

            // DOM building is switched on before WriteText so that the XPath reads below can query
            // the parsed tree.
            parser.SetBuildDom(true);
            parser.WriteText(this.signatureXml.GetText());

            // All paths are unprefixed and rooted at /Signature. The Id is taken from an attribute
            // spelled "id", and any field whose path is absent is left as the read helper leaves
            // it.
            this.ReadAttributeValue(parser, "/Signature", "id", this.signatureId);
            this.ReadAttributeValue(parser, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", this.canonicalizationMethod);
            this.ReadAttributeValue(parser, "/Signature/SignedInfo/CanonicalizationMethod/InclusiveNamespaces", "PrefixList", this.inclusiveNamespaces);
            this.ReadAttributeValue(parser, "/Signature/SignedInfo/SignatureMethod", "Algorithm", this.signatureMethod);
            this.ReadPrimaryValue(parser, "/Signature/SignatureValue", this.signatureValue);
            this.ParseReferences(parser);

            // The values read so far are algorithm URIs. These calls convert them in place, in the
            // same buffer, into the internal names that BuildSignatureXml and
            // SignatureValueCalculator compare against.
            this.MapC14nUriToName(this.canonicalizationMethod.GetText(), this.canonicalizationMethod);
            this.MapSignatureUriToName(this.signatureMethod.GetText(), this.signatureMethod);

            this.TraceDebug("Finished parsing signature element:");
            this.TraceDebug(this.AppendAndGet("SignatureId            =", this.signatureId.GetText()));
            this.TraceDebug(this.AppendAndGet("CanonicalizationMethod =", this.canonicalizationMethod.GetText()));
            this.TraceDebug(this.AppendAndGet("SignatureMethod        =", this.signatureMethod.GetText()));
            this.TraceDebug(this.AppendAndGet("SignatureValue         =", this.signatureValue.GetText()));

            //Detailed info
            this.GetContentText();

            // The last argument is false only when the signature method matches HmacSha1Name, and
            // true for the other methods. referenceStore receives the raw XML and the /Signature
            // root so it can read KeyInfo itself.
            this.referenceStore.ParseKeyInfo(context, parser, this.signatureXml.GetText(), "/Signature", certificate, !XmlAlgorithmMapper.MatchesPattern(this.signatureMethod.GetText(), HmacSha1Name));
        }

        /// <summary>
        /// Processes the signature element and stores it in an XML string.
        /// </summary>
        public void BuildSignatureXml()
        {
            // Every part is rebuilt from the current fields, so names set since parsing, or added
            // by hand to references, appear in the output.
            ByteBuffer2 xml = new ByteBuffer2();
            ByteBuffer2 idAttribute = new ByteBuffer2();
            ByteBuffer2 canonicalization = new ByteBuffer2();
            ByteBuffer2 signatureAlgorithm = new ByteBuffer2();
            ByteBuffer2 keyInfo = new ByteBuffer2();

            if (this.signatureId.CountBytes() > 0)
            {
                // The trailing space lets the attribute sit directly before xmlns:ds. For Id
                // "sig1" the tag is <ds:Signature Id="sig1" xmlns:ds="...">; with no Id it is
                // <ds:Signature xmlns:ds="...">.
                idAttribute.SetText(this.FormatWithArg("Id=\"{0}\" ", this.signatureId.GetText()));
            }

            // The stored internal names are turned back into Algorithm URI text for the two method
            // elements.
            this.MapC14nNameToBlank(this.canonicalizationMethod.GetText(), canonicalization);
            this.MapSignatureNameToBlank(this.signatureMethod.GetText(), signatureAlgorithm);
            // The second argument is true only when a signature value is already present.
            this.referenceStore.BuildKeyInfoXml(keyInfo, (this.signatureValue.CountBytes() > 0));

            xml.AppendString(this.FormatWithTwoArgs("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.GetText(), XmlDsigNamespace));
            xml.AppendString("<ds:SignedInfo>");

            xml.AppendString(this.FormatWithArg("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", canonicalization.GetText()));
            xml.AppendString(this.FormatWithArg("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureAlgorithm.GetText()));

            int index;
            for (index = 0; index < this.references.Size(); index++)
            {
                SignatureReference reference = (SignatureReference)this.references.Get(index);

                StringList transforms = new StringList();
                StringList prefixes = new StringList();

                ByteBuffer2 digestUri = new ByteBuffer2();

                // Transforms and inclusive prefixes are comma-separated strings that line up by
                // position, as ParseReferences builds them. Each transform name is then replaced
                // in place by its URI.
                this.TokenizeIntoList(reference.GetTransform(), ",", transforms);
                this.TokenizeStrictIntoList(reference.GetInclusivePrefixes(), ",", prefixes);

                for (int transformIndex = 0; transformIndex < transforms.Size(); transformIndex++)
                {
                    ByteBuffer2 transformUri = new ByteBuffer2();

                    this.MapTransformNameToUri(transforms.Get(transformIndex), transformUri);
                    transforms.SetText(transformIndex, transformUri.GetText());
                }

                // The digest algorithm name is mapped to its URI for the DigestMethod element.
                this.MapDigestNameToUri(reference.GetDigestAlgorithm(), digestUri);

                // An empty URI gives URI="". A reference whose digest is already computed keeps
                // its URI as stored. Otherwise the URI is treated as an Id and gets a '#', so
                // "body" becomes URI="#body".
                if (this.g(reference.GetUri()) > 0)
                    if (reference.IsDigestComputed())
                        xml.AppendString(this.FormatWithArg("<ds:Reference URI=\"{0}\">", reference.GetUri()));
                    else
                        xml.AppendString(this.FormatWithArg("<ds:Reference URI=\"#{0}\">", reference.GetUri()));
                else
                    xml.AppendString("<ds:Reference URI=\"\">");

                xml.AppendString("<ds:Transforms>");
                // The enveloped-signature transform is always written first for every reference,
                // whatever the transform list holds.
                xml.AppendString(this.FormatWithArg("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", "http://www.w3.org/2000/09/xmldsig#enveloped-signature"));

                int position;
                for (position = 0; position < transforms.Size(); position++)
                {
                    // An enveloped-signature entry in the list is skipped so that the fixed
                    // transform above is not written twice.
                    if (XmlAlgorithmMapper.MatchesPattern(transforms.Get(position), "http://www.w3.org/2000/09/xmldsig#enveloped-signature") == false)
                    {
                        xml.AppendString(this.FormatWithArg("<ds:Transform Algorithm=\"{0}\">", transforms.Get(position)));
                        // Prefix lists are used only when there is exactly one prefix entry per
                        // transform. If the counts differ, no InclusiveNamespaces element is
                        // written for any transform of this reference.
                        if (transforms.Size() == prefixes.Size())
                        {
                            ByteBuffer2 prefixList = new ByteBuffer2();
                            prefixList.SetText(prefixes.Get(position));
                            // The trimmed copy only decides whether the list is blank. The
                            // untrimmed entry is what goes into PrefixList.
                            prefixList.Trim();
                            if (prefixList.CountBytes() > 0)
                                xml.AppendString(this.FormatWithArg("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", prefixes.Get(position)));
                        }
                        xml.AppendString("</ds:Transform>");
                    }
                }

                xml.AppendString("</ds:Transforms>");

                xml.AppendString(this.FormatWithArg("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", digestUri.GetText()));
                // The digest value is written exactly as stored; nothing is computed here.
                xml.AppendString(this.FormatWithArg("<ds:DigestValue>{0}</ds:DigestValue>", reference.GetDigestValue()));

                xml.AppendString("</ds:Reference>");
            }

            xml.AppendString("</ds:SignedInfo>");

            // SignatureValue follows SignedInfo and comes before the key information. An empty
            // value still produces an empty SignatureValue element.
            xml.AppendString(this.FormatWithArg("<ds:SignatureValue>{0}</ds:SignatureValue>", this.signatureValue.GetText()));

            xml.AppendString(keyInfo.GetText());

            xml.AppendString("</ds:Signature>");

            // The newly built XML replaces whatever signatureXml held, including XML that was
            // parsed earlier.
            this.signatureXml.SetText(xml.GetText());
        }

        /// <summary>
        /// Executes the Debug function to log all references in the processed signature element.
        /// </summary>
        public void GetContentText()
        {
            // Logs each reference's fields at debug level without changing them.
            this.TraceDebug(this.FormatIntWith("{0} references in the signature:", this.references.Size()));

            int index;
            for (index = 0; index < this.references.Size(); index++)
            {
                SignatureReference reference = (SignatureReference)this.references.Get(index);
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

            // Without a SignedInfo element nothing is added. Any found references are appended,
            // because this method does not clear the list.
            if (parser.HasXPathMatch(signedInfoPath))
            {
                parser.ValidateXPath(signedInfoPath);
                // The count covers every child of SignedInfo, including CanonicalizationMethod and
                // SignatureMethod. The name check below picks out the Reference children.
                int count = parser.GetNodeIndex();

                int index;
                for (index = 0; index < count; index++)
                {
                    // SignedInfo is selected again on each pass, because the transform reads below
                    // select other paths on the same parser.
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

                        // Child positions are 1-based and count every child. For index 2 the path
                        // is "/Signature/SignedInfo/[3]", and it is kept in a separate buffer
                        // because pathBuffer is overwritten by the next helper call.
                        referencePath.SetText(this.BuildIndexedPath(signedInfoPath, "/", index));
                        this.ReadAttributeValue(parser, referencePath.GetText(), "URI", uri);
                        this.ReadAttributeValue(parser, this.AppendAndGet(referencePath.GetText(), "/DigestMethod"), "Algorithm", digestAlgorithm);
                        this.ReadPrimaryValue(parser, this.AppendAndGet(referencePath.GetText(), "/DigestValue"), digestValue);

                        // The DigestMethod URI is converted in place to the internal digest name.
                        this.MapDigestUriToName(digestAlgorithm.GetText(), digestAlgorithm);
                        string transformsPath = this.AppendAndGet(referencePath.GetText(), "/Transforms");

                        // Transforms is optional. When it is missing, the reference keeps empty
                        // transform and prefix strings.
                        if (parser.HasXPathMatch(transformsPath))
                        {
                            parser.ValidateXPath(transformsPath);
                            int transformCount = parser.GetNodeIndex();
                            int transformIndex;
                            for (transformIndex = 0; transformIndex < transformCount; transformIndex++)
                            {
                                parser.ValidateXPath(this.AppendAndGet(referencePath.GetText(), "/Transforms"));
                                if (XmlAlgorithmMapper.MatchesPattern(this.GetElementLocalName(parser, transformIndex), "Transform"))
                                {
                                    ByteBuffer2 transformPath = new ByteBuffer2();

                                    transformPath.SetText(this.BuildIndexedPath(referencePath.GetText(), "/Transforms/", transformIndex));
                                    parser.ValidateXPath(transformPath.GetText());
                                    this.ReadAttributeValue(parser, transformPath.GetText(), "Algorithm", transformAlgorithm);

                                    this.ToTransformName(transformAlgorithm.GetText(), transformAlgorithm);

                                    // A comma is added to both strings for every transform after
                                    // the first, even when the PrefixList is empty. This keeps
                                    // both strings aligned by position, so "a,b" pairs with ",ns".
                                    if (transformIndex > 0)
                                    {
                                        transforms.AppendString(",");
                                        prefixes.AppendString(",");
                                    }

                                    transforms.AppendString(transformAlgorithm.GetText());

                                    // The PrefixList is read from the InclusiveNamespaces child of
                                    // this Transform.
                                    transformPath.AppendString("/InclusiveNamespaces");

                                    prefixList.Reset();
                                    this.ReadAttributeValue(parser, transformPath.GetText(), "PrefixList", prefixList);
                                    prefixes.AppendString(prefixList.GetText());
                                }
                            }
                        }

                        // The reference's XPath is not set here; only the URI, digest, transform
                        // and prefix data come from the XML.
                        reference.SetUri(uri.GetText());
                        reference.SetDigestAlgorithm(digestAlgorithm.GetText());
                        reference.SetDigestValue(digestValue.GetText());
                        reference.SetTransform(transforms.GetText());
                        reference.SetInclusivePrefixes(prefixes.GetText());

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
            // Uses the element children of the parser's current selection, so the caller must have
            // selected the parent with ValidateXPath first.
            XmlNode2 node = (XmlNode2)parser.GetElementChildren().s(index);

            this.pathBuffer.SetText(node.GetName());

            int colon = this.pathBuffer.IndexOf(":");

            if (colon >= 0)
            {
                // Everything up to and including the first colon is removed. For "ds:Reference"
                // the colon is at 2, so 3 characters go and "Reference" is left.
                this.pathBuffer.RemoveHead(colon + 1);
            }

            return this.pathBuffer.GetText();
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
            // Writes into the shared pathBuffer, replacing any text a previous call to this method
            // or GetElementLocalName left there.
            this.pathBuffer.SetText(parentPath);
            this.pathBuffer.AppendString(separator);
            this.pathBuffer.AppendString("[");
            // The zero-based index becomes a 1-based position. BuildIndexedPath("/a",
            // "/Transforms/", 0) gives "/a/Transforms/[1]".
            this.pathBuffer.AppendNumber(index + 1);
            this.pathBuffer.AppendString("]");

            return this.pathBuffer.GetText();
        }
    }
}
