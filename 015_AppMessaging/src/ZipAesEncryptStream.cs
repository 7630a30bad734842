using System;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;

namespace App.Messaging
{
    /// <summary>
    /// Encrypts the data of one entry in the WinZip AES layout: salt and two byte password verifier
    /// first, then the encrypted data in 16 byte blocks, then a 10 byte authentication code.
    /// </summary>
    internal sealed class ZipAesEncryptStream : ZipWriteSink
    { // Writes out WinZip style password-based AES encryption.
        public const int BlockSize = 16;
        //
        // Section 1:  Fields
        //
        internal ZipWriteSink BaseStream;
        //
        // Encryption
        //
        internal byte[] AuthKey;
        internal byte[] EncryptionKey;
        internal byte[] Salt;
        internal byte[] PasswordVerifier;
        internal HmacSha13 Hmac;
        internal HmacSha12 AesCtr;
        /// <summary>
        /// Counts only the salt, the verifier and the authentication code, never the data blocks.
        /// CloseEntry adds this count to the deflater's compressed size to get the stored size.
        /// </summary>
        internal int BytesWritten; // Total number of bytes written
        internal bool Finished; // Whether the authentication code was written
        //
        // Section Buffer Fields
        //
        internal byte[] Buffer = new byte[16];
        /// <summary>
        /// Always 0 to 15. A full block is encrypted and written at once, so the buffer never holds
        /// 16 bytes between calls.
        /// </summary>
        internal int BufferedCount = 0; // Amount of data left over in the buffer
        //
        // Section 2:  Private methods
        //
        private void DeriveKeys(int keyStrength, byte[] password, AesParams parameters)
        {
            //
            // Derive the encryption key and authentication key using the password
            // and a random salt
            //
            AesKeyStrength strength = new AesKeyStrength(keyStrength);
            // The salt, both keys and the verifier must all be read after this call, because they
            // come from the same derivation.
            parameters.w(password, strength);
            Salt = parameters.i();
            AuthKey = parameters.L();
            EncryptionKey = parameters.B();
            PasswordVerifier = parameters.y(); // Get the two byte verifier
            try
            {
                this.Hmac = new HmacSha13(AuthKey);
                AesCtr = new HmacSha12(EncryptionKey);
                AesCtr.Reset();
            }
            catch (System.Exception ex)
            {
                // Every failure is reported as an IOException so callers only need to handle one
                // kind of exception.
                throw new System.IO.IOException(MailException.GetMessage(ex));
            }
        }
        public ZipAesEncryptStream(ZipWriteSink output, int keyStrength, byte[] password, AesParams parameters)
        { // Encrypts one file at a time
            BaseStream = output;
            try
            {
                DeriveKeys(keyStrength, password, parameters);
            }
            catch (System.Exception ex)
            {
                throw new System.IO.IOException(MailException.GetMessage(ex));
            }
            // The salt and verifier must go out before any data, so this runs in the constructor
            // and precedes the first Write.
            output.Write(Salt, 0, Salt.Length);
            output.Write(PasswordVerifier, 0, PasswordVerifier.Length);
            BytesWritten += Salt.Length + PasswordVerifier.Length;
        }
        //
        // Section IOStream method implementations
        //
        public int GetBytesWritten()
        { // Byte count of encrypted output data
            return BytesWritten;
        }
        public void SetCloseUnderlying(bool value)
        { // Not relevant
        }
        public void Write(byte[] data, int offset, int count)
        { // Encrypt some bytes
            if (Finished)
            {
                throw new System.IO.IOException("Zip AES output was already finished.");
            }
            try
            {
                //
                // Copy into the buffer as much as we can.
                // If we have a full block, encrypt it and clear.
                //
                if (this.BufferedCount > 0)
                {
                    int fill = 0;
                    // Example: 5 bytes are buffered and 20 arrive. The fill is 11, one block is
                    // encrypted, and the 9 remaining bytes go to the whole-block step below.
                    fill = 16 - this.BufferedCount; // Determine how much we need to add to complete the buffer

                    if (count < fill)
                    { // i.e. the buffer we've been given isn't big enough
                        fill = count;
                    }

                    ArrayUtil.Copy(data, offset, Buffer, this.BufferedCount, fill);
                    this.BufferedCount += fill;

                    if (this.BufferedCount == 16)
                    { // ie we've got a whole block of 16 bytes to encrypt
                        // The plain bytes are fed to Hmac before being transformed, and in the
                        // same order as they are written.
                        this.Hmac.Q(Buffer);
                        byte[] hashOutput = new byte[Buffer.Length];
                        AesCtr.Transform(Buffer, 0, Buffer.Length, hashOutput, 0);
                        BaseStream.Write(hashOutput, 0, 16);
                        this.BufferedCount = 0; // reset the buffer position
                    }
                    offset += fill;
                    count -= fill;
                }

                if (count > 0)
                {
                    //
                    // Process all whole 16 byte blocks directly.
                    //
                    int wholeLength = count - (count % 16);
                    if (wholeLength > 0)
                    {
                        byte[] blocks = StringUtilities.CopyRange(data, offset, wholeLength); // extract the whole blocks
                        this.Hmac.Q(blocks);
                        AesCtr.Transform(blocks, 0, blocks.Length, blocks, 0);
                        BaseStream.Write(blocks, 0, blocks.Length);
                    }

                    //
                    // Copy the leftovers into our buffer
                    //
                    ArrayUtil.Copy(data, offset + wholeLength, Buffer, 0, count % 16);
                    // If the buffer was filled but not completed above, count is 0 here and
                    // BufferedCount keeps its value from the fill step.
                    this.BufferedCount = count % 16;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.IO.IOException(MailException.GetMessage(ex));
            }
        }
        public void WriteByte(int value)
        {
            byte[] single = new byte[1];
            single[0] = (byte)value;
            Write(single, 0, 1);
        }
        public ZipWriteSink Finish()
        { // Access to the nested stream
            if (!Finished)
            {
                WriteAuthenticationCode();
            }
            return BaseStream;
        }
        private void WriteAuthenticationCode()
        {
            // 
            // Write any buffered bytes, then the authentication code.  The
            // authentication code is 10 bytes.
            //
            try
            {
                if (this.BufferedCount > 0)
                { // If anything left in this buffer
                    // This passes the whole 16 byte Buffer to Hmac although only BufferedCount
                    // bytes are written.
                    this.Hmac.Q(Buffer);
                    AesCtr.Transform(Buffer, 0, this.BufferedCount, Buffer, 0);
                    BaseStream.Write(Buffer, 0, this.BufferedCount); // Write them out
                }

                // The final authentication code written at the end of the file
                // is the first ten bytes of the hash (WinZip AES specification)
                AesCtr.ProcessBlock(PlatformInfo.EmptyBytes, 0, 0);
                byte[] authCode = CryptoHelper.GetHash(AesCtr);
                // Only the first 10 bytes of the code are written, and BytesWritten grows by 10.
                BaseStream.Write(authCode, 0, 10);
                BytesWritten += 10;
                // Once this is set, Write and FinishStream throw, while Finish simply returns the
                // nested stream.
                Finished = true;
            }
            catch (System.Exception ex)
            {
                throw new System.IO.IOException(MailException.GetMessage(ex));
            }
        }
        /// <summary>
        /// Unlike Finish, calling this a second time throws.
        /// </summary>
        public void FinishStream()
        { // Complete the current file
            if (!Finished)
            {
                WriteAuthenticationCode();
            }
            else
            {
                throw new System.IO.IOException("Zip AES output was already finished.");
            }
        }
        public void Close()
        { // Close the nested stream
            BaseStream.Close();
        }
        public void MarkRestorePoint(string name)
        {
            throw new System.IO.IOException("Not supported.");
        }
        public bool RestoreToPoint(string name)
        {
            throw new System.IO.IOException("Not supported.");
        }
        public void Rewind()
        {
            throw new System.IO.IOException("Not supported.");
        }
        /// <summary>
        /// Encrypted output cannot be patched later, so PutNextEntry sets the data descriptor flag
        /// for it.
        /// </summary>
        public bool IsSeekable()
        {
            return false;
        }
    }
}
