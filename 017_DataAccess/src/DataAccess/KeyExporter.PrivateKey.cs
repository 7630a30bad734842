using System;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
        /// <summary>
        /// Parses armored key text into keyBlob. Text that does not match raises 271; a bad
        /// passphrase or damaged body raises 271 or 280 from the steps below.
        /// </summary>
        public static void LoadPrivateKey(KeyBlob keyBlob, string keyText, string passphrase)
        {
            object match = Provider.Match(keyText);

            // The match must be exhausted for the text to count as a well-formed key.
            if ((match as MatchCursor).IsExhausted() != true)
                throw new AppException(271, DaemonDataSourceFactory.ResolveName('ü', 5, 1485175289, typeof(MelmeTro.Formatters.rsubstring)));

            object encryption = (match as MatchCursor).GetGroupValue(7);
            object publicText = (match as MatchCursor).GetGroupValue(10);
            object privateText = (match as MatchCursor).GetGroupValue(12);
            // The private section is base64-decoded, unpacked, then decrypted with the passphrase
            // and the cipher named in group 7; the public section is only decoded and unpacked.
            ByteBuffer3 privateData = new ByteBuffer3(Decrypt(Unpack(StringDecoder.FromBase64(privateText as string)), passphrase, encryption as string));
            ByteBuffer3 publicData = new ByteBuffer3(Unpack(StringDecoder.FromBase64(publicText as string)));

            string keyType;
            try
            {
                // The key type name is the first text field of the public data; a read failure
                // here is reported as an unpack failure and keeps the inner exception.
                keyType = publicData.ReadText();
            }
            catch (AppException ex)
            {
                throw new AppException(ex, 271, "DecryptionFailed: unable to unpack b64 privkey");
            }

            if (StringDecoder.EqualsIgnoreCase(keyType, "RSA"))
            {
                keyBlob.KeyType = 1;
                try
                {
                    // Field order is fixed by the blob layout: public data gives exponent then
                    // modulus, private data gives D, P, Q, InverseQ. DP and DQ are never read and
                    // stay at their reset values.
                    keyBlob.RsaParameters.Exponent = publicData.ReadPrefixedBytes();
                    keyBlob.RsaParameters.Modulus = publicData.ReadPrefixedBytes();
                    keyBlob.RsaParameters.D = privateData.ReadPrefixedBytes();
                    keyBlob.RsaParameters.P = privateData.ReadPrefixedBytes();
                    keyBlob.RsaParameters.Q = privateData.ReadPrefixedBytes();
                    keyBlob.RsaParameters.InverseQ = privateData.ReadPrefixedBytes();
                }
                catch (Exception)
                {
                    throw new AppException(280, "DecryptionFailed: RSA key type mis-match (private.pem) or corrupted privkey");
                }
                return;
            }

            if (StringDecoder.EqualsIgnoreCase(keyType, "DSA"))
            {
                keyBlob.KeyType = 2;
                try
                {
                    keyBlob.DsaParameters.P = publicData.ReadPrefixedBytes();
                    keyBlob.DsaParameters.Q = publicData.ReadPrefixedBytes();
                    keyBlob.DsaParameters.G = publicData.ReadPrefixedBytes();
                    keyBlob.DsaParameters.Y = publicData.ReadPrefixedBytes();
                    keyBlob.DsaParameters.X = privateData.ReadPrefixedBytes();
                }
                catch (Exception)
                {
                    throw new AppException(280, "DecryptionFailed: DSA key type mis-match (private.pem) or corrupted privkey");
                }
                return;
            }

            // SSH2 keys keep both blobs opaque; Format records 3 for RSA and 4 for DSA so later
            // code can interpret them.
            if (StringDecoder.EqualsIgnoreCase(keyType, "SSH2-RSA") || StringDecoder.EqualsIgnoreCase(keyType, "SSH2-DSA"))
            {
                keyBlob.KeyType = 4;
                byte[] privateBlob;
                byte[] publicBlob;
                try
                {
                    privateBlob = privateData.ReadPrefixedBytes();
                    publicBlob = publicData.ReadPrefixedBytes();
                }
                catch (Exception)
                {
                    // This message names DSA for the SSH2-RSA case as well.
                    throw new AppException(280, "DecryptionFailed: DSA key type mis-match (private.pem) or corrupted privkey");
                }

                keyBlob.PrivateKey.Position = StringDecoder.EqualsIgnoreCase(keyType, "SSH2-RSA") ? 3 : 4;
                keyBlob.PrivateKey.Checksum = publicBlob;
                keyBlob.PrivateKey.Signature = privateBlob;
                return;
            }

            // Any type name not matched by now must be one of the three elliptic-curve names,
            // otherwise 271 is raised.
            if (!StringDecoder.EqualsIgnoreCase(keyType, "ECDSA-256")
                && !StringDecoder.EqualsIgnoreCase(keyType, "ECDSA-384")
                && !StringDecoder.EqualsIgnoreCase(keyType, TDS.Core.TDS_Token.DecodeCachedString(typeof(PlainPump), 7, 1094140820)))
                throw new AppException(271, MelmeTro.core.ConnectionOption.DecodeString(7, 1116060679, 7));

            keyBlob.KeyType = 3;
            try
            {
                // The curve name inside the public data is resolved through its alias before it is
                // mapped to a curve id and used to split the encoded point into X and Y.
                object curveName = DbSessionWrapper.ResolveAlias(publicData.ReadText());
                keyBlob.PublicKey.Position = NCryptKeyStore.AlgorithmNameToId((string)curveName);
                object point = DbSessionWrapper.ParseKeyPair(publicData.ReadPrefixedBytes(), curveName as string);
                keyBlob.PublicKey.Trailer = (point as KeyPair).GetFirst().GetBytes();
                keyBlob.PublicKey.Digest = (point as KeyPair).GetSecond().GetBytes();
                keyBlob.PublicKey.Header = privateData.ReadPrefixedBytes();
            }
            catch (Exception)
            {
                throw new AppException(280, "DecryptionFailed: ECC key type mis-match (private.pem) or corrupted privkey");
            }
        }
	}
}
