using System;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static void LoadKeyParameters(KeyBlob keyBlob, SessionBase2 source)
        {
            // Clears earlier contents first, so only the fields set for this source's version
            // remain; a version outside 1 to 4 leaves the blob reset with nothing filled.
            keyBlob.Reset();

            // Version chooses both the concrete source type to cast to and the KeyType written,
            // matching the codes used by LoadPrivateKey: 1 RSA, 2 DSA, 3 elliptic curve, 4 raw SSH
            // blobs.
            if (source.Version == 1)
            {
                ConnectionSession2 rsaSource = (ConnectionSession2)source;

                keyBlob.KeyType = 1;
                // Each field is copied only when present, so a missing part keeps its reset value
                // instead of failing.
                if (rsaSource.Salt != null)
                    keyBlob.RsaParameters.Exponent = rsaSource.Salt.GetBytes();

                if (rsaSource.Key != null)
                    keyBlob.RsaParameters.Modulus = rsaSource.Key.GetBytes();

                if (rsaSource.Tag != null)
                    keyBlob.RsaParameters.P = rsaSource.Tag.GetBytes();

                if (rsaSource.Token != null)
                    keyBlob.RsaParameters.Q = rsaSource.Token.GetBytes();

                if (rsaSource.Digest != null)
                    keyBlob.RsaParameters.DP = rsaSource.Digest.GetBytes();

                if (rsaSource.Signature != null)
                    keyBlob.RsaParameters.DQ = rsaSource.Signature.GetBytes();

                if (rsaSource.Checksum != null)
                    keyBlob.RsaParameters.InverseQ = rsaSource.Checksum.GetBytes();

                if (rsaSource.Nonce != null)
                    keyBlob.RsaParameters.D = rsaSource.Nonce.GetBytes();
                return;
            }

            if (source.Version == 2)
            {
                // The source member names do not match the DSA fields they fill; the pairing below
                // (InverseQ to Q, D to G, Exponent to Y, Q to X) is the mapping to keep.
                KeyComponentsBase dsaSource = (KeyComponentsBase)source;

                keyBlob.KeyType = 2;
                if (dsaSource.P != null)
                    keyBlob.DsaParameters.P = dsaSource.P.GetBytes();

                if (dsaSource.InverseQ != null)
                    keyBlob.DsaParameters.Q = dsaSource.InverseQ.GetBytes();

                if (dsaSource.D != null)
                    keyBlob.DsaParameters.G = dsaSource.D.GetBytes();

                if (dsaSource.Exponent != null)
                    keyBlob.DsaParameters.Y = dsaSource.Exponent.GetBytes();

                if (dsaSource.Q != null)
                    keyBlob.DsaParameters.X = dsaSource.Q.GetBytes();
                return;
            }

            if (source.Version == 3)
            {
                DbSessionWrapper eccSource = (DbSessionWrapper)source;

                // Within this branch Version is always 3, so this writes the same code as the
                // elliptic-curve path in LoadPrivateKey.
                keyBlob.KeyType = eccSource.Version;
                if (eccSource.HeaderKey != null)
                    keyBlob.PublicKey.Trailer = eccSource.HeaderKey.GetBytes();

                if (eccSource.BodyKey != null)
                    keyBlob.PublicKey.Digest = eccSource.BodyKey.GetBytes();

                if (eccSource.MetaKey != null)
                    keyBlob.PublicKey.Header = eccSource.MetaKey.GetBytes();

                keyBlob.PublicKey.Position = eccSource.EntryIndex;
                return;
            }

            if (source.Version == 4)
            {
                MessagePart part = (MessagePart)source;

                keyBlob.KeyType = part.Version;
                keyBlob.PrivateKey.Position = part.Kind;

                // Presence is tested through GetFooter and GetHeader, but the copied values come
                // from Payload and Data.
                if (part.GetFooter() != null)
                    keyBlob.PrivateKey.Checksum = part.Payload;

                if (part.GetHeader() != null)
                    keyBlob.PrivateKey.Signature = part.Data;
            }
        }
	}
}
