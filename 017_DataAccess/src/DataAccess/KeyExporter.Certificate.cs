/*
 * Builds and signs a certificate object from a raw key. The key's runtime type, and for
 * CipherTransform2 its Position, choose a key type string and a signature algorithm. The serial
 * number, issuer and subject names, validity window, public key info and any extensions are then
 * filled in, and the serialized content is signed. With no issuer, the given key signs and the
 * subject name is also used as the issuer name; otherwise the issuer's own key, chosen by its key
 * type, signs. The keyType string set at the top drives every later branch, so the two stages must
 * stay in step.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed partial class KeyExporter
    {
        /// <summary>
        /// Returns the finished SignerKey with its signature value set. Throws AppException when a
        /// CipherTransform2 lacks the fields its branch needs, or when the issuer's key type is 3
        /// or 4.
        /// </summary>
        public static SignerKey ExportKey(object key, string subjectName, int serialNumber, int startOffset, int validity, ConnectionDescriptor issuer, ItemList extensions, string algorithm)
        {
            // These defaults stay only when key is neither DSAParameters nor CipherTransform2.
            // Only in that case is the caller's algorithm name kept, after normalising; the DSA
            // and CipherTransform2 paths replace it.
            string keyType = ResponseParser.DecodeStringFromTable(7, 851920406, 'f');
            string signatureAlgorithm = NormalizeAlgorithmName(algorithm);
            if (key is DSAParameters)
            {
                keyType = MelmeTro.core.MIMEPart.DecodeString(null, 0, 'u', 278923185);
                signatureAlgorithm = nsoftware.IPWorks.ECertMgr.DecodeString(validity, 0, 675233640);
            }
            else if (key is CipherTransform2)
            {
                // Position 3 and 4 each select their own key type and signature algorithm strings.
                // Any other Position selects a third key type and derives the hash name from
                // Position itself.
                if (((CipherTransform2)key).Position == 3)
                {
                    keyType = MelmeTro.core.ConnectionOption.DecodeString(validity, 1116069088, 1);
                    signatureAlgorithm = MelmeTro.core.ConnectionOption.DecodeString(8, 1116069097, 8);
                }
                else if (((CipherTransform2)key).Position == 4)
                {
                    keyType = MelmeTro.Formatters.toitalic.DecodeString(991498678, '"', 2);
                    signatureAlgorithm = MelmeTro.Formatters.toitalic.DecodeString(991498674, '¯', 6);
                }
                else
                {
                    keyType = ReturnValueCommand.DecodeTableEntry(1079439707, 3, 8, 13L);
                    signatureAlgorithm = GetHashNameBySize(((CipherTransform2)key).Position);
                }
            }

            DataRowWriter version = new DataRowWriter();
            version.Value = 2;
            SignerKey certificate = new SignerKey();
            certificate.Content.Version.Inner = version;
            // The serial number is converted to bytes and wrapped as a BigNumber with sign
            // argument 1, so the stored buffer is the BigNumber's own byte form rather than the
            // raw Int32 bytes.
            certificate.Content.SerialNumber.Buffer = new BigNumber(1, StringDecoder.Int32ToBytes(serialNumber)).ToByteArray();
            // A null issuer means the certificate is self-signed: the issuer name equals the
            // subject name, and the signing stage below uses key itself.
            if (issuer == null)
            {
                certificate.Content.Issuer.Name = ParseRecord(subjectName);
            }
            else
            {
                certificate.Content.Issuer.Name = ParseRecord(issuer.GetSubjectName());
            }

            // notBefore is the current UTC stamp shifted by startOffset. notAfter reads the clock
            // a second time, applies startOffset and then validity, so with startOffset 0 and
            // validity 30 it lands 30 offset units after that second read.
            TokenBlock notBefore = certificate.Content.Validity.NotBefore;
            DateTime now = ChannelRouter.GetUtcStamp(343, 'ě');
            notBefore.Cookie = FormatTimestamp(DateOffsetCommand.AddOffset(ref now, startOffset, 364, 'Ĵ'));
            TokenBlock notAfter = certificate.Content.Validity.NotAfter;
            DateTime start = ChannelRouter.GetUtcStamp(347, 'ė');
            start = DateOffsetCommand.AddOffset(ref start, startOffset, 11, 'S');
            notAfter.Cookie = FormatTimestamp(DateOffsetCommand.AddOffset(ref start, validity, 346, 'Ă'));

            certificate.Content.Subject.Name = ParseRecord(subjectName);
            byte[] encoded = null;
            if (SmpSessionTable.KeysEqual<string, string>(keyType, ResponseParser.DecodeStringFromTable(0, 851920401, 'Æ'), 'Ͳ', '̜'))
            {
                RSAParameters rsa = (RSAParameters)key;
                // Padding works on an unboxed copy of the struct, so the result is boxed back into
                // key. The signing stage casts key again and would otherwise sign with the
                // unpadded values.
                PadRsaParameters(ref rsa);
                key = rsa;
                RelayStage publicKey = new RelayStage();
                publicKey.Second.Buffer = rsa.Exponent;
                publicKey.First.Buffer = rsa.Modulus;
                encoded = publicKey.GetBytes();
                // The public key bytes are copied one place in, into an array one byte longer,
                // leaving the leading byte zero: the unused-bits count that a DER bit string
                // starts with. The same layout is used in each key branch and for the signature
                // value.
                byte[] bits = new byte[encoded.Length + 1];
                TimeHelper.CopyBlock(encoded, 0, bits, 1, encoded.Length);
                certificate.Content.PublicKeyInfo.Prefix.Identifier.Title = ResponseParser.DecodeStringFromTable(0, 851920401, 'Ê');
                certificate.Content.PublicKeyInfo.PublicKey.Buffer = bits;
                certificate.Content.PublicKeyInfo.Fallback = publicKey;
                certificate.Content.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Ò', 278923185), '\u0005', 'k'))
            {
                DSAParameters dsa = (DSAParameters)key;
                // This uses the same reboxing as the RSA branch. P, Q and G go into the algorithm
                // parameters, and only Y becomes the public key.
                PadDsaParameters(ref dsa);
                key = dsa;
                ReadCommandStage parameters = new ReadCommandStage();
                parameters.Footer.Buffer = dsa.G;
                parameters.Header.Buffer = dsa.P;
                parameters.Body.Buffer = dsa.Q;
                ShortMessage publicKey = new ShortMessage();
                publicKey.Buffer = dsa.Y;
                encoded = publicKey.GetBytes();
                byte[] bits = new byte[encoded.Length + 1];
                TimeHelper.CopyBlock(encoded, 0, bits, 1, encoded.Length);
                certificate.Content.PublicKeyInfo.Prefix.Identifier.Title = MelmeTro.core.MIMEPart.DecodeString(null, 5, 'é', 278923188);
                certificate.Content.PublicKeyInfo.PublicKey.Buffer = bits;
                certificate.Content.PublicKeyInfo.Fallback = publicKey;
                certificate.Content.PublicKeyInfo.Prefix.Parameters = parameters;
                certificate.Content.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(keyType, ReturnValueCommand.DecodeTableEntry(1079439703, 5, 4, 9L), 'Ƹ', 'ǖ'))
            {
                CipherTransform2 ecKey = (CipherTransform2)key;
                // The public point is computed from Trailer, Digest and Position, so both byte
                // fields must be set. Position also picks the curve name and the hash name below.
                if (ecKey.Trailer == null || ecKey.Digest == null)
                {
                    throw new AppException(ReturnValueCommand.DecodeTableEntry(1079439685, 21, 2, 10L));
                }
                byte[] point = DbSessionWrapper.ModularExponentiate(ecKey.Trailer, ecKey.Digest, ecKey.Position);
                ByteBlock publicKey = new ByteBlock(point);
                byte[] bits = new byte[point.Length + 1];
                TimeHelper.CopyBlock(point, 0, bits, 1, point.Length);
                certificate.Content.PublicKeyInfo.Prefix.Identifier.Title = ReturnValueCommand.DecodeTableEntry(1079439703, 26, 4, 6L);
                certificate.Content.PublicKeyInfo.PublicKey.Buffer = bits;
                certificate.Content.PublicKeyInfo.Fallback = publicKey;
                TextBlock curve = new TextBlock();
                curve.Title = NCryptKeyStore.IdToAlgorithmName(ecKey.Position);
                signatureAlgorithm = GetHashNameBySize(ecKey.Position);
                certificate.Content.PublicKeyInfo.Prefix.Parameters = curve;
                certificate.Content.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.ConnectionOption.DecodeString(0, 1116069097, 8), 'r', '\u001C')
                || SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.Formatters.toitalic.DecodeString(991498676, '\u009D', 0), 'ʶ', '˘'))
            {
                // Either of two key types reaches here. Checksum is used directly as the public
                // key, and the parameters are switched off rather than filled.
                CipherTransform2 edKey = (CipherTransform2)key;
                if (edKey.Checksum == null || edKey.Signature == null)
                {
                    throw new AppException(DaemonDataSourceFactory.ResolveName('J', 4, 1485165406, typeof(nsoftware.IPWorks.DefaultESysLogEvents)));
                }
                ByteBlock publicKey = new ByteBlock(edKey.Checksum);
                byte[] bits = new byte[edKey.Checksum.Length + 1];
                TimeHelper.CopyBlock(edKey.Checksum, 0, bits, 1, edKey.Checksum.Length);
                certificate.Content.PublicKeyInfo.Prefix.Identifier.Title = keyType;
                certificate.Content.PublicKeyInfo.PublicKey.Buffer = bits;
                certificate.Content.PublicKeyInfo.Fallback = publicKey;
                certificate.Content.PublicKeyInfo.Prefix.Parameters.Active = false;
                certificate.Content.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
            }

            // Extensions are written only when the list has items. Each one becomes an identifier,
            // a value and, when enabled, a critical flag holding byte 255, the DER encoding of
            // TRUE; disabled entries leave the flag inactive.
            if (extensions != null && extensions.CountItems() > 0)
            {
                certificate.Content.Extensions.Active = true;
                ValueBuilder builder = new ValueBuilder();
                // Each item is cast to MaskedTextSettings, so an item of any other type throws
                // InvalidCastException.
                for (int index = 0; index < extensions.CountItems(); index++)
                {
                    MaskedTextSettings extension = (MaskedTextSettings)extensions.GetValueAt(index);
                    string identifier = (string)extension.GetOsMajorVersion();
                    DataRow2 row = new DataRow2();
                    row.Identifier.Title = identifier;
                    row.Value.Buffer = extension.GetData();
                    if (extension.IsEnabled5())
                    {
                        row.Critical.Active = true;
                        row.Critical.Buffer = new byte[] { 255 };
                    }
                    else
                    {
                        row.Critical.Active = false;
                    }
                    builder.AddChild(row);
                }
                certificate.Content.Extensions.Buffer = builder.GetBytes();
            }

            // In the self-signed case, the subject's own key signs the serialized content. The
            // algorithm chosen in the first stage is also written to the outer signature algorithm
            // field.
            if (issuer == null)
            {
                if (SmpSessionTable.KeysEqual<string, string>(keyType, ResponseParser.DecodeStringFromTable(3, 851920402, '\u008A'), 'ʬ', '˂'))
                {
                    certificate.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
                    RSAParameters rsa = (RSAParameters)key;
                    encoded = CryptoHelpers.SignDataWithKey(rsa, certificate.Content.GetBytes(), GetRsaHashName(signatureAlgorithm));
                }
                else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.MIMEPart.DecodeString(null, 4, 'á', 278923189), '̔', 'ͺ'))
                {
                    certificate.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
                    DSAParameters dsa = (DSAParameters)key;
                    // The signature comes back as two values run together. The first 20 bytes and
                    // the next 20 bytes are wrapped as a pair, which assumes at least 40 bytes.
                    byte[] signature = CryptoHelpers.SignDataWithKey(dsa, certificate.Content.GetBytes(), ReturnValueCommand.DecodeTableEntry(1079448483, 12, 0, 3L));
                    RelayStage pair = new RelayStage();
                    pair.First.Buffer = StringDecoder.SliceBytes(signature, 0, 20);
                    pair.Second.Buffer = StringDecoder.SliceBytes(signature, 20, 20);
                    encoded = pair.GetBytes();
                }
                else if (SmpSessionTable.KeysEqual<string, string>(keyType, ReturnValueCommand.DecodeTableEntry(1079439700, 4, 7, 14L), '̔', 'ͺ'))
                {
                    certificate.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
                    CipherTransform2 ecKey = (CipherTransform2)key;
                    byte[] signature = CryptoHelpers.SignDataWithKey(ecKey, certificate.Content.GetBytes(), GetEcdsaHashName(signatureAlgorithm));
                    RelayStage pair = new RelayStage();
                    // This output is halved rather than cut at fixed offsets, so a 64-byte
                    // signature gives two 32-byte values.
                    pair.First.Buffer = StringDecoder.SliceBytes(signature, 0, signature.Length / 2);
                    pair.Second.Buffer = StringDecoder.SliceBytes(signature, signature.Length / 2, signature.Length / 2);
                    encoded = pair.GetBytes();
                }
                else if (SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.core.ConnectionOption.DecodeString(11, 1116069097, 8), '̿', '͑')
                    || SmpSessionTable.KeysEqual<string, string>(keyType, MelmeTro.Formatters.toitalic.DecodeString(991498677, 'å', 1), '̗', '\u0379'))
                {
                    certificate.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
                    // For this key type the signature parameters are deactivated, and no hash name
                    // is passed to the signer.
                    certificate.SignatureAlgorithm.Parameters.SetActive(false);
                    CipherTransform2 edKey = (CipherTransform2)key;
                    encoded = CryptoHelpers.SignDataWithKey(edKey, certificate.Content.GetBytes(), null);
                }
            }
            else if (issuer.GetKeyType() == 1)
            {
                certificate.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
                RSAParameters issuerKey = (RSAParameters)CreateKeyObject(issuer);
                encoded = CryptoHelpers.SignDataWithKey(issuerKey, certificate.Content.GetBytes(), GetRsaHashName(signatureAlgorithm));
            }
            else if (issuer.GetKeyType() == 2)
            {
                certificate.SignatureAlgorithm.Identifier.Title = signatureAlgorithm;
                DSAParameters issuerKey = (DSAParameters)BuildDsaWrapper(issuer);
                byte[] signature = CryptoHelpers.SignDataWithKey(issuerKey, certificate.Content.GetBytes(), ReturnValueCommand.DecodeTableEntry(1079448487, 2, 4, 0L));
                RelayStage pair = new RelayStage();
                pair.First.Buffer = StringDecoder.SliceBytes(signature, 0, 20);
                pair.Second.Buffer = StringDecoder.SliceBytes(signature, 20, 20);
                encoded = pair.GetBytes();
            }
            else if (issuer.GetKeyType() == 3)
            {
                throw new AppException(DaemonDataSourceFactory.ResolveName('4', 6, 1485168926, typeof(UploadSession)));
            }
            else if (issuer.GetKeyType() == 4)
            {
                throw new AppException(nsoftware.IPWorks.ECertMgr.DecodeString(startOffset, 0, 675247257));
            }

            // encoded holds the signature bytes from whichever signing branch ran. It gets the
            // same leading zero byte as the public key before becoming the signature value.
            byte[] signatureValue = new byte[encoded.Length + 1];
            TimeHelper.CopyBlock(encoded, 0, signatureValue, 1, encoded.Length);
            certificate.SignatureValue.Buffer = signatureValue;
            return certificate;
        }
    }
}
