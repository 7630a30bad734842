/*
 * Opens a ZIP-based package laid out with the package relationship schemas, loads its content-type
 * table, relationships and property parts, and lets a caller select one part by name to read,
 * replace or parse as XML. ReadPcapFile stores the path, and LoadPackage then scans the archive.
 * It loads content types before relationships because each relationship is tagged with its content
 * type, and it loads properties last because they are found through relationships. Part bytes
 * arrive through the archive's progress callback: ExtractPart installs partBuffer, OnProgress
 * fills it, and an IO failure recorded there is rethrown after extraction. Other archive and
 * parser callbacks are passed on to an optional listener.
 */
namespace App.Messaging
{
    internal sealed class PackageDocument : BaseCodec, IProgressHandler, IErrorHandler, IHtmlEventSink
    {
        public const string RelationshipsPartName = "/_rels/.rels";

        public const string ContentTypesPartName = "/[Content_Types].xml";

        /// <summary>
        /// Thrown when the selected part has no matching archive entry.
        /// </summary>
        public const int PartNotFoundCode = 268;

        public const int EmptyPartDataCode = 269;

        /// <summary>
        /// Null until LoadPackage and again after ClosePackage; reading or writing parts needs it
        /// loaded.
        /// </summary>
        private ZipArchive archive;

        private string packagePath;

        /// <summary>
        /// Null until LoadPackage, Reset or CreateRelationships fills it; LoadPartRelationships
        /// replaces it with one part's relationships.
        /// </summary>
        private ObjectList relationships;

        private ObjectList properties;

        private ObjectList contentTypes;

        /// <summary>
        /// Non-null only while ExtractPart runs, which makes OnProgress write part bytes here
        /// instead of forwarding them to the listener.
        /// </summary>
        private MemoryOutputStream partBuffer;

        private XmlMarkupParser xmlParser;

        private IPackageListener listener;

        /// <summary>
        /// The selected part; the setter and ClosePackage keep it non-null, and it may be given
        /// with or without a leading slash.
        /// </summary>
        private string partName = "";

        /// <summary>
        /// Never null through SetPartData; an empty array stands for no data.
        /// </summary>
        private byte[] partData = AuthenticatorSettings.EmptyBytes;

        /// <summary>
        /// When true, internal relationship targets go through NormalizePath as they are read.
        /// </summary>
        private bool normalizeTargets = true;

        public PackageDocument(object listenerObject, object owner) : base(owner)
        {
            // Any other object leaves listener null, so forwarded notifications are dropped.
            if (listenerObject is IPackageListener)
            {
                listener = (IPackageListener)listenerObject;
            }
            // The main parser reports back to this instance, builds a DOM by default and holds the
            // part parsed by ReloadXmlPart.
            xmlParser = new XmlMarkupParser(this, this);
            xmlParser.SetBuildDom(true);
        }

        public string GetPackagePath()
        {
            return packagePath;
        }

        /// <summary>
        /// Only records the path; nothing is opened until LoadPackage.
        /// </summary>
        public void ReadPcapFile(string path)
        {
            packagePath = path;
        }

        public ObjectList GetRelationships()
        {
            return relationships;
        }

        public ObjectList GetProperties()
        {
            return this.properties;
        }

        public ObjectList GetContentTypes()
        {
            return contentTypes;
        }

        /// <summary>
        /// Returns the selected part name.
        /// </summary>
        public string GetDecryptedKeyName()
        {
            return partName;
        }

        public void SetPartName(string name)
        {
            partName = name;
            if (partName == null)
            {
                partName = "";
            }
        }

        public byte[] GetPartData()
        {
            return this.partData;
        }

        public void SetPartData(byte[] data)
        {
            this.partData = data;
            if (this.partData == null)
            {
                this.partData = AuthenticatorSettings.EmptyBytes;
            }
        }

        /// <summary>
        /// Reports the parser's DOM-building flag; normalizeTargets is written by
        /// SetIgnoreExtraChars and read by IsNormalizeTargets instead.
        /// </summary>
        public bool GetIgnoreExtraChars()
        {
            return xmlParser.IsBuildDom();
        }

        public void SetXmlStreaming(bool value)
        {
            xmlParser.SetBuildDom(value);
        }

        /// <summary>
        /// Returns the parser's namespace list, not a flag.
        /// </summary>
        public ObjectList IsWrapped()
        {
            return xmlParser.GetNamespaces();
        }

