/*
 * Compresses one file or stream into gzip output or the LZW .Z format, and extracts such archives
 * back to files, with mode choosing between the GzipWriter/GzipReader path and the static
 * UnixCompressor routines. Compression reads sourceStream when one is set, else the file named by
 * fileName. Extraction reads the archive from fkv, else the file path fle, else the in-memory
 * archiveData, in that order of preference. Extract loops TryNextSegment, PrepareOutput and
 * ExtractSegment once per gzip member. headerRead marks that the current member's header is parsed
 * and entryIndex counts finished members; these and the shared entry reader are dropped by
 * ResetStreams and CloseDecoder.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Used for compressing / decompressing .Z archives.
    /// </summary>
    sealed class Compressor : IPartWriter, IArchiveSink
    {
        /// <summary>
        /// Tells the component to use the gzip format when reading or writing an archive.
        /// </summary>
        internal const int ModeDefault = 0;

        /// <summary>
        /// Tells the component to use the LZW algorithm when reading or writing a UnixCompress archive.
        /// </summary>
        internal const int ModeUnixCompress = 1;

        /// <summary>
        /// Current index in file.
        /// </summary>
        private int entryIndex = 0;

        /// <summary>
        /// True if the filename is already read in.
        /// </summary>
        private bool headerRead = false;

        /// <summary>
        /// Current entry.
        /// </summary>
        private GzipReader entry = null;

        /// <summary>
        /// Algorithm used to compress file.
        /// </summary>
        private int mode = 0;

        /// <summary>
        /// Source of data under compression.
        /// </summary>
        private ByteStream sourceStream = null;

        /// <summary>
        /// Compressed data from in-memory archive.
        /// </summary>
        private byte[] archiveData = null;

        /// <summary>
        /// Suggested filename from archive.
        /// </summary>
        protected internal string baseDirectory = "";

        /// <summary>
        /// Compression filter.
        /// </summary>
        private bool suggestCompressedName = false;

        /// <summary>
        /// Modification time of the current entry.
        /// </summary>
        private long modifiedTime = 0;

        /// <summary>
        /// Buffer for retrieving selected archive image.
        /// </summary>
        private byte[] archiveImage = AuthenticatorSettings.EmptyBytes;

        /// <summary>
        /// Comment of the current gzip entry.
        /// </summary>
        private string comment = "";

        /// <summary>
        /// Name of the archive.
        /// </summary>
        private string outputFileName = "";

        /// <summary>
        /// Name of the file to be compressed.
        /// </summary>
        private string fileName = "";

        /// <summary>
        /// Construct a new UnixCompress with base and closure parvals. </summary>
        /// <param name="source">
        ///          base </param>
        /// <param name="closure">
        ///          closure </param>
        public Compressor(object source, object closure) : base(closure)
        {
            // Only a WriteEventBase source is kept in U, which the LZW routines later receive as
            // their progress handler; any other source leaves U as the base constructor set it.
            if (source is WriteEventBase)
            {
                U = (WriteEventBase)source;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            // A nonzero offset is copied out so O always sees data starting at index 0; with
            // offset 0 the whole buffer is passed together with count, so the callee must go by
            // count rather than the array length.
            O(offset == 0 ? buffer : StringUtilities.CopyRange(buffer, offset, count), count, fle, base.R);
        }

        /// <summary>
        /// Returns the name of the archive.
        /// </summary>
        /// <returns> the name of the archive. </returns>
        public string GetOutputFileName()
        {
            return outputFileName;
        }

        /// <summary>
        /// Sets the name of the archive.
        /// </summary>
        public void SetOutputFileName(string value)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            // An empty name is meaningful: Compress and Append then fill it from
            // GetDefaultEntryName, and PrepareOutput overwrites it with the name stored in the
            // gzip header.
            outputFileName = k(value);
        }

        /// <summary>
        /// Returns the full path of the file to be compressed.
        /// </summary>
        /// <returns> the full path of the file to be compressed. </returns>
        public string GetFileName()
        {
            return fileName;
        }

        /// <summary>
        /// Sets the value of the file to be compressed.
        /// </summary>
        public void SetFileName(string value)
        {
            // Unlike the other setters this guard looks only at fkq == 2, which Compress and
            // Append hold from just before opening output until their finally block.
            if (fkq == 2)
            {
                w(125, "Component is busy.");
            }
            // fileName is the compression source path, and after PrepareOutput it is also the name
            // the extracted data is written under.
            fileName = i(value);
        }

        /// <summary>
        /// Returns the size of the file in bytes.
        /// </summary>
        /// <returns> the size of the file in bytes. </returns>
        public long GetUncompressedSize()
        {
            // Once PrepareOutput has parsed a header the value comes from the entry reader; before
            // that it is the on-disk length of the file named by fileName.
            if (headerRead)
            {
                return entry.GetExpectedCrc();
            }

            // else
            FileHandle file = new FileHandle(GetFileName());

            if (file.Exists())
            {
                // A missing file yields -1, which stays distinct from 0 for an existing empty
                // file.
                return file.Length;
            }

            // else -- if not existing/accessible, return an indicator
            return -1;
        }

        /// <summary>
        /// Returns the Algorithm used to compress the file.
        /// </summary>
        /// <returns> the Algorithm used to compress the file. </returns>
        public int GetMode()
        {
            return mode;
        }

        /// <summary>
        /// Sets the Algorithm used to compress the file.
        /// </summary>
        public void SetMode(int value)
        {
            // Any other value is ignored and the previous mode kept, so SetMode(2) leaves a gzip
            // component in gzip mode.
            if (value == ModeDefault || value == ModeUnixCompress)
            {
                mode = value;
            }
        }

        public void SetData(byte[] data)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            M();
            // The bytes become sourceStream, the input that Compress and Append read instead of
            // fileName, and are also kept in archiveImage so GetData hands back the same array.
            ByteStream stream = new MemoryByteInputStream(data);
            archiveImage = data;
            SetInputStream(stream);
        }

        /// <summary>
        /// Returns the value of the ArchiveImage property.
        /// </summary>
        public byte[] GetData()
        {
            // Null is turned into the shared empty array, so callers get an array back even after
            // archiveImage was nulled.
            if (archiveImage == null)
            {
                return AuthenticatorSettings.EmptyBytes;
            }
            return archiveImage;
        }

        /// <summary>
        /// Sets up the ZipEntry.
        /// </summary>
        private void OpenEntry()
        {
            // A reader is only built when none is open, so the repeated calls from Extract,
            // TryNextSegment, ExtractSegment and PrepareOutput reuse one reader and keep its
            // position in the archive.
            if (entry == null)
            {
                try
                {
                    // Source preference is fkv, then the file fle, then non-empty archiveData;
                    // when none applies entry stays null and TryNextSegment reports no data.
                    if (fkv != null)
                    {
                        entry = new GzipReader(fkv);
                        // The same base.A flag that ExtractLzw uses to decide whether to close fkv
                        // is handed to the reader built on that stream.
                        entry.w(base.A);
                    }
                    else if (fle.Length > 0)
                    {
                        entry = new GzipReader(new FileInputStream(fle));
                    }
                    else if (archiveData != null && archiveData.Length != 0)
                    {
                        entry = new GzipReader(new MemoryByteInputStream(archiveData));
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // A half-built reader is disposed with its own failure suppressed, so the
                    // IOException wrapped in the CodedException is the one from opening.
                    try
                    {
                        if (entry != null)
                        {
                            entry.Dispose();
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        // Ignore
                    }
                    throw new CodedException(ex);
                }

                // Counters reset only when a new reader was just created, so an already-open
                // reader keeps its member count and parsed-header state.
                entryIndex = 0;
                headerRead = false;
            }
        }

        /// <summary>
        /// Advances the next entry in the Zip input stream to the next entry.
        /// </summary>
        /// <returns> true if there is another entry in the Zip file, false otherwise </returns>
        public bool TryNextSegment()
        {
            // Open failures are swallowed here, so a missing or unreadable archive shows up as
            // false rather than an exception; the loop in Extract then simply ends.
            try
            {
                OpenEntry();
            }
            catch (CodedException)
            {
            }

            if (entry == null || entry.b)
            {
                return false;
            }
            return entry.HasMoreData();
        }

        /// <summary>
        /// Four property names are handled here and any other name goes to the base class; writes
        /// fall through to the shared empty return at the end.
        /// </summary>
        protected internal override string GetStringProperty(ConfigRequest request)
        {
            if (request.IsNamed("writetoprogressevent"))
            {
                if (request.IsRead())
                {
                    return base.v().ToString() ?? "";
                }
                else
                {
                    Q(request.GetBool());
                }
            }
            else if (request.IsNamed("FileComment"))
            {
                if (request.IsRead())
                {
                    return comment;
                }
                else
                {
                    comment = request.GetValue();
                }
            }
            else if (request.IsNamed("FileDecompressedSize") && request.IsRead())
            {
                return "" + GetUncompressedSize();
            }
            else if (request.IsNamed("SuggestCompressedName"))
            {
                if (request.IsRead())
                {
                    // bool.ToString yields "True" or "False".
                    return suggestCompressedName.ToString() ?? "";
                }
                else
                {
                    suggestCompressedName = request.GetBool();
                }
            }
            else
            {
                return base.GetStringProperty(request);
            }

            return "";
        }

        public override void ResetStreams(string value)
        {
            // The base reset runs first, then the in-memory archive and the reader are dropped;
            // archiveImage is kept and only ClearState empties it.
            base.ResetStreams(value);
            archiveData = null;

            if (entry != null)
            {
                try
                {
                    entry.Dispose();
                }
                catch (System.IO.IOException ex)
                {
                    throw new CodedException(ex);
                }
                finally
                {
                    // entry is nulled even when Dispose throws, so the next OpenEntry builds a
                    // fresh reader.
                    entry = null;
                }
            }
        }

        public void SetInMemoryData(byte[] data)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            M();
            archiveData = data;
            // fle is cleared because OpenEntry and ExtractLzw would prefer a non-empty fle over
            // archiveData; an fkv stream still takes precedence in OpenEntry.
            fle = "";
        }

        /// <summary>
        /// A separator is appended when missing because ExtractSegment and ExtractLzw join
        /// baseDirectory and fileName with plain concatenation: "out" gains fkz, "out/" stays as is
        /// and "" stays empty.
        /// </summary>
        public void SetBaseDirectory(string value)
        {
            baseDirectory = i(value);
            if (!value.Equals(""))
            {
                // The separator test looks at the raw value, not at the result of i(value).
                if (!this.EndsWithSeparator(value))
                {
                    baseDirectory += Convert.ToString(IPartWriter.fkz);
                }
            }
        }

        /// <summary>
        /// Returns the SuggestedName of the file.
        /// </summary>
        public string GetBaseDirectory()
        {
            return baseDirectory;
        }

        protected internal bool EndsWithSeparator(string value)
        {
            // An empty string has no last character, so it counts as not ending in a separator.
            if (value.Length == 0)
            {
                return false;
            }
            char last = value[value.Length - 1];
            return last == '/' || last == '\\';
        }

        public long GetModifiedTime()
        {
            // PrepareOutput stores the header time raw; it is converted only when read here.
            return FlagConverter.y(modifiedTime);
        }

        /// <summary>
        /// Sets the InStream.
        /// </summary>
        /// <param name="stream"> </param>
        public void SetInputStream(ByteStream stream)
        {
            // A non-null stream replaces fileName as the compression source, and the entry's
            // modification time is then not taken from any file.
            sourceStream = stream;
        }

        public void SetArchiveStream(ByteStream stream)
        {
            // fkv is the first archive source OpenEntry and ExtractLzw look at.
            fkv = stream;
        }

        public void SetOutputStream(ByteStream stream)
        {
            // Compress writes to fku instead of opening fle and closes it afterwards only when fkt
            // is set; Append ignores fku.
            fku = stream;
        }

        /// <summary>
        /// Compresses the FileName into a UnixCompress format.
        /// </summary>
        public void Compress()
        {
            // LZW mode leaves before the x() check, the self-compression test and the cancel
            // callback, which only the gzip path runs.
            if (mode == 1)
            {
                CompressLzw();
                return;
            }

            if (x())
            {
                w(125, "Component is busy.");
            }

            // Locals hold the streams so that files opened below replace the locals, not the fku
            // and sourceStream fields.
            ByteStream output = fku;
            GzipWriter writer = null;
            ByteStream source = sourceStream;

            try
            {
                if (!le())
                {
                    return;
                }

                // The self-compression test only applies when reading from fileName; with a
                // sourceStream, sourcePath is "" and never equals the absolute archive path.
                if (!fle.Equals(""))
                {
                    string archivePath = (new FileHandle(fle)).GetAbsolutePath();
                    string sourcePath = source == null ? (new FileHandle(fileName)).GetAbsolutePath() : "";
                    if (archivePath.Equals(sourcePath))
                    {
                        w(112, "File cannot be compressed to itself.");
                    }
                }

                // E reports cancellation through element 0 of this array; a true value returns
                // before any file is opened or fkq changes.
                bool[] cancel = new bool[1];
                E(0, cancel);
                if (cancel[0])
                {
                    return;
                }

                // fld is the expected total for progress: the file length, or Available() for a
                // stream, falling back to 0 when Available throws.
                if (source == null)
                {
                    fld = (new FileHandle(fileName)).Length;
                }
                else
                {
                    try
                    {
                        fld = source.Available();
                    }
                    catch (Exception)
                    {
                        fld = 0;
                    }
                }

                fkq = 2; // State == COMPRESSING;

                if (output == null)
                {
                    output = fle.Equals("") ? null : new FileOutputStream(fle);
                }

                // Exactly one progress path is active: the writer gets this component only when
                // flc is set, and the loop calls O itself only when flc is clear.
                writer = new GzipWriter(output, fkr, flc ? this : null);

                if (source == null)
                {
                    source = new FileInputStream(fileName);
                }

                // A derived name is stored in the field, so it stays in use for later Compress and
                // Append calls until it is changed.
                if (outputFileName.Equals(""))
                {
                    outputFileName = GetDefaultEntryName();
                }

                writer.SetComment(comment);
                writer.SetFileName(outputFileName);

                // The field, not the local, is tested, since the local was replaced by a
                // FileInputStream when no stream was given.
                if (sourceStream == null)
                {
                    writer.SetModifiedTime((new FileHandle(fileName)).LastModified());
                }

                writer.SetLevel(D);

                byte[] buffer = new byte[IPartWriter.q];
                int read = 0;
                // Copying stops at end of input or once J is set between chunks; base.R
                // accumulates raw bytes read and is not reset by Compress.
                while ((read = source.ReadOrMinusOne(buffer, 0, IPartWriter.q)) > 0 && !J)
                {
                    base.R = base.R + read;
                    if (!flc)
                    {
                        O(null, 0, fle, base.R);
                    }
                    writer.Write2(buffer, 0, read);

                    lo(0);
                }
                source.Close();
                writer.Close();

                // The output is closed when this method opened it or when fkt is set; otherwise a
                // caller-supplied fku stays open.
                if (fku == null || fkt)
                {
                    output.Close();
                }

                // When J is set and fks allows it, the partly written archive at fle is deleted
                // and J cleared for the next operation.
                if (J && fks)
                {
                    (new FileHandle(fle)).Delete();
                    J = false;
                }

                fkq = 1; // State == IDLE;
                base.O(0);
                lo(0);
                return;
            }
            catch (Exception ex)
            {
                // On failure all streams are closed with close errors swallowed, so r gets the
                // original exception; unlike the success path this also closes a caller-supplied
                // fku.
                try
                {
                    if (source != null)
                    {
                        source.Close();
                    }

                    if (writer != null)
                    {
                        writer.Close();
                    }

                    if (output != null)
                    {
                        output.Close();
                    }

                    if (entry != null)
                    {
                        entry.Dispose();
                    }
                }
                catch (Exception)
                {
                }

                r(ex);
                return;
            }
            finally
            {
                // This also restores fkq after the early returns for le() or cancellation.
                fkq = 1; // State == IDLE;
            }
        }

        /// <summary>
        /// Compress the file using the standard LZW algorithm.
        /// </summary>
        private void CompressLzw()
        {
            // The LZW path opens fle when no fku is set and maps open failures to code 112 for the
            // archive and 111 for the source.
            ByteStream output = fku;

            if (output == null)
            {
                try
                {
                    output = new FileOutputStream(fle);
                }
                catch (System.IO.IOException)
                {
                    throw new CodedException(112, "Unable to write to specified archive file.");
                }
            }

            ByteStream source = sourceStream;
            if (source == null)
            {
                try
                {
                    source = new FileInputStream(fileName);
                }
                catch (System.IO.IOException)
                {
                    throw new CodedException(111, "File " + fileName + " not found.");
                }
            }
            try
            {
                try
                {
                    fld = source.Available();
                }
                catch (Exception)
                {
                    fld = 0;
                }

                // The whole input is encoded in one call, with U receiving progress and fld used
                // for the percentage; IO errors become code 150.
                UnixCompressor.CompressStream(source, output, U, fld);
                return;
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException(150, ex.Message);
            }
            finally
            {
                // Both streams are always closed here, including a caller-supplied fku or
                // sourceStream.
                try
                {
                    if (output != null)
                    {
                        output.Close();
                    }

                    if (source != null)
                    {
                        source.Close();
                    }
                }
                catch (System.IO.IOException)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Extracts all the files from a UnixCompress archive.
        /// </summary>
        public void Extract()
        {
            y();

            // LZW archives hold a single stream, so the whole archive is decoded once into one
            // file instead of looping over members.
            if (mode == 1)
            {
                ExtractLzw();
                return;
            }

            OpenEntry();
            y();
            try
            {
                // Each pass parses one gzip member's header and writes that member out, so a file
                // of concatenated members yields one output per member.
                while (TryNextSegment())
                {
                    PrepareOutput();
                    ExtractSegment();
                }
            }
            catch (CodedException ex)
            {
                // Code 102 after at least one finished member is reported through B as code 154
                // with the member count instead of failing; the same error on the first member is
                // rethrown.
                if (entryIndex > 0 && ex.GetCode() == 102)
                {
                    B("Trailing garbage data detected.", 154, entryIndex, "");
                }
                else
                {
                    throw ex;
                }
            }

            // The reader is disposed at the end, with dispose errors ignored.
            try
            {
                if (entry != null)
                {
                    entry.Dispose();
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Extracts the current file from a UnixCompress archive.
        /// </summary>
        public void ExtractSegment()
        {
            // J is cleared first so a cancellation left from an earlier operation does not stop
            // this one.
            J = false;

            if (x())
            {
                w(125, "Component is busy.");
            }

            // Extraction needs fkv, a non-empty fle or non-empty archiveData; otherwise w is
            // called with code 119.
            if (fkv == null && fle.Equals(""))
            {
                if (archiveData == null || archiveData.Length == 0)
                {
                    w(119, "A valid archive stream or filename must be specified.");
                }
            }

            if (mode == 1)
            {
                ExtractLzw();
                return;
            }

            try
            {
                // Progress restarts at 0 and the total is taken from the length of the file fle.
                base.R = 0;
                fld = (new FileHandle(fle)).Length;

                // Both calls do nothing when already done (reader open, headerRead true), so
                // running after Extract's own PrepareOutput does not parse the header again.
                OpenEntry();
                PrepareOutput();

                fkq = 3; // state = EXTRACTING;
                bool[] cancel = new bool[1];
                // A cancelled entry still has its data read through, which leaves the reader at
                // the start of the next member.
                E(entryIndex, cancel);
                if (cancel[0])
                {
                    SkipEntryData(entry, 0);
                }
                else
                {
                    if (!baseDirectory.Equals(""))
                    {
                        (new FileHandle(baseDirectory)).MakeDirectories();
                    }

                    // For example baseDirectory "out/" and fileName "log.txt" give "out/log.txt".
                    string path = baseDirectory.Length > 0 ? baseDirectory + fileName : fileName;
                    // When N returns false the member is not written, but its data is still
                    // consumed to keep the reader aligned.
                    if (!N(path, outputFileName, entry, entry.GetModifiedTime(), 0, false))
                    {
                        SkipEntryData(entry, 0);
                    }
                }

                if (!J)
                {
                    entry.OnDispose();
                    entry.ResetDecoder();
                    // O receives the index of the member just finished before entryIndex moves on,
                    // so the first member reports 0 and the next 1.
                    base.O(entryIndex++);
                    lo(0);
                }
                fkq = 1; // state = IDLE;
                // Clearing headerRead makes the next PrepareOutput parse the following member's
                // header.
                headerRead = false;
                return;
            }
            catch (Exception ex)
            {
                // On failure the reader is disposed with errors ignored, and the exception goes to
                // r.
                try
                {
                    if (entry != null)
                    {
                        entry.Dispose();
                    }
                }
                catch (Exception)
                {
                }

                r(ex);
                return;
            }
            finally
            {
                // The finally block leaves fkq at 0 on every exit, overriding the 1 set above;
                // ExtractLzw calls PrepareOutput whenever fkq is not 1.
                fkq = 0; // state = NONE;
            }
        }

        /// <summary>
        /// Drains the current member chunk by chunk until end or J, updating base.R from the reader
        /// each time; the stream must be a GzipReader because of the cast.
        /// </summary>
        private void SkipEntryData(ByteStream stream, int index)
        {
            byte[] buffer = new byte[IPartWriter.q];
            while (stream.ReadOrMinusOne(buffer, 0, buffer.Length) > 0 && !J)
            {
                base.R = ((GzipReader)stream).lG();
                lo(0);
            }
        }

        /// <summary>
        /// Retrieves the header (metadata) for the current entry.
        /// </summary>
        public void PrepareOutput()
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            if (fkv == null && fle.Equals(""))
            {
                if (archiveData == null || archiveData.Length == 0)
                {
                    w(119, "A valid archive filename must be specified.");
                }
            }

            try
            {
                // headerRead makes this run once per member; callers clear it to move on.
                if (!headerRead)
                {
                    // .Z data has no stored name, so names come from the archive path:
                    // "data.txt.Z" becomes "data.txt", "data.bin" becomes "data.bin.uncompressed",
                    // and in-memory data gives "temp.uncompressed".
                    if (mode == 1)
                    {
                        string name = "";
                        if (fle.Equals(""))
                        {
                            if (archiveData == null || archiveData.Length == 0)
                            {
                                // With no archive at all this returns without setting headerRead,
                                // so a later call tries again.
                                return;
                            }

                            name = "temp.uncompressed";
                        }
                        else
                        {
                            name = L(fle);
                            if (name.EndsWith(".Z"))
                            {
                                name = StringUtil2.Substring(name, 0, name.LastIndexOf(".Z"));
                            }
                            else
                            {
                                name += ".uncompressed";
                            }
                        }
                        outputFileName = name;
                        fileName = name;
                        headerRead = true;
                        return;
                    }
                    OpenEntry();

                    if (TryNextSegment())
                    {
                        // Header, trailer, comment and stored name are all read here, before any
                        // data is extracted.
                        entry.ReadHeader(fkr);
                        entry.ReadTrailer();
                        comment = entry.GetComment();
                        outputFileName = entry.FillBuffer();

                        // An empty stored name is replaced by the default entry name only when
                        // suggestCompressedName is set.
                        if (StringUtil2.IsNullOrEmpty(outputFileName))
                        {
                            if (suggestCompressedName)
                            {
                                outputFileName = GetDefaultEntryName();
                            }
                        }

                        // The output name prefers outputFileName, so a stored or suggested name
                        // becomes the file written.
                        fileName = GetDefaultOutputName();
                        modifiedTime = entry.GetModifiedTime();
                    }
                    // headerRead is set even when no member was found, so later calls do not retry
                    // on an exhausted reader.
                    headerRead = true;
                }
            }
            catch (System.IO.IOException ex)
            {
                try
                {
                    if (entry != null)
                    {
                        entry.Dispose();
                    }
                }
                catch (System.IO.IOException)
                {
                    // Ignore
                }

                // The reader is nulled after a header failure so the next OpenEntry opens the
                // archive afresh.
                entry = null;

                throw new CodedException(ex);
            }
        }

        /// <summary>
        /// Resets the component to a clean state.
        /// </summary>
        public void ClearState()
        {
            // Returns every setting to its initial value, including gzip mode and an empty,
            // non-null archiveImage.
            ResetStreams("");
            N(false);
            Q(false);
            SetBaseDirectory("");
            j("");
            J = false;
            mode = ModeDefault;
            SetInputStream(null);
            archiveData = null;
            archiveImage = AuthenticatorSettings.EmptyBytes;
            comment = "";
            fileName = "";
            outputFileName = "";
            modifiedTime = 0;
            headerRead = false;
        }

        /// <summary>
        /// Name for a new gzip entry: fileName when set; else fle "logs.gz" (length 7) gives "logs"
        /// in any letter case; fle "a.gz" (length 4, not over 4) and "x.tar" keep "a.gz.zipped" and
        /// "x.tar.zipped"; the result then goes through L.
        /// </summary>
        private string GetDefaultEntryName()
        {
            string name = fle + ".zipped";
            if (!fileName.Equals(""))
            {
                name = fileName;
            }
            else if (fle.Length > 4)
            {
                if (fle.ToLower().EndsWith(".gz"))
                {
                    name = StringUtil2.Substring(fle, 0, fle.Length - 3);
                }
            }
            return L(name);
        }

        /// <summary>
        /// Name for an extracted member: outputFileName when set; else fle "logs.gz" gives "logs"
        /// for entryIndex 0 and "logs.2" for entryIndex 2; other archive names such as "data.bin"
        /// at index 0 give "data.bin.0.unzipped".
        /// </summary>
        private string GetDefaultOutputName()
        {
            string name = fle + "." + entryIndex + ".unzipped";
            if (!outputFileName.Equals(""))
            {
                name = outputFileName;
            }
            else if (fle.Length > 4)
            {
                if (fle.ToLower().EndsWith(".gz"))
                {
                    name = StringUtil2.Substring(fle, 0, fle.Length - 3) + (entryIndex > 0 ? "." + entryIndex : "");
                }
            }
            name = L(name);
            return name;
        }

        private void ExtractLzw()
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            if (fle.Equals(""))
            {
                if (archiveData == null || archiveData.Length == 0)
                {
                    w(119, "A valid archive filename must be specified.");
                }
            }

            // When fkq is not 1, PrepareOutput runs to derive fileName and outputFileName from the
            // archive path.
            if (fkq != 1)
            {
                PrepareOutput();
            }

            ByteStream input = null;
            ByteStream output = null;
            bool closeInput = true;
            try
            {
                // fkv is closed afterwards only when base.A is set; a file or memory input opened
                // here is always closed.
                if (fkv != null)
                {
                    input = fkv;
                    closeInput = base.A;
                }
                else if (!fle.Equals(""))
                {
                    input = new FileInputStream(fle);
                }
                else
                {
                    input = new MemoryByteInputStream(archiveData);
                }
                // The output path is baseDirectory joined to fileName, relying on
                // SetBaseDirectory's trailing separator.
                output = new FileOutputStream(baseDirectory + fileName);
            }
            catch (System.IO.IOException)
            {
                throw new CodedException(119, "Archive file " + fle + " was not found.");
            }
            try
            {
                try
                {
                    fld = input.Available();
                }
                catch (Exception)
                {
                    fld = 0;
                }

                // The whole archive is decoded in one call, with U receiving progress and fld used
                // for the percentage.
                UnixCompressor.DecompressStream(input, output, U, fld);
                return;
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException(ex);
            }
            finally
            {
                try
                {
                    if (closeInput && input != null)
                    {
                        input.Close();
                    }

                    if (output != null)
                    {
                        output.Close();
                    }
                }
                catch (System.IO.IOException)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Appends a compressed file to the end of an archive. The archive remains open.
        /// </summary>
        public void Append()
        {
            // Append rejects LZW mode (702) and in-memory archives (121) and needs a non-empty fle
            // (119), all before the cancel callback.
            if (mode == 1)
            {
                throw new CodedException(702, "Append is not supported by the UnixCompress compression method.");
            }

            if (archiveData != null && archiveData.Length != 0)
            {
                w(121, "Append not supported for in-memory archives.");
            }

            if (fle.Length == 0)
            {
                w(119, "A valid archive filename must be specified.");
            }

            if (x())
            {
                w(125, "Component is busy.");
            }

            bool[] cancel = new bool[1];
            E(0, cancel);
            if (cancel[0])
            {
                return;
            }

            ByteStream output = null;
            GzipWriter writer = null;
            ByteStream source = sourceStream;
            try
            {
                // Unlike Compress, Append starts the byte count at 0 for each call.
                base.R = 0; // uncompressed size in bytes

                if (!fle.Equals(""))
                {
                    string archivePath = (new FileHandle(fle)).GetAbsolutePath();
                    string sourcePath = source == null ? (new FileHandle(fileName)).GetAbsolutePath() : "";
                    if (archivePath.Equals(sourcePath))
                    {
                        w(112, "File cannot be compressed to itself.");
                    }
                }

                if (source == null)
                {
                    fld = (new FileHandle(fileName)).Length;
                }
                else
                {
                    try
                    {
                        fld = source.Available();
                    }
                    catch (Exception)
                    {
                        fld = 0;
                    }
                }

                fkq = 2; // State == COMPRESSING;

                // The archive file is opened for appending, so a new gzip member follows the
                // existing bytes, and Extract later reads it back as a further member.
                output = fle.Equals("") ? null : new FileOutputStream(fle, true);

                writer = new GzipWriter(output, fkr, flc ? this : null);

                if (source == null)
                {
                    source = new FileInputStream(fileName);
                }

                if (outputFileName.Equals(""))
                {
                    outputFileName = GetDefaultEntryName();
                }

                writer.SetComment(comment);
                writer.SetFileName(outputFileName);

                if (sourceStream == null)
                {
                    writer.SetModifiedTime((new FileHandle(fileName)).LastModified());
                }

                writer.SetLevel(D);

                byte[] buffer = new byte[IPartWriter.q];
                int read = 0;
                while ((read = source.ReadOrMinusOne(buffer, 0, IPartWriter.q)) > 0 && !J)
                {
                    base.R = base.R + read;
                    if (!flc)
                    {
                        O(null, 0, fle, base.R);
                    }

                    writer.Write2(buffer, 0, read);

                    lo(0);
                }
                source.Close();
                writer.Close();
                // The output is always closed because Append opened it itself.
                output.Close();

                if (J && fks)
                {
                    (new FileHandle(fle)).Delete();
                    J = false;
                }

                fkq = 1; // State == IDLE;
                base.O(0);
                return;
            }
            catch (Exception ex)
            {
                try
                {
                    if (source != null)
                    {
                        source.Close();
                    }

                    if (writer != null)
                    {
                        writer.Close();
                    }

                    if (output != null)
                    {
                        output.Close();
                    }

                    if (entry != null)
                    {
                        entry.Dispose();
                    }
                }
                catch (Exception)
                {
                }

                r(ex);
                return;
            }
            finally
            {
                fkq = 1; // State == IDLE;
            }
        }

        /// <summary>
        /// The reader is nulled by the finally block even when Dispose fails, and the failure is
        /// rethrown as a CodedException.
        /// </summary>
        protected internal override void CloseDecoder()
        {
            if (entry != null)
            {
                try
                {
                    entry.Dispose();
                }
                catch (Exception ex)
                {
                    throw new CodedException(ex);
                }
                finally
                {
                    entry = null;
                }
            }
        }
    }
}
