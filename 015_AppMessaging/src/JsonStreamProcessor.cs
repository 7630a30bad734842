using System;

namespace App.Messaging
{
    /// <summary>
    /// Parses JSON from a file, stream or text into a parser, and writes JSON token by token with
    /// state checks that reject malformed sequences.
    /// </summary>
    sealed class JsonStreamProcessor : BaseCodec, IResponseHandler
    {
        private const int KindStartObject = 0;
        private const int KindEndObject = 1;
        private const int KindStartArray = 2;
        private const int KindEndArray = 3;
        private const int KindProperty = 4;
        private const int KindString = 5;
        private const int KindNumber = 6;
        private const int KindBool = 7;
        private const int KindNull = 8;
        private const int KindRaw = 9;
        private JsonParser parser;
        private bool ignoreExtraChars;
        private bool closeInput;
        private bool closeOutput;
        private string inputText = "";
        System.Text.StringBuilder outputText = new System.Text.StringBuilder();
        private string inputPath = "";
        private string outputPath = "";
        private bool closeInputStreamAfterProcess = true;
        private bool closeOutputStreamAfterProcess = true;
        private ByteStream inputStream;
        private ByteStream outputStream;
        private mKr events;
        private string expectedEnd = "";
        private bool returnRawString = true;
        private JsonWriterState writerState = new JsonWriterState();
        public const int InputSingle = 0;
        public const int InputMulti = 1;
        public const int InputSequence = 2;
        public const int ActionStart = 0;
        public const int ActionEnd = 1;
        public const int ActionProperty = 2;
        public const int ActionArray = 3;
        public const int ActionValue = 4;
        public JsonStreamProcessor(object owner, object settings) : base (settings)
        {
            if (owner is mKr)
            {
                events = (mKr)owner;
            }
            parser = new JsonParser(this, base.a);
            ArticleFormatter.v("UTF-8");
            // Initial reset errors are ignored so the object can still be constructed.
            try
            {
                this.ResetState2();
            }
            catch (CodedException)
            {
            }
        }

        public bool ResetState()
        {
            return parser.GetBuildDom();
        }

        public void SetCacheContent2(bool value)
        {
            parser.SetBuildDom(value);
        }

        public string GetLevel()
        {
            return inputText;
        }

        public void SetInputText(string value)
        {
            inputText = value;
        }

        public string GetOutputText()
        {
            return outputText.ToString();
        }

        public void SetOutputText(string value)
        {
            outputText = new System.Text.StringBuilder();
            outputText.Append(value);
        }

        public string GetInputPath()
        {
            return this.inputPath;
        }

        public void ReadText(string value)
        {
            this.inputPath = value;
        }

        public string IsOaepEnabled()
        {
            return outputPath;
        }

        public void SetOutputPath(string value)
        {
            outputPath = value;
        }

        public bool IsFinished()
        {
            return ignoreExtraChars;
        }

        public void SetIgnoreExtraChars(bool value)
        {
            ignoreExtraChars = value;
        }

        public bool GetReturnRawString()
        {
            return returnRawString;
        }

        public void SetReturnRawString(bool value)
        {
            returnRawString = value;
        }

        public ObjectList GetContentKeyAlias()
        {
            return parser.GetSelectedNodes();
        }

        public int GetStackDepth()
        {
            return parser.GetSelectedNodeIndex();
        }

        public ObjectList CreateNodeList()
        {
            return new ObjectList();
        }

        public string GetLastText()
        {
            return parser.GetSelectedNodeText();
        }

        public void SetNamespaceUri(string value)
        {
            if (!StringUtil2.IsNullOrEmpty(value))
            {
                throw new CodedException(702, "Not yet implemented.");
            }
        }

        public int GetHashAlgorithm()
        {
            return parser.GetNodeCount();
        }

        public string GetExpectedEnd()
        {
            return expectedEnd;
        }

        public void SetExpectedEnd(string value)
        {
            expectedEnd = value;
        }

        public string GetRecordStart()
        {
            return parser.GetSelectedChildText();
        }

        public string GetRecordEnd()
        {
            return parser.GetXPathValue();
        }

        public void ReplaceDelimiter(string value)
        {
            parser.ValidateXPath(value);
        }

        public string GetPendingName()
        {
            return parser.GetSelectedRawText();
        }

