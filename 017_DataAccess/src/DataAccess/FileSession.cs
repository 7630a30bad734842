using System;
using System.IO;

namespace DataAccess
{
    /// <summary>
    /// The streaming side of the XML security components (015's XmlStreamWriter under 017's
    /// names): it feeds the XML parser from a stream, a file or a text, raises each parser event
    /// with its raw markup (DispatchEvent, RaiseEvent) and writes that markup on to an output
    /// stream or a file, telling a RequestState of each piece.
    /// </summary>
    internal class FileSession : OptionParser
    {
        private ByteBuffer6 inputPath;
        private ByteBuffer6 outputPath;
        private ByteBuffer6 pendingText;
        protected internal ByteStream Source;
        protected internal ByteStream Target;
        private int level;
        private bool enabled;
        private bool copyInput;
        private long charsWritten;
        private RequestState handle;
        private ByteStream outputFile;
        private ByteStream inputCopy;

        public FileSession(object a, object b)
            : base(a, b)
        {
            inputPath = new ByteBuffer6();
            outputPath = new ByteBuffer6();
            pendingText = new ByteBuffer6();
            try
            {
                ResetState();
            }
            catch (AppException)
            {
            }
        }

        public string GetNameText()
        {
            return inputPath.GetText();
        }

        public void ParseIsolationLevel(string path)
        {
            inputPath.SetText(path);
        }

        public string GetPathText()
        {
            return outputPath.GetText();
        }

        public string GetRecordText()
        {
            return pendingText.GetText();
        }

        /// <summary>
        /// The text parsed when no stream, tracer input or file is given.
        /// </summary>
        public void ParseEntries(string text)
        {
            pendingText.SetText(text);
        }

        public void SetPageIndex(int value)
        {
            level = value;
        }

        /// <summary>
        /// With false, the markup goes to the RequestState only.
        /// </summary>
        public void SetHeaderVisible(bool value)
        {
            enabled = value;
        }

        /// <summary>
        /// With true, the parsed input is kept as well: in the input file or, without one, in
        /// the text GetRecordText returns.
        /// </summary>
        public void SetBaseFlag(bool value)
        {
            copyInput = value;
        }

        public void SetResultHandle(RequestState value)
        {
            handle = value;
        }

        /// <summary>
        /// Parses text; isLast ends the document.
        /// </summary>
        public void WriteText(string text, bool isLast)
        {
            CopyInput(text, isLast);
            WriteBuffer(text.ToCharArray(), text.Length, isLast);
        }

        /// <summary>
        /// Parses the input: the source stream, else the input file, else the pending text.
        /// </summary>
        public void ConnectSource()
        {
            if (Source != null)
            {
                int available = -1;
                try
                {
                    available = Source.Available();
                }
                catch (IOException)
                {
                }
                if (available > 0)
                {
                    ProcessStream(Source);
                    return;
                }
            }
            if (inputPath.GetLength() > 0)
            {
                ProcessFile(inputPath.GetText());
                return;
            }
            if (pendingText.GetLength() > 0)
            {
                WriteBuffer(pendingText.GetText().ToCharArray(), pendingText.GetText().Length, true);
            }
        }

        public override void ResetState()
        {
            base.ResetState();
            level = -1;
            enabled = true;
            charsWritten = 0L;
            handle = null;
            SetTarget(null);
        }

        private void ProcessStream(ByteStream stream)
        {
            try
            {
                TextReader reader = NetworkUtilities.OpenTextReader(stream, GetServerName());
                char[] chars = new char[4096];
                int count;
                while ((count = reader.Read(chars, 0, chars.Length)) > 0)
                {
                    CopyInput(new string(chars, 0, count), false);
                    WriteBuffer(chars, count, false);
                }
                CopyInput("", true);
                WriteBuffer(chars, 0, true);
            }
            catch (IOException ex)
            {
                throw new AppException(ex, 305, AppException.GetMessage(ex));
            }
        }

