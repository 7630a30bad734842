/*
 * Runs ElGamal operations between an input source and an output sink, using a stored key and a
 * recipient key held as ElGamalKey objects. Encrypt reads all input, optionally decodes it from
 * text, splits it into two equal halves and passes them with the stored key to the algorithm's
 * Decrypt. Decrypt reads all input and passes it with the recipient key to the algorithm's
 * Encrypt, writing two parts sized to the key. Both methods open streams first (caller streams,
 * files, or memory over the input buffer), and CloseStreams copies memory output into the output
 * buffer. Key size, stream closing and FIPS mode are set through GetProperty.
 */
namespace App.Messaging
{
    internal sealed class ElGamalCipher2 : AuthenticatorSettings
    {
        //Member Variables
        private ElGamalAlgorithm elGamal; // ElGamal object
        /// <summary>
        /// Either set by the caller or opened by OpenStreams; set back to null when CloseStreams
        /// closes it.
        /// </summary>
        private ByteStream inputStream; //Input stream
        private ByteStream outputStream; //Output stream
        private bool overwrite; // If it is ok to overwrite the output file.
        private bool armor; //If it is armored
        private IErrorSink errorSink; // notification

        /// <summary>
        /// Refreshed from the loaded key by LoadPrivateKey and LoadRecipientKey, so it reflects the
        /// last key used.
        /// </summary>
        private int keySize; //KeySize
        /// <summary>
        /// Recomputed by each OpenStreams call; they tell CloseStreams which streams to close.
        /// </summary>
        private bool closeInput; //If need close input stream.
        private bool closeOutput; // If need close output stream.
        private ElGamalKey key = new ElGamalKey(); //Private Key object
        private ElGamalKey recipientKey = new ElGamalKey(); //Receipt's Key object
        private ByteBuffer2 input = new ByteBuffer2(); //Input data
        private ByteBuffer2 output = new ByteBuffer2(); //Output data
        private ByteBuffer2 inputFileName = new ByteBuffer2(); //Input file name
        private ByteBuffer2 outputFileName = new ByteBuffer2(); //Output file name
        /// <summary>
        /// These two settings apply only to streams the caller supplied; streams opened here are
        /// always closed.
        /// </summary>
        private bool closeInputAfterProcessing = true; //Determines that whether the input stream is closed automatically
        private bool closeOutputAfterProcessing = true; //Determines that whether the output stream is closed automatically

        //Constructor
        public ElGamalCipher2(object sink, object settings) : base(settings)
        {
            // A sink of any other type is ignored, and errors are then not reported.
            if (sink is IErrorSink)
            {
                this.errorSink = (IErrorSink)sink;
            }
            // The algorithm object comes from ParseCertificate with the elgamal name and is
            // replaced whenever FIPS mode changes.
            this.elGamal = (ElGamalAlgorithm)SignatureHelpers.ParseCertificate("elgamal");
            this.ResetState();
            // Key size is set after ResetState because ResetState does not touch it; 1024 is the
            // starting value.
            this.keySize = 1024;
        }

        public byte[] GetInput()
        {
            return this.input.GetBuffer();
        }

        public void SetInput(byte[] value)
        {
            // Appends to the input buffer, so successive calls accumulate until Reset.
            this.input.Append(value);
        }

        public byte[] GetOutput()
        {
            return this.output.GetBuffer();
        }

        public string GetInputFileName()
        {
            return this.inputFileName.GetText();
        }

        public void SetInputFileName(string value)
        {
            this.inputFileName.SetText(value);
        }

        public string GetOutputFileName()
        {
            return this.outputFileName.GetText();
        }

        public void SetOutputFileName(string value)
        {
            this.outputFileName.SetText(value);
        }

        public bool GetOverwrite()
        {
            return this.overwrite;
        }

        public void SetOverwrite(bool value)
        {
            this.overwrite = value;
        }

        public bool GetArmor()
        {
            return this.armor;
        }