        public string GetErrorMessage()
        {
            return parser.GetCurrentValueText();
        }

        public void SetDefaultNamespace(string value)
        {
            if (!StringUtil2.IsNullOrEmpty(value))
            {
                throw new CodedException(702, "Not yet implemented.");
            }
        }

        public int GetProcessingOptions()
        {
            return parser.GetParseFlags();
        }

        public bool IsComplexElementShown()
        {
            return parser.GetCollapseEmpty();
        }

        public void SetProcessingOptions(int value)
        {
            parser.SetParseFlags(value);
        }

        public void SetBufferMode(bool value)
        {
            parser.SetCollapseEmpty(value);
        }

        public void ResetState2()
        {
            expectedEnd = "";
            inputText = "";
            this.SetOutputText("");
            this.inputPath = "";
            outputPath = "";
            ignoreExtraChars = false;
            returnRawString = true;
            closeInput = false;
            closeOutput = false;
            parser.GetLevel();
            writerState.Reset();
        }

        public void ProcessInput()
        {
            // Only single-document input may build a tree; multi and sequence inputs must stream
            // without it.
            if (parser.GetFormatMode() != 0 && this.ResetState())
            {
                throw new CodedException(202, "When InputFormat is not SINGLE(0), BuildDOM should be set to false.");
            }
            // A file path wins over a stream when both are given, and a file opened here is always
            // closed afterwards.
            if (this.inputStream != null || base.g(this.inputPath) > 0)
            {
                try
                {
                    parser.GetLevel();
                    if (base.g(this.inputPath) > 0)
                    {
                        this.inputStream = new FileInputStream(this.inputPath);
                        closeInput = true;
                    }
                    else
                    {
                        // A caller-supplied stream is closed only when
                        // CloseInputStreamAfterProcess is set.
                        closeInput = closeInputStreamAfterProcess;
                    }
                    System.IO.TextReader reader = Platform.CreateReaderWithEncoding(this.inputStream, ArticleFormatter.GetEncodingName());
                    char[] buffer = new char[131072];
                    int read = 0;
                    // Input is fed to the parser in chunks of 131072 chars until the reader
                    // returns 0.
                    while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        parser.AppendChars(buffer, 0, read);
                    }
                }
                catch (System.IO.IOException exception)
                {
                    throw new CodedException(305, "Can't read file \"" + this.inputPath + "\": " + CodedException.GetMessage(exception));
                }
                finally
                {
                    if (closeInput && this.inputStream != null)
                    {
                        try
                        {
                            this.inputStream.Close();
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        // The stream reference is dropped after closing so a later call cannot
                        // reuse a closed stream.
                        this.inputStream = null;
                    }
                }
            }
            else
            {
                parser.AppendText(inputText);
            }
            // When an expected end path is set and present, its value is raised as an error with
            // code 0.
            if (expectedEnd.Length > 0 && parser.ContainsPath(expectedEnd))
            {
                parser.ValidateXPath(expectedEnd);
                throw new CodedException(0, parser.GetCurrentValueText());
            }
        }

        public void FlushOutput()
        {
            parser.ValidateEndState();
            // Flushing is allowed only before anything was written or after a complete top-level
            // value.
            if (!writerState.IsIdle() && writerState.GetState() != 4)
            {
                throw new CodedException(10232, "Invalid Action: Flush operation is not permitted in the current state.");
            }
            if (outputStream != null)
            {
                try
                {
                    outputStream.Flush();
                }
                catch (System.IO.IOException exception)
                {
                    throw new CodedException(304, CodedException.GetMessage(exception));
                }
            }
        }

        public void WriteBuffer(char[] buffer, int offset, int count)
        {
            parser.AppendChars(buffer, offset, count);
        }

        public void FlushReader()
        {
            parser.ValidateEndState();
        }

        public void ReadBlock()
        {
            throw new CodedException(702, "Not yet implemented.");
        }

        public void WriteStartObject()
        {
            WriteToken("{", KindStartObject);
        }

        public void WriteEndObject()
        {
            WriteToken("}", KindEndObject);
        }

        public void WriteStartArray()
        {
            WriteToken("[", KindStartArray);
        }

        public void WriteEndArray()
        {
            WriteToken("]", KindEndArray);
        }