        public bool IsXmlValidated()
        {
            return xmlParser.IsElementStackEnabled();
        }

        public void SetXmlValidated(bool value)
        {
            xmlParser.SetElementStackEnabled(value);
        }

        public ObjectList GetXmlTree()
        {
            return xmlParser.GetAttributeList();
        }

        public ObjectList GetXmlElement()
        {
            return xmlParser.GetElementChildren();
        }

        /// <summary>
        /// Reads the parser's node prefix and changes no state; it returns the same value as
        /// GetXmlDefaultNamespace.
        /// </summary>
        public string ResetState()
        {
            return xmlParser.GetNodePrefix();
        }

        public string GetXmlDefaultNamespace()
        {
            return xmlParser.GetNodePrefix();
        }

        public string GetContentKeyAlias()
        {
            return xmlParser.GetParentPrefix();
        }

        public string GetHashAlgorithm()
        {
            return xmlParser.GetLastValue();
        }

        public void SetXmlRootPath(string path)
        {
            xmlParser.ValidateXPath(path);
        }

        public string GetEncryptionAlgorithmName()
        {
            return xmlParser.GetNodeId();
        }

        public string GetXmlPrefix()
        {
            return xmlParser.GetOpenTagText();
        }

        public string GetXmlMessage()
        {
            return xmlParser.GetCurrentNodeName();
        }

        public bool IsNormalizeTargets()
        {
            return normalizeTargets;
        }

        /// <summary>
        /// Sets normalizeTargets, which affects only relationships read afterwards.
        /// </summary>
        public void SetIgnoreExtraChars(bool value)
        {
            normalizeTargets = value;
        }

        /// <summary>
        /// The part selection is cleared before loading. Content types come first because
        /// ReadRelationships tags each relationship through LookupContentType, and properties come
        /// last because they are located through the root relationships.
        /// </summary>
        public void LoadPackage()
        {
            try
            {
                archive = new ZipArchive(this, this);
                archive.SetArchiveFileName(packagePath);
                archive.ScanArchive();
                partName = "";
                this.partData = AuthenticatorSettings.EmptyBytes;
                LoadContentTypes();
                relationships = this.ReadRelationships("/_rels/.rels");
                LoadProperties();
            }
            catch (System.IO.IOException ex)
            {
                // IO failures surface as a CodedException wrapping the original; other exception
                // types are not caught here.
                throw new CodedException((System.Exception)ex);
            }
        }

        /// <summary>
        /// Releases the archive and the parsed XML and clears the part selection, but keeps the
        /// relationship, property and content-type lists; Reset clears those too.
        /// </summary>
        public void ClosePackage()
        {
            if (archive != null)
            {
                archive.Reset();
                archive = null;
            }
            xmlParser.FlushDocument();
            partName = "";
            this.partData = AuthenticatorSettings.EmptyBytes;
        }

        /// <summary>
        /// Unlike LoadPackage, follows each relationship target into its own .rels part, gathering
        /// the whole relationship graph from the root.
        /// </summary>
        public void CreateRelationships()
        {
            try
            {
                relationships = new ObjectList();
                CollectRelationships("/_rels/.rels", relationships);
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException((System.Exception)ex);
            }
        }