        public void SetArmor(bool value)
        {
            this.armor = value;
        }

        public ElGamalKey GetEncryptKey()
        {
            return this.key;
        }

        public void SetEncryptKey(ElGamalKey value)
        {
            this.key = value;
        }

        public ElGamalKey GetRecipientKey()
        {
            return this.recipientKey;
        }

        public void SetRecipientKey(ElGamalKey value)
        {
            this.recipientKey = value;
        }

        protected internal override string GetProperty(ConfigRequest request)
        {
            if (request.IsNamed("CloseInputStreamAfterProcessing"))
            {
                if (request.IsRead())
                {
                    // Reads return the bool text ("True" or "False"); writes store the new value
                    // and return an empty string.
                    return this.closeInputAfterProcessing.ToString() ?? "";
                }
                this.closeInputAfterProcessing = request.GetBool();
            }
            else if (request.IsNamed("KeySize"))
            {
                if (request.IsRead())
                {
                    return this.keySize + "";
                }
                // Only stores the size; it reaches the algorithm in LoadEncryptionKey, and loading
                // a key overwrites it.
                this.keySize = request.GetInt();
            }
            else if (request.IsNamed("CloseOutputStreamAfterProcessing"))
            {
                if (request.IsRead())
                {
                    return this.closeOutputAfterProcessing.ToString() ?? "";
                }
                this.closeOutputAfterProcessing = request.GetBool();
            }
            else if (request.IsNamed("ExchangeAlgorithm"))
            {
                // Reads give an empty string and writes are ignored.
                if (request.IsRead())
                {
                    return "";
                }
            }
            else if (request.IsNamed("SignatureAlgorithm"))
            {
                if (request.IsRead())
                {
                    // A fixed identifier is returned on read; writes are ignored.
                    return "http://www.w3.org/2000/09/xmldsig#elgamal";
                }
            }
            else if (request.IsNamed("UseFIPSCompliantAPI"))
            {
                if (request.IsRead())
                {
                    return base.GetProperty(request);
                }
                // Only an actual change is passed to the base, and a new algorithm object is then
                // created, dropping any key imported into the old one.
                if (AuthenticatorSettings.FipsMode != request.GetBool())
                {
                    base.GetProperty(request);
                    this.elGamal = (ElGamalAlgorithm)SignatureHelpers.ParseCertificate("elgamal");
                }
            }
            else
            {
                // Names not handled here are passed to the base.
                return base.GetProperty(request);
            }
            return "";
        }