        public void WritePropertyName(string name)
        {
            WriteToken(name, KindProperty);
        }

        /// <summary>
        /// Value types 0, 1 and 6 are written raw; 2 is quoted and escaped, 3 is normalised as a
        /// number, 4 must be true or false after lower-casing and trimming, and 5 always writes
        /// null.
        /// </summary>
        public void WriteValueAs(string value, int valueType)
        {
            int kind = KindRaw;
            switch (valueType)
            {
                case 0:
                    kind = KindRaw;
                    break;
                case 1:
                    kind = KindRaw;
                    break;
                case 2:
                    kind = KindString;
                    break;
                case 3:
                    kind = KindNumber;
                    break;
                case 4:
                    kind = KindBool;
                    value = value.ToLower().Trim();
                    break;
                case 5:
                    kind = KindNull;
                    break;
                case 6:
                    kind = KindRaw;
                    break;
            }
            WriteToken(value, kind);
        }

        public void WritePropertyAndValue(string name, string value, int valueType)
        {
            WritePropertyName(name);
            WriteValueAs(value, valueType);
        }

        public void WriteStringValue(string value)
        {
            WriteValueAs(value, 6);
        }

        public void WriteRawText(string value)
        {
            throw new CodedException(702, "Not yet implemented.");
        }

        public void WriteComment()
        {
            throw new CodedException(702, "Not yet implemented.");
        }

        public void WriteProcessingInstruction(string value)
        {
            throw new CodedException(702, "Not yet implemented.");
        }

        public void SetInputSource(ByteStream stream)
        {
            this.inputStream = stream;
        }

        public void SetOutputTarget(ByteStream stream)
        {
            outputStream = stream;
        }

        public bool MatchesName(string path)
        {
            return parser.ContainsPath(path);
        }

        public bool ContainsName(string path)
        {
            return parser.TryNavigate(path);
        }

        public int GetIntAt(int index)
        {
            return parser.GetContainerStack().t(index);
        }

        public string GetStringAt(int index)
        {
            return parser.GetContainerStack().d(index);
        }

        public int GetItemCount()
        {
            return parser.GetContainerStack().k();
        }

        protected internal override string GetContentText(ConfigRequest request)
        {
            // Each setting is read when request.IsRead() is true and set otherwise; unknown names fall
            // through to the base class.
            if (request.IsNamed("CacheContent"))
            {
                if (request.IsRead())
                {
                    return parser.GetCacheContent().ToString() ?? "";
                }
                parser.SetCacheContent(request.GetBool());
            }
            else if (request.IsNamed("ReturnRawString"))
            {
                if (request.IsRead())
                {
                    // ReturnRawString is stored as the inverse of the parser's wrapped flag.
                    return (!parser.IsWrapped()).ToString() ?? "";
                }
                parser.SetWrapped(!request.GetBool());
            }
            else if (request.IsNamed("IgnoreExtraChars"))
            {
                if (request.IsRead())
                {
                    return parser.GetIgnoreExtraChars().ToString() ?? "";
                }
                parser.SetIgnoreExtraChars(request.GetBool());
            }
            else if (request.IsNamed("FireEventsOnBrackets"))
            {
                if (request.IsRead())
                {
                    return parser.GetTrackContainers().ToString() ?? "";
                }
                parser.SetTrackContainers(request.GetBool());
            }
            else if (request.IsNamed("XPathZeroBased"))
            {
                if (request.IsRead())
                {
                    return parser.GetStrictSyntax().ToString() ?? "";
                }
                parser.SetStrictSyntax(request.GetBool());
            }
            else if (request.IsNamed("TrackNameStackIndexes"))
            {
                if (request.IsRead())
                {
                    return parser.GetPendingComma().ToString() ?? "";
                }
                parser.SetPendingComma(request.GetBool());
            }
            else if (request.IsNamed("FireEndElementBeforeStackUpdate"))
            {
                if (request.IsRead())
                {
                    return parser.ResetState().ToString() ?? "";
                }
                parser.SetEmitOnClose(request.GetBool());
            }
            else if (request.IsNamed("StringProcessingOptions"))
            {
                if (request.IsRead())
                {
                    return System.Convert.ToString(GetProcessingOptions());
                }
                SetProcessingOptions(request.GetInt());
            }
            else if (request.IsNamed("XpathNotation"))
            {
                if (request.IsRead())
                {
                    return System.Convert.ToString(parser.IsOaepEnabled());
                }
                parser.SetNameStyle(request.GetInt());
            }
            else if (request.IsNamed("CloseInputStreamAfterProcess"))
            {
                if (request.IsRead())
                {
                    return closeInputStreamAfterProcess.ToString() ?? "";
                }
                closeInputStreamAfterProcess = request.GetBool();
            }
            else if (request.IsNamed("CloseOutputStreamAfterProcess"))
            {
                if (request.IsRead())
                {
                    return closeOutputStreamAfterProcess.ToString() ?? "";
                }
                closeOutputStreamAfterProcess = request.GetBool();
            }
            else if (request.IsNamed("ShowXTextForComplexElement"))
            {
                if (request.IsRead())
                {
                    return parser.GetCollapseEmpty().ToString() ?? "";
                }
                parser.SetCollapseEmpty(request.GetBool());
            }
            else if (request.IsNamed("RecordStartDelimiter"))
            {
                if (request.IsRead())
                {
                    return parser.GetRecordStart();
                }
                parser.SetRecordStart(request.GetValue());
            }
            else if (request.IsNamed("RecordEndDelimiter"))
            {
                if (request.IsRead())
                {
                    return parser.GetRecordEnd();
                }
                parser.SetRecordEnd(request.GetValue());
            }
            else if (request.IsNamed("InputFormat"))
            {
                if (request.IsRead())
                {
                    return System.Convert.ToString(parser.GetFormatMode());
                }
                parser.SetFormatMode(request.GetInt());
            }
            else
            {
                return base.GetContentText(request);
            }
            return "";
        }

