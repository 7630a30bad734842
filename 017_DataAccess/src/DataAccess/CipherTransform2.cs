/*
 * Fetches a CipherState2 session for Position, fits Trailer and Digest to its byte length with
 * ResizeBuffer, and passes both to CipherState2.Transform, rethrowing any failure as AppException.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Versioning;
namespace DataAccess {
    using System;
    using System.Diagnostics.Contracts;
    using System.Security;
    using System.Security.Cryptography;
    using Microsoft.Win32;

    internal sealed class CipherTransform2 {

        public int Position;
        public byte[] Header;
        public byte[] Trailer;
        public byte[] Digest;
        public CipherState2 Reader;
        public byte[] Checksum;
        public byte[] Signature;

        static CipherTransform2() {
            // The static constructor runs before the type is first used, so the resolver is
            // registered ahead of any session lookup.
            QueryNormalizer2.RegisterResourceResolver();
        }

        public CipherState2 GetReader() {
            // The session is cached, so later changes to Position have no effect until Reader is
            // set back to null.
            if (Reader == null)
                Reader = CipherState2.GetSession(Position);
            return Reader as CipherState2;
        }

        public byte[] Finish(bool encrypt) {
            byte[] result;
            try {
                CipherState2 state = this.GetReader();
                int length = state.GetByteLength();
                Trailer = ResizeBuffer(Trailer, length);
                Digest = ResizeBuffer(Digest, length);
                result = (byte[])CipherState2.Transform(Trailer, Digest, state, encrypt, false);
            }
            catch(Exception innerException) {
                throw new AppException(innerException);
            }
            return result;
        }

        public static byte[] ResizeBuffer(byte[] buffer, int length) {
            if(buffer == null || buffer.Length == length)
                return buffer;
            if(buffer.Length > length) {
                // Only leading zero bytes are stripped, so a longer buffer with a non-zero first
                // byte is returned unchanged.
                while(buffer.Length > 0 && buffer[0] == 0 && buffer.Length > length)
                    buffer = CryptoHelpers.NormalizeBigInt(buffer);
                return buffer;
            }
            ByteBuffer7 stream = new ByteBuffer7();
            // Left-pads with zeros: for length 4 and buffer {1,2}, two zeros are written, giving
            // {0,0,1,2}.
            while(stream.GetPosition() + buffer.Length < length)
                stream.WriteByte((byte)0);
            stream.WriteBuffer(buffer);
            return stream.ToArray();
        }
    }
}