        public void LoadEncryptionKey()
        {
            try
            {
                // The stored size is applied before generating, and the new key values replace the
                // contents of key through LoadKeyParams.
                this.SetKeySize(this.keySize);
                this.elGamal.Reset();
                ElGamalParameters parameters = this.elGamal.ExportKeyGenerating(true, false);
                this.key.LoadKeyParams(parameters);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
        }

        public void Encrypt()
        {
            ByteBuffer2 data = new ByteBuffer2();
            ByteBuffer2 result = new ByteBuffer2();
            int half = 0;
            // Streams are opened outside the try, so a failure while opening does not run
            // CloseStreams.
            this.OpenStreams();
            try
            {
                this.ReadInput(data);
                if (this.armor)
                {
                    // With armor on, the input is treated as text and decoded by DecodeHexInto
                    // before splitting.
                    SignatureHelpers.DecodeHexInto(data.GetText(), result);
                    data.SetFromStart(result.GetBuffer(), result.CountBytes());
                    result.Reset();
                }
                // The input must split into two equal halves, so an odd length such as 257 bytes
                // is rejected with code 112.
                if (data.CountBytes() % 2 == 1)
                {
                    throw new CodedException(112, "Invalid input message length.");
                }
                // e.g. 256 bytes give two 128-byte halves in parts[0] and parts[1].
                half = data.CountBytes() / 2;
                byte[][] parts = new byte[2][];
                parts[0] = new byte[half];
                parts[1] = new byte[half];
                ArrayUtil.Copy(data.GetBuffer(), 0, parts[0], 0, half);
                ArrayUtil.Copy(data.GetBuffer(), half, parts[1], 0, half);
                // The stored key is imported into the algorithm just before the call; an empty key
                // throws code 102.
                this.LoadPrivateKey();
                result.Append(this.elGamal.Decrypt(parts));
                this.outputStream.WriteBytes(result.GetBuffer());
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
            finally
            {
                // Runs on every path, including exceptions, so streams opened here are closed and
                // memory output is kept.
                this.CloseStreams();
            }
        }

        public void Decrypt()
        {
            byte[][] parts;
            ByteBuffer2 buffer = new ByteBuffer2();
            int blockSize = 0;
            int padding = 0;
            this.OpenStreams();
            try
            {
                // The recipient key is loaded before reading, so an empty key fails with code 102
                // without consuming the input.
                this.LoadRecipientKey();
                this.ReadInput(buffer);
                parts = this.elGamal.Encrypt(buffer.GetBuffer());
                // Each part is sized to the key length in bytes, e.g. a 1024-bit key gives 128.
                blockSize = this.GetKeySize() / 8;
                for (int index = 0; index < 2; index++)
                {
                    buffer.Reset();
                    // Padding is the gap between the target size and the part, e.g. a 127-byte
                    // part gives 1 and a 129-byte part gives -1.
                    padding = blockSize - parts[index].Length;
                    if (padding > 0)
                    {
                        // Positive padding adds that many zero characters before the part is set.
                        buffer.AppendRepeated(padding, '\0');
                    }
                    buffer.SetFromStart(parts[index], parts[index].Length);
                    if (padding < 0)
                    {
                        // Negative padding drops that many leading bytes, e.g. one byte for a
                        // 129-byte part with a 128-byte target.
                        buffer.RemoveHead(-padding);
                    }
                    if (this.armor)
                    {
                        // With armor on, each part is encoded on its own through ComputeHashBytes,
                        // and the two encoded parts are written one after the other.
                        ByteBuffer2 raw = new ByteBuffer2();
                        raw.SetFromStart(buffer.GetBuffer(), buffer.CountBytes());
                        buffer.Reset();
                        SignatureHelpers.ComputeHashBytes(raw.GetBuffer(), raw.CountBytes(), buffer);
                    }
                    // The two parts go out in order, matching the two halves Encrypt splits its
                    // input into.
                    this.outputStream.WriteBytes(buffer.GetBuffer());
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
            finally
            {
                this.CloseStreams();
            }
        }

        public void Reset()
        {
            this.ResetState();
        }

        public void SetInputStream(ByteStream stream)
        {
            this.inputStream = stream;
        }

        public void SetOutputStream(ByteStream stream)
        {
            this.outputStream = stream;
        }

        //Private and Protected methodss
        protected internal void ResetState()
        {
            // Clears both keys, the data buffers, the file names, Overwrite and Armor; key size,
            // streams and the close settings are kept.
            this.elGamal.Reset();
            this.key.Clear();
            this.recipientKey.Clear();
            this.input.Reset();
            this.output.Reset();
            this.inputFileName.Reset();
            this.outputFileName.Reset();
            this.overwrite = false;
            this.armor = false;
        }

        private void LoadPrivateKey()
        {
            // An empty key fails with code 102 before anything is imported.
            if (this.key.IsEmpty())
            {
                throw new CodedException(102, "No Key specified.");
            }
            ElGamalParameters parameters = new ElGamalParameters();
            this.key.SaveKeyParams(parameters);
            try
            {
                this.elGamal.ImportKey(parameters);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
            // keySize follows the imported key, so a later KeySize read reports that key's size.
            this.keySize = this.GetKeySize();
        }

        private void LoadRecipientKey()
        {
            if (this.recipientKey.IsEmpty())
            {
                throw new CodedException(102, "No RecipientKey specified.");
            }
            ElGamalParameters parameters = new ElGamalParameters();
            this.recipientKey.SaveKeyParams(parameters);
            try
            {
                this.elGamal.ImportKey(parameters);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
            this.keySize = this.GetKeySize();
        }

        private void OpenStreams()
        {
            // When no output stream is set, a file name is given, Overwrite is off and
            // IsWellFormed returns true for the name, code 111 is thrown before anything is
            // opened.
            if (this.outputStream == null && this.outputFileName.CountBytes() > 0 && !this.overwrite && SignatureHelpers.IsWellFormed(this.outputFileName.GetText()))
            {
                throw new CodedException(111, "OutputFile already exists and Overwrite is False.");
            }
            // Both flags start false, so a caller-supplied stream is closed only if its
            // after-processing setting says so.
            this.closeInput = this.closeOutput = false;
            if (this.inputStream == null)
            {
                this.closeInput = true;
                if (this.inputFileName.CountBytes() > 0)
                {
                    try
                    {
                        this.inputStream = new FileInputStream(this.inputFileName.GetText());
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        throw new CodedException(305, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
                    }
                }
                else
                {
                    // With no stream and no file name, input comes from the bytes collected by
                    // SetInput.
                    this.inputStream = new MemoryByteInputStream(this.input.GetBuffer());
                }
            }
            else
            {
                this.closeInput = this.closeInputAfterProcessing;
            }
            if (this.outputStream == null)
            {
                this.closeOutput = true;
                if (this.outputFileName.CountBytes() > 0)
                {
                    try
                    {
                        this.outputStream = new FileOutputStream(this.outputFileName.GetText());
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        throw new CodedException(306, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
                    }
                }
                else
                {
                    // Without a file name, output goes to memory and is copied into the output
                    // buffer by CloseStreams.
                    this.outputStream = new MemoryOutputStream();
                }
            }
            else
            {
                this.closeOutput = this.closeOutputAfterProcessing;
            }
        }

        private void CloseStreams()
        {
            try
            {
                if (this.closeInput && this.inputStream != null)
                {
                    this.inputStream.Close();
                    // Nulling the field makes the next OpenStreams open a fresh stream; a caller
                    // stream that is not closed stays set for the next call.
                    this.inputStream = null;
                }
                if (this.closeOutput && this.outputStream != null)
                {
                    if (this.outputStream is MemoryOutputStream)
                    {
                        // The memory stream's bytes are appended to output before closing, which
                        // is how GetOutput sees the result.
                        this.output.Append(((MemoryOutputStream)this.outputStream).ToArray());
                    }
                    this.outputStream.Close();
                    this.outputStream = null;
                }
            }
            catch (System.IO.IOException)
            {
                throw new CodedException(304, "Error writing data.");
            }
        }

        private void ReadInput(ByteBuffer2 data)
        {
            // Reads in chunks of 262144 bytes until ReadOrMinusOne returns zero or less.
            byte[] chunk = new byte[262144];
            int count = 0;
            do
            {
                count = this.inputStream.ReadOrMinusOne(chunk);
                if (count > 0)
                {
                    // Only the first count bytes of the chunk are passed on.
                    data.SetFromStart(chunk, count);
                }
            }
            while (count > 0);
        }

        private int GetKeySize()
        {
            try
            {
                // Asks the algorithm for the size of its current key; a CryptoException is wrapped
                // as a CodedException.
                return CryptographyHelper.GetAsymmetricKeySize(this.elGamal);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
        }

        private void SetKeySize(int size)
        {
            try
            {
                CryptographyHelper.SetAsymmetricKeySize(this.elGamal, size);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
        }

        public override void ReportError(int code, string message)
        {
            // Errors are dropped when the constructor got no IErrorSink.
            if (this.errorSink != null)
            {
                this.errorSink.OnError(code, message);
            }
        }

    }
}