        public override void Dispose(bool disposing)
        {
            if (parser != null)
            {
                parser.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void CC(int code, string message)
        {
            if (events != null)
            {
                events.TC(code, message);
            }
        }

        public void NotifyWriteObject(string value)
        {
            if (events != null)
            {
                events.IK(value);
            }
        }

        public void NotifyWriteName(string value)
        {
            if (events != null)
            {
                events.Ih(value);
            }
        }

        public void NotifyWriteValue(string value)
        {
            if (events != null)
            {
                events.IY(value);
            }
        }

        public void NotifyWriteRaw(string value)
        {
            if (events != null)
            {
                events.Ib(value);
            }
        }

        public void NotifyWriteText(string value)
        {
            if (events != null)
            {
                events.IP(value);
            }
        }

        /// <summary>
        /// Writes one token, checking it against the current container state, adding commas between
        /// items and closing output once the top-level value is done.
        /// </summary>
        private void WriteToken(string text, int kind)
        {
            // Kinds 5 to 9 are scalar values.
            bool isValue = kind >= KindString && !(kind > KindRaw);
            int state = writerState.GetState();
            ValidateAction(state, kind);
            // State 0 means no token has been written yet, so the output target is opened at the
            // first token.
            if (state == KindStartObject)
            {
                OpenOutput();
            }
            bool needsComma;
            // Inside an object a comma precedes every property after the first; inside an array it
            // precedes every value or container after the first.
            if (state == KindEndObject && kind == KindProperty && writerState.GetItemCount() > 0)
            {
                needsComma = true;
            }
            else if (state == KindEndArray && (isValue || kind == KindStartObject || kind == KindStartArray))
            {
                needsComma = writerState.GetItemCount() > 0;
            }
            else
            {
                needsComma = false;
            }
            if (needsComma)
            {
                WriteOutput(",");
            }
            switch (kind)
            {
                case KindStartObject:
                    // A nested container counts as one item of its parent before its own frame is
                    // pushed.
                    if (writerState.HasFrame())
                    {
                        writerState.IncrementCount();
                    }
                    writerState.Push(0);
                    writerState.SetState(1);
                    break;
                case KindEndObject:
                    writerState.Pop();
                    break;
                case KindStartArray:
                    if (writerState.HasFrame())
                    {
                        writerState.IncrementCount();
                    }
                    writerState.Push(1);
                    break;
                case KindEndArray:
                    writerState.Pop();
                    break;
                case KindProperty:
                    text = "\"" + writerState.EscapeString(text) + "\":";
                    break;
                case KindString:
                    text = "\"" + writerState.EscapeString(text) + "\"";
                    break;
                case KindNumber:
                    text = writerState.FormatNumber(text);
                    break;
                case KindBool:
                    if (!text.Equals("true") && !text.Equals("false"))
                    {
                        throw new CodedException(10232, "Bool values must be either 'true' or 'false'.");
                    }
                    break;
                case KindNull:
                    text = "null";
                    break;
                case KindRaw:
                    break;
            }
            WriteOutput(text);
            // After a value or closing bracket, an empty stack means the document is complete
            // (state 4); inside an object the state returns to expecting a property.
            if (isValue || (kind == KindEndObject || kind == KindEndArray))
            {
                if (!writerState.HasFrame())
                {
                    writerState.SetState(4);
                }
                else if (writerState.GetState() == KindStartArray)
                {
                    writerState.SetState(1);
                }
            }
            // After a property name the state 2 only accepts a value or container next.
            if (kind == KindProperty)
            {
                writerState.SetState(2);
            }
            // Values count toward the enclosing container, so the next item gets a comma.
            if (writerState.HasFrame() & isValue)
            {
                writerState.IncrementCount();
            }
            // State 4 is the finished document, which triggers flush and, where owned, close.
            if (writerState.GetState() == ActionValue)
            {
                CloseOutput();
            }
        }

        /// <summary>
        /// States: 0 start, 1 in object expecting property, 2 after property, 3 in array, 4 done;
        /// any token after completion is rejected.
        /// </summary>
        private void ValidateAction(int state, int kind)
        {
            switch (state)
            {
                case KindStartObject:
                    if (kind == KindEndObject || kind == KindEndArray || kind == KindProperty)
                    {
                        throw new CodedException(10232, "Invalid Action: EndObject, EndArray and Property operations are not permitted in the current state.");
                    }
                    break;
                case KindEndObject:
                    if (kind != KindProperty && kind != KindEndObject)
                    {
                        throw new CodedException(10232, "Invalid Action: Only properties may be written in the current state.");
                    }
                    break;
                case KindStartArray:
                    if (kind == KindEndObject || kind == KindEndArray || kind == KindProperty)
                    {
                        throw new CodedException(10232, "Invalid Action: EndObject, EndArray and Property operations are not allowed in the current state.");
                    }
                    break;
                case KindEndArray:
                    if (kind == KindEndObject || kind == KindProperty)
                    {
                        throw new CodedException(10232, "Invalid Action: EndObject and Property operations are not allowed in the current state.");
                    }
                    break;
                case KindProperty:
                    throw new CodedException(10232, "Invalid Action: Data cannot be written in the current state.");
            }
        }

        private void OpenOutput()
        {
            if (outputStream != null || base.g(outputPath) > 0)
            {
                try
                {
                    if (base.g(outputPath) > 0)
                    {
                        outputStream = new FileOutputStream(outputPath);
                        closeOutput = true;
                    }
                    else
                    {
                        closeOutput = closeOutputStreamAfterProcess;
                    }
                }
                catch (System.IO.IOException exception)
                {
                    throw new CodedException(305, "Cannot write file \"" + outputPath + "\": " + CodedException.GetMessage(exception));
                }
            }
            else
            {
                // Writing to text begins by clearing the previous output.
                outputText.Length = 0;
            }
        }

        private void WriteOutput(string text)
        {
            NotifyWriteText(text);
            if (outputStream != null)
            {
                try
                {
                    // Text is encoded with the configured encoding before writing to the stream.
                    outputStream.WriteBytes(StringUtil2.GetBytes(text, ArticleFormatter.GetEncodingName()));
                }
                catch (System.IO.IOException exception)
                {
                    throw new CodedException(305, "Cannot write file \"" + outputPath + "\": " + CodedException.GetMessage(exception));
                }
            }
            else
            {
                outputText.Append(text);
            }
        }

        private void CloseOutput()
        {
            if (outputStream != null)
            {
                try
                {
                    outputStream.Flush();
                }
                catch (System.IO.IOException)
                {
                }
            }
            if (closeOutput && outputStream != null)
            {
                try
                {
                    outputStream.Close();
                }
                catch (System.IO.IOException)
                {
                }
                outputStream = null;
            }
        }
    }
}