        public void LoadPartRelationships()
        {
            if (partName == null)
            {
                partName = "";
            }
            // The leading separator is stripped from the partName field itself, so the field stays
            // changed after this call.
            if (partName.StartsWith("/") || partName.StartsWith("\\"))
            {
                partName = StringUtil2.Substring(partName, 1);
            }
            try
            {
                if (partName.Length > 0)
                {
                    // For word/document.xml this reads word/_rels/document.xml.rels; an empty name
                    // falls back to the root relationships.
                    string directory = this.GetDirectoryName(partName);
                    string fileName = this.GetFileName(partName);
                    relationships = this.ReadRelationships(directory + "/_rels/" + fileName + ".rels");
                }
                else
                {
                    relationships = this.ReadRelationships("/_rels/.rels");
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException((System.Exception)ex);
            }
        }

        public void ReloadXmlPart()
        {
            // The previous document is flushed first, so an empty partName leaves the parser empty
            // without error.
            xmlParser.FlushDocument();
            ByteStream stream = null;
            try
            {
                if (partName.Length > 0)
                {
                    // partName is looked up as given, with only a leading slash stripped;
                    // ReadPartData normalizes it instead.
                    stream = this.OpenPartStream(partName);
                    if (stream == null)
                    {
                        throw new CodedException(PartNotFoundCode, "Part \"" + partName + "\" was not found or it's stored in interleaved format.");
                    }
                    xmlParser.ReadFromStream(stream);
                }
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The name matches ignoring case, but the namespace must match exactly; a missing property
        /// yields an empty string.
        /// </summary>
        public string GetCorePropertyValue(string name, string namespaceUri)
        {
            PackageProperty property = FindProperty(name, namespaceUri);
            if (property == null)
            {
                return "";
            }
            return property.GetValue();
        }

        /// <summary>
        /// Uses the same rules as relationship tags, applied to the raw partName.
        /// </summary>
        public string GetPartContentType()
        {
            return LookupContentType(partName);
        }

        public void ReadPartData()
        {
            byte[] data = null;
            // Normalization lets word\..\word/document.xml resolve: it becomes /word/document.xml,
            // and the leading slash is stripped later for the archive lookup.
            string entryPath = NormalizePath(partName);
            data = this.ExtractPart(entryPath);
            // Stored before the check, so after a missing part GetPartData returns the empty array
            // rather than earlier bytes.
            SetPartData(data);
            if (data == null)
            {
                throw new CodedException(PartNotFoundCode, "Part \"" + partName + "\" was not found or it's stored in interleaved format.");
            }
        }

        public void WritePartData()
        {
            // Empty data is refused with code 269, the value of EmptyPartDataCode.
            if (this.partData == null || this.partData.Length == 0)
            {
                throw new CodedException(269, "PartData is null or empty. Can't replace a part with no content.");
            }
            // Only a leading slash is stripped and the entry must match exactly; the name is not
            // normalized as in ReadPartData.
            string entryName = this.ToEntryName(partName);
            IEntryMetadata entry = this.FindEntry(entryName);
            if (entry == null)
            {
                throw new CodedException(PartNotFoundCode, "Part \"" + partName + "\" was not found or it's stored in interleaved format.");
            }
            // The new bytes go to a temporary file whose path is handed to the matching entry
            // before the archive updates that entry.
            FileHandle tempFile = this.WriteTempFile(this.partData);
            entry.s(tempFile.GetAbsolutePath());
            ((IPartWriter)archive).H(true);
            archive.Update(entryName);
        }

        /// <summary>
        /// Returns the target of the first relationship whose type equals the argument, or an empty
        /// string; relationships must already be loaded.
        /// </summary>
        public string FindRelationshipTarget(string type)
        {
            for (int index = 0; index < relationships.Size(); index++)
            {
                PackageRelationship relationship = (PackageRelationship)relationships.Get(index);
                if (type.Equals(relationship.GetType()))
                {
                    return relationship.GetTarget();
                }
            }
            return "";
        }

        /// <summary>
        /// Returns to the constructed defaults, except that the three lists become empty instead of
        /// null and packagePath becomes empty.
        /// </summary>
        public void Reset()
        {
            ClosePackage();
            packagePath = "";
            relationships = new ObjectList();
            this.properties = new ObjectList();
            contentTypes = new ObjectList();
            normalizeTargets = true;
        }

        /// <summary>
        /// normalizePartName reads or writes normalizeTargets, and RelationshipIsExternal reads the
        /// flag of the relationship at the request's index. A write to RelationshipIsExternal is
        /// ignored and returns an empty string; other names go to the base codec.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest request)
        {
            if (request.IsNamed("normalizePartName"))
            {
                if (request.IsRead())
                {
                    return IsNormalizeTargets().ToString() ?? "";
                }
                SetIgnoreExtraChars(request.GetBool());
            }
            else if (request.IsNamed("RelationshipIsExternal"))
            {
                int index = request.GetIndex();
                if (request.IsRead())
                {
                    return ((PackageRelationship)this.GetRelationships().s(index)).IsExternal().ToString() ?? "";
                }
            }
            else
            {
                return base.GetContentText(request);
            }
            return "";
        }

        private static string NormalizePath(string path)
        {
            // Backslashes count as separators, blank and '.' segments are dropped and '..' removes
            // the previous segment: a/./b/../c becomes /a/c. An empty input returns an empty
            // string.
            string[] segments = path.Split(new char[]
            {
                '\\',
                '/'
            });
            ObjectList parts = new ObjectList();
            TextBuffer2 builder;
            for (int index = 0; index < segments.Length; index++)
            {
                string segment = segments[index].Trim();
                if (!StringUtil2.IsNullOrEmpty(segment) && !segment.Equals("."))
                {
                    if (segment.Equals(".."))
                    {
                        parts.RemoveAt(parts.Size() - 1);
                    }
                    else
                    {
                        parts.Add(segment);
                    }
                }
            }
            builder = new TextBuffer2();
            for (int index = 0; index < parts.Size(); index++)
            {
                builder.Append('/').Append(parts.Get(index).ToString());
            }
            return builder.ToString();
        }

        private FileHandle WriteTempFile(byte[] data)
        {
            ByteStream stream = null;
            try
            {
                // The temporary file is returned still on disk; only the stream is closed here.
                FileHandle tempFile = FileHandle.CreateTempFile("zoxftemp", null);
                stream = new FileOutputStream(tempFile.GetAbsolutePath());
                stream.WriteBytes(data);
                stream.Flush();
                return tempFile;
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException((System.Exception)ex);
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        private PackageProperty FindProperty(string name, string namespaceUri)
        {
            for (int index = 0; index < this.properties.Size(); index++)
            {
                PackageProperty property = (PackageProperty)this.properties.Get(index);
                if (StringUtil2.EqualsIgnoreCase(name, property.GetName()) && property.GetNamespaceUri().Equals(namespaceUri))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// Entries whose p() is false are matched by comparing the path's extension with H(), and
        /// the first hit is kept. Entries whose p() is true are matched on the whole path; a hit
        /// overrides and stops the scan. /word/document.xml has the extension xml, and a dot at
        /// index 0 gives no extension.
        /// </summary>
        private string LookupContentType(string path)
        {
            int dot = path.LastIndexOf('.');
            string extension = "";
            if (dot > 0)
            {
                extension = StringUtil2.Substring(path, dot + 1);
            }
            string contentType = "";
            for (int index = 0; index < contentTypes.Size(); index++)
            {
                ContentTypeEntry entry = (ContentTypeEntry)contentTypes.Get(index);
                if (contentType.Length == 0 && !entry.p())
                {
                    if (StringUtil2.EqualsIgnoreCase(extension, entry.H()))
                    {
                        contentType = entry.j();
                    }
                }
                else if (entry.p() && StringUtil2.EqualsIgnoreCase(path, entry.H()))
                {
                    contentType = entry.j();
                    break;
                }
            }
            return contentType;
        }

        /// <summary>
        /// Each relationship typed as core, extended or custom properties contributes the top-level
        /// children of its target part; the list is rebuilt on every call.
        /// </summary>
        private void LoadProperties()
        {
            this.properties = new ObjectList();
            for (int index = 0; index < relationships.Size(); index++)
            {
                PackageRelationship relationship = (PackageRelationship)relationships.Get(index);
                if (this.IsPropertiesRelationship(relationship))
                {
                    this.LoadPropertiesPart(relationship);
                }
            }
        }

        private bool IsPropertiesRelationship(PackageRelationship relationship)
        {
            return relationship.GetType().Equals("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties") || relationship.GetType().Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties") || relationship.GetType().Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties");
        }

        private void LoadPropertiesPart(PackageRelationship relationship)
        {
            ByteStream stream = this.OpenPartStream(relationship.GetTarget());
            if (stream != null)
            {
                try
                {
                    // A separate parser leaves the main xmlParser's document as it was.
                    XmlMarkupParser parser = new XmlMarkupParser(null, new object());
                    parser.SetBuildDom(true);
                    parser.ReadFromStream(stream);
                    for (XmlNode2 node = parser.DocumentRoot.GetFirstChild(); node != null; node = node.GetNextSibling())
                    {
                        PackageProperty property = new PackageProperty(node);
                        this.properties.Add(property);
                    }
                }
                finally
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Every relationship is appended, duplicates included, but a target's own .rels part is
        /// read only the first time that target appears, so cyclic references end. The target
        /// /word/document.xml leads to /word/_rels/document.xml.rels.
        /// </summary>
        private void CollectRelationships(string relsPath, ObjectList result)
        {
            ObjectList found = this.ReadRelationships(relsPath);
            for (int index = 0; index < found.Size(); index++)
            {
                PackageRelationship relationship = (PackageRelationship)found.Get(index);
                bool seen = false;
                for (int prior = 0; prior < result.Size(); prior++)
                {
                    if (relationship.GetTarget().Equals(((PackageRelationship)result.Get(prior)).GetTarget()))
                    {
                        seen = true;
                        break;
                    }
                }
                result.Add(relationship);
                if (seen)
                {
                    continue;
                }
                string directory = this.GetDirectoryName(relationship.GetTarget());
                string fileName = this.GetFileName(relationship.GetTarget());
                CollectRelationships(directory + "/_rels/" + fileName + ".rels", result);
            }
        }

        /// <summary>
        /// A missing .rels part yields an empty list. Targets are resolved against the text before
        /// _rels: /word/_rels/document.xml.rels gives /word/ and /_rels/.rels gives /. Each
        /// relationship is tagged with its content type, so contentTypes must be loaded first.
        /// </summary>
        private ObjectList ReadRelationships(string relsPath)
        {
            ObjectList result = new ObjectList();
            ByteStream stream = this.OpenPartStream(relsPath);
            if (stream == null)
            {
                return result;
            }
            try
            {
                XmlMarkupParser parser = new XmlMarkupParser(null, new object());
                parser.SetBuildDom(true);
                parser.ReadFromStream(stream);
                parser.ValidateXPath("/Relationships");
                int relsIndex = relsPath.IndexOf("_rels");
                string baseDirectory = StringUtil2.Substring(relsPath, 0, relsIndex);
                if (!baseDirectory.StartsWith("/"))
                {
                    baseDirectory = "/" + baseDirectory;
                }
                for (XmlNode2 node = parser.CurrentNode.GetFirstChild(); node != null; node = node.GetNextSibling())
                {
                    PackageRelationship relationship = new PackageRelationship(node, baseDirectory);
                    // External targets are left as written.
                    if (this.IsNormalizeTargets() && !relationship.IsExternal())
                    {
                        relationship.SetTarget(NormalizePath(relationship.GetTarget()));
                    }
                    relationship.SetTag(LookupContentType(relationship.GetTarget()));
                    result.Add(relationship);
                }
                return result;
            }
            finally
            {
                stream.Close();
            }
        }

        private void LoadContentTypes()
        {
            contentTypes = new ObjectList();
            ByteStream stream = this.OpenPartStream("/[Content_Types].xml");
            if (stream != null)
            {
                try
                {
                    XmlMarkupParser parser = new XmlMarkupParser(null, new object());
                    parser.SetBuildDom(true);
                    parser.ReadFromStream(stream);
                    for (XmlNode2 node = parser.DocumentRoot.GetFirstChild(); node != null; node = node.GetNextSibling())
                    {
                        contentTypes.Add(new ContentTypeEntry(node));
                    }
                }
                finally
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The archive delivers entry bytes through OnProgress, so partBuffer is installed for the
        /// extraction and nulled afterwards to send later progress to the listener. base.o is
        /// cleared first; if OnProgress stores a CodedException there, finally throws it in place
        /// of the return value. A missing entry returns null before any extraction.
        /// </summary>
        private byte[] ExtractPart(string partPath)
        {
            base.o = null;
            string entryName = this.FindEntryName(partPath);
            if (entryName == null)
            {
                return null;
            }
            ((AuthenticatorSettings)archive).L("WriteToProgressEvent=true");
            ((IPartWriter)archive).H(false);
            partBuffer = new MemoryOutputStream();
            try
            {
                ((IPartLoader)archive).L(entryName);
                return partBuffer.ToArray();
            }
            finally
            {
                try
                {
                    partBuffer.Close();
                }
                catch (System.IO.IOException)
                {
                }
                partBuffer = null;
                if (base.o != null)
                {
                    throw base.o;
                }
            }
        }

        private ByteStream OpenPartStream(string partPath)
        {
            byte[] data = this.ExtractPart(partPath);
            if (data != null)
            {
                return new MemoryByteInputStream(data);
            }
            return null;
        }

        private string FindEntryName(string partPath)
        {
            string entryName = this.ToEntryName(partPath);
            if (this.HasEntry(entryName))
            {
                return entryName;
            }
            return null;
        }

        private string ToEntryName(string partPath)
        {
            string entryName = partPath;
            if (entryName.StartsWith("/"))
            {
                entryName = StringUtil2.Substring(entryName, 1);
            }
            return entryName;
        }

        /// <summary>
        /// A linear, exact, case-sensitive comparison against each entry's i() value.
        /// </summary>
        private IEntryMetadata FindEntry(string entryName)
        {
            ObjectList entries = archive.GetEntries();
            for (int index = 0; index < entries.Size(); index++)
            {
                IEntryMetadata entry = (IEntryMetadata)entries.Get(index);
                if (entryName.Equals(entry.i()))
                {
                    return entry;
                }
            }
            return null;
        }

        private bool HasEntry(string entryName)
        {
            return this.FindEntry(entryName) != null;
        }

        /// <summary>
        /// A slash at index 0 counts as no directory: /a.xml gives an empty string, and word/a.xml
        /// gives word.
        /// </summary>
        private string GetDirectoryName(string path)
        {
            int slash = path.LastIndexOf('/');
            if (slash > 0)
            {
                return StringUtil2.Substring(path, 0, slash);
            }
            return "";
        }

        /// <summary>
        /// Returns the text after the last slash, or the whole path when there is none.
        /// </summary>
        private string GetFileName(string path)
        {
            int slash = path.LastIndexOf('/');
            if (slash >= 0)
            {
                return StringUtil2.Substring(path, slash + 1, path.Length);
            }
            return path;
        }

        public void NotifyFileListStart(int count, string[] names)
        {
        }

        /// <summary>
        /// Forwards only when the constructor received a listener; otherwise the status is dropped
        /// and cancel is left as passed in.
        /// </summary>
        public void OnStatus(int status, bool[] cancel)
        {
            if (listener != null)
            {
                listener.h(status, cancel);
            }
        }

        public void OnSkip(int code)
        {
            if (listener != null)
            {
                listener.i(code);
            }
        }

        /// <summary>
        /// The file name is appended to the message, and the index and cancel arguments are not
        /// passed on.
        /// </summary>
        public void OnItemDone(string message, int code, int index, string fileName, bool[] cancel)
        {
            if (listener != null)
            {
                listener.e(code, message + " File: " + fileName);
            }
        }

        public void OnNames(string[] names, bool[] cancel)
        {
            if (listener != null)
            {
                listener.w(names, cancel);
            }
        }

        /// <summary>
        /// During ExtractPart the bytes are buffered, and an IO failure is stored in base.o for
        /// ExtractPart to rethrow; otherwise the data goes to the listener, if one exists.
        /// </summary>
        public void OnProgress(byte[] data, string fileName, long position, int length)
        {
            if (partBuffer != null)
            {
                try
                {
                    partBuffer.WriteBytes(data);
                }
                catch (System.IO.IOException ex)
                {
                    base.o = new CodedException((System.Exception)ex);
                }
            }
            else if (listener != null)
            {
                listener.w(data, fileName, position, length);
            }
        }

        public override void NotifyMessage(int code, string message)
        {
            if (listener != null)
            {
                listener.e(code, message);
            }
        }

        public void NotifyFileBegin(string fileName)
        {
            if (listener != null)
            {
                listener.T(fileName);
            }
        }

        public void NotifyFileEnd(string fileName)
        {
            if (listener != null)
            {
                listener.d(fileName);
            }
        }

        public void NotifyItemFound(string name, string path, string info, bool flag)
        {
            if (listener != null)
            {
                listener.G(name, path, info, flag);
            }
        }

        public void NotifyItemDone(string fileName)
        {
            if (listener != null)
            {
                listener.f(fileName);
            }
        }

        public void NotifyListing(string path, string[] names)
        {
            if (listener != null)
            {
                listener.t(path, names);
            }
        }

        public void NotifyFileError(string fileName)
        {
            if (listener != null)
            {
                listener.R(fileName);
            }
        }

        public void NotifyPathChanged(string path)
        {
            if (listener != null)
            {
                listener.h(path);
            }
        }

        public void NotifyNameChange(string name)
        {
            if (listener != null)
            {
                listener.a(name);
            }
        }

        public void NotifyFileMoved(string source, string destination)
        {
            if (listener != null)
            {
                this.NotifyFileMoved(source, destination);
            }
        }

        public void NotifyFileAdded(string name, string path, string info, bool flag)
        {
            if (listener != null)
            {
                listener.j(name, path, info, flag);
            }
        }

        public void NotifyStatus(string name, string status)
        {
            if (listener != null)
            {
                listener.g(name, status);
            }
        }
    }
}
