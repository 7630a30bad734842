/*
 * Computes an XML signature value from SignedInfo text. The text is first canonicalized through a
 * SignedInfoBuilder. One of RSA, DSA or HMAC is chosen from the internal signature-method name,
 * and the canonical text's UTF-8 bytes are signed. The result is written Base64-encoded into the
 * caller's buffer. An unsupported method name throws code 602 before any signing happens.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Calculates the signature value.
    /// </summary>
    internal sealed class SignatureValueCalculator : XmlAlgorithmMapper
    {
        /// <summary>
        /// Invalid signing algorithm.
        /// </summary>
        private const int InvalidAlgorithm = -1;
        /// <summary>
        /// RSA signing algorithm.
        /// </summary>
        private const int RsaAlgorithm = 0;
        /// <summary>
        /// DSA signing algorithm.
        /// </summary>
        private const int DsaAlgorithm = 1;
        /// <summary>
        /// HMAC signing algorithm.
        /// </summary>
        private const int HmacAlgorithm = 2;

        /// <summary>
        /// Creates a signature value by using the specified material.
        /// </summary>
        /// <param name="signedInfo">string from which to create signature value.</param>
        /// <param name="prefix">Namespace prefix.</param>
        /// <param name="includeNamespace">Include namespace declaration.</param>
        /// <param name="allNamespaces">All element namespaces.</param>
        /// <param name="signatureMethod">Signature method.</param>
        /// <param name="certificate">Object for signing process.</param>
        /// <param name="macKey">Key for HMAC signing.</param>
        /// <param name="signatureValue">Stores the signature value.</param>
        public void CalculateSignatureValue(string signedInfo, string prefix, bool includeNamespace, bool allNamespaces, string signatureMethod, CertificateHolder certificate, BinaryBuffer macKey, ByteBuffer2 signatureValue)
        {
            // All three signer objects are created up front; only the one matching the chosen
            // algorithm is configured and used.
            ByteBuffer2 canonicalized = new ByteBuffer2();
            RsaCipher rsa = new RsaCipher(null, new object());
            DsaSigner dsa = new DsaSigner(null, new object());
            RawSignatureComputer mac = new RawSignatureComputer(null, new object());
            SignedInfoBuilder builder = new SignedInfoBuilder();
            // Starts at -1 and becomes 0 for RSA, 1 for DSA or 2 for HMAC, the same values as
            // RsaAlgorithm, DsaAlgorithm and HmacAlgorithm.
            int algorithm = -1;

            this.TraceDebug("Starting to calculate signature value.");
            this.TraceDebug(this.FormatWithArg("Signature method: {0}", signatureMethod));

            // The builder shares this object's tracer and receives the prefix and namespace flags.
            // Its output replaces the caller's signedInfo as the text that gets signed.
            builder.SetTracer(this.GetTracer());
            builder.B(prefix, "SignedInfo", includeNamespace, allNamespaces, "");
            builder.j(signedInfo, true);

            canonicalized.SetText(builder.H());

            // Both RSA names lead to the RSA path and differ only in the hash index given to the
            // cipher: 2 for RsaSha256Name, 0 for RsaSha1Name.
            if (XmlAlgorithmMapper.MatchesPattern(signatureMethod, RsaSha256Name))
            {
                rsa.SetHashAlgorithmIndex(2);
                algorithm = 0;
            }
            else if (XmlAlgorithmMapper.MatchesPattern(signatureMethod, RsaSha1Name))
            {
                rsa.SetHashAlgorithmIndex(0);
                algorithm = 0;
            }
            else if (XmlAlgorithmMapper.MatchesPattern(signatureMethod, DsaSha1Name))
            {
                dsa.SetKeySize(0);
                algorithm = 1;
            }
            else if (XmlAlgorithmMapper.MatchesPattern(signatureMethod, HmacSha1Name))
            {
                algorithm = 2;
            }
            else
                throw new CodedException(602, this.FormatWithArg("Signature algorithm '{0}' is not supported.", signatureMethod));

            // The canonical text, not the original signedInfo, is what gets signed.
            byte[] data = StringUtil2.GetUtf8Bytes(canonicalized.GetText());

            if (algorithm == 0)
            {
                // RSA and DSA both take their key from the certificate; macKey is not used on
                // these paths.
                rsa.SetEncryptionCertificate(certificate);
                rsa.SetInputData(data);
                rsa.Sign();
                signatureValue.SetText(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(rsa.GetSignatureBytes(), false)));
            }
            else if (algorithm == 1)
            {
                dsa.SetKey(certificate);
                dsa.SetStreamBytes(data);
                dsa.Sign();
                signatureValue.SetText(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(dsa.GetSignatureBytes(), false)));
            }
            else if (algorithm == 2)
            {
                mac.A(false);
                mac.M(11);
                mac.x(data);

                // A key is handed to the HMAC object only when macKey holds bytes; an empty macKey
                // is skipped.
                if (macKey.CountBytes() > 0)
                {
                    mac.p(macKey.ToArray());
                }

                mac.O();
                signatureValue.SetText(StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(mac.i(), false)));
            }

            // signatureValue is overwritten on every supported path, so it never keeps an earlier
            // value.
            this.TraceDebug(this.FormatWithArg("Signature value: {0}", signatureValue.GetText()));
        }
    }
}