        private void ProcessFile(string path)
        {
            TextReader reader = null;
            try
            {
                reader = NetworkUtilities.OpenTextReader(new FileBuffer(path), GetServerName());
                char[] chars = new char[10000];
                int count;
                while ((count = reader.Read(chars, 0, chars.Length)) > 0)
                {
                    WriteBuffer(chars, count, false);
                }
                WriteBuffer(chars, 0, true);
            }
            catch (IOException ex)
            {
                throw new AppException(ex, 303, "Could not parse XML file: " + AppException.GetMessage(ex));
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        private void CopyInput(string text, bool isLast)
        {
            if (!copyInput && inputPath.GetLength() == 0)
            {
                return;
            }
            string path = inputPath.GetText();
            if (path.Length == 0)
            {
                pendingText.AppendText(text);
                return;
            }
            try
            {
                if (inputCopy == null)
                {
                    inputCopy = new ByteStream(new FileStream(path, FileMode.Create));
                }
                inputCopy.Write(StringDecoder.EncodeToBytesRaw(text));
                inputCopy.Flush();
                if (isLast)
                {
                    CloseStream(ref inputCopy);
                }
            }
            catch (Exception ex)
            {
                CloseStream(ref inputCopy);
                throw new AppException(607, ReadTripleOption("Failed to write XML to file \"{0}\": {1}.", path, AppException.GetMessage(ex)));
            }
        }

        private static void CloseStream(ref ByteStream stream)
        {
            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
            stream = null;
        }

        public override void ForwardCharacters(string text)
        {
            DispatchEvent(0, GetTokenText(), text, null, null);
        }

        public override void ForwardStartPrefixMapping(string prefix, string uri)
        {
        }

        public override void ForwardEndPrefixMapping(string prefix)
        {
        }

        public override void ForwardIgnorableWhitespace(string text)
        {
            DispatchEvent(7, GetTokenText(), text, null, null);
        }

        public override void ForwardEvalEntity(string entity, TextBuffer value)
        {
        }

        public override void ForwardStartElement(string namespaceUri, string element, string qualifiedName, bool isEmpty)
        {
            DispatchEvent(1, GetTokenText(), namespaceUri, element, qualifiedName);
        }

        public override void ForwardEndElement(string namespaceUri, string element, string qualifiedName, bool isEmpty)
        {
            DispatchEvent(2, GetTokenText(), namespaceUri, element, qualifiedName);
        }

        public override void ForwardComment(string text)
        {
            DispatchEvent(3, GetTokenText(), text, null, null);
        }

        public override void ForwardProcessingInstruction(string text)
        {
            DispatchEvent(4, GetTokenText(), text, null, null);
        }

        public override void ForwardMeta(string text)
        {
            DispatchEvent(5, GetTokenText(), text, null, null);
        }

        public override void ForwardSpecialSection(string section, string text)
        {
            DispatchEvent(6, GetTokenText(), section, text, null);
        }

        public override void FireError(int code, string description)
        {
            OnFailure(code, description);
        }

        protected internal virtual void OnFailure(int code, string message)
        {
        }

        /// <summary>
        /// One parser event with its raw markup; a filter overrides it to hold events back.
        /// </summary>
        protected internal virtual void DispatchEvent(int kind, string token, string text, string name, string extra)
        {
            RaiseEvent(kind, token, text, name, extra);
        }

        protected internal virtual void RaiseEvent(int kind, string token, string text, string name, string extra)
        {
            WriteOutput(token);
        }

        protected internal virtual void WriteBuffer(char[] chars, int length, bool isLast)
        {
            int offset = 0;
            // A byte order mark at the start of the document is not parsed.
            if (charsWritten == 0L && length > 0 && chars[0] == '\ufeff')
            {
                offset++;
                length--;
            }
            charsWritten += length;
            Write(chars, offset, length);
            if (isLast)
            {
                FlushSession();
            }
        }

        /// <summary>
        /// The end of the document: the parse completes, the output file closes and the
        /// RequestState hears that this level is done.
        /// </summary>
        protected internal virtual void FlushSession()
        {
            Flush();
            CloseStream(ref outputFile);
            charsWritten = 0L;
            if (handle != null)
            {
                handle.ClearRow(level);
            }
        }

        protected internal void WriteOutput(string text)
        {
            if (enabled)
            {
                if (Target != null)
                {
                    try
                    {
                        Target.Write(StringDecoder.EncodeToBytesRaw(text));
                        Target.Flush();
                    }
                    catch (Exception ex)
                    {
                        throw new AppException(607, ReadStringOption("Failed to write XML to output stream \"{0}\".", AppException.GetMessage(ex)));
                    }
                }
                else if (outputPath.GetLength() > 0)
                {
                    if (outputFile == null && File.Exists(outputPath.GetText()))
                    {
                        throw new AppException(111, "OutputFile already exists and Overwrite is False.");
                    }
                    try
                    {
                        if (outputFile == null)
                        {
                            outputFile = new ByteStream(new FileStream(outputPath.GetText(), FileMode.Create));
                        }
                        outputFile.Write(StringDecoder.EncodeToBytesRaw(text));
                        outputFile.Flush();
                    }
                    catch (Exception ex)
                    {
                        CloseStream(ref outputFile);
                        throw new AppException(607, ReadTripleOption("Failed to write XML to file \"{0}\": {1}.", outputPath.GetText(), AppException.GetMessage(ex)));
                    }
                }
            }
            if (handle != null)
            {
                handle.SetRowValue(level, text);
            }
        }
    }

    /// <summary>
    /// Where a FileSession of a chain hands its markup (ResultCache: on to the next row).
    /// </summary>
    internal interface RequestState
    {
        void SetRowValue(int index, string text);

        void ClearRow(int index);
    }
}
