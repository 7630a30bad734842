/*
 * Builds EC and EdDSA key objects from a DER public key, SSH-style blobs and explicit values, and
 * writes ECDSA and EdDSA public keys in SSH string form. Each EC constructor sets CurveId and the
 * point or scalar fields and then calls ValidateEcKey. Curve names move between SSH names and OIDs
 * through EcKeyBase.NameToOid and OidToName.
 */
using System;

namespace App.Caching
{
        internal sealed class EcPublicKeyReader : EcKeyBase
        {
            public EcPublicKeyReader(byte[] data, string passphrase)
                : base()
            {
                DerReader reader = new DerReader(data);
                try
                {
                    reader.U();
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                DerReader innerReader = reader.d();
                // 1.2.840.10045.2.1 is the id-ecPublicKey algorithm OID; any other algorithm is
                // rejected.
                bool flag = !"1.2.840.10045.2.1".Equals(innerReader.kX());
                if (flag)
                {
                    throw new CryptoException(280, "Unknown EC public key format.");
                }
                string text = null;
                // With bit 16 set, the curve is given as explicit parameters and matched back to a
                // known curve id. Otherwise the next item is read as the curve OID.
                bool flag2 = (innerReader.kS() & 16) == 16;
                if (flag2)
                {
                    EcDomainParams parameters = EcBase.G(innerReader.kk());
                    text = EcCurveNames.X(EcKeyBase.GetCurveId(parameters));
                }
                else
                {
                    text = innerReader.kX();
                }
                // The point is decoded against the curve text before CurveId is set, and both are
                // derived from the same text.
                this.LoadPoint(reader.kg(), text);
                this.CurveId = EcCurveNames.Y(text);
                this.ValidateEcKey(passphrase);
            }
        }
        internal sealed class EcSshKeyReader : EcKeyBase
        {
            public EcSshKeyReader(SshReader blob, string passphrase)
                : base()
            {
                string name = null;
                try
                {
                    // An SSH name such as nistp256 becomes its OID. An unlisted name yields null,
                    // which is then passed on to EcCurveNames.Y.
                    name = EcKeyBase.NameToOid(blob.cc());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.CurveId = EcCurveNames.Y(name);
                try
                {
                    this.LoadPoint(blob.cV(), name);
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateEcKey(passphrase);
            }
            /// <summary>
            /// Does nothing if either argument is null. For nistp256 it writes ecdsa-sha2-nistp256,
            /// then nistp256, then the encoded point. If OidToName finds no name, C# concatenation
            /// with null gives just ecdsa-sha2-.
            /// </summary>
            public static void WriteEcdsaSshKey(SshSignature signature, SshReader writer)
            {
                bool flag = signature == null || writer == null;
                if (!flag)
                {
                    int num = EcKeyBase.GetCurveId(signature.WE());
                    string text = EcKeyBase.OidToName(EcCurveNames.X(num));
                    writer.kr("ecdsa-sha2-" + text);
                    writer.kr(text);
                    writer.kS(EcKeyBase.EncodeSignature(EcKeyBase.ToUnsignedBytes(signature.Wp().WB()), EcKeyBase.ToUnsignedBytes(signature.Wp().WL()), num));
                }
            }
        }
        internal sealed class EcOpenSshPublicKey : EcKeyBase
        {
            public EcOpenSshPublicKey(byte[] data, string passphrase)
                : base()
            {
                string name = null;
                SshReader sshReader = null;
                try
                {
                    sshReader = new SshReader(data);
                    sshReader.Z();
                    sshReader.Z();
                    name = EcKeyBase.NameToOid(sshReader.cc());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.CurveId = EcCurveNames.Y(name);
                try
                {
                    // Only the private scalar is read, so ValidateEcKey builds a private object
                    // with null coordinates and no public object.
                    this.PrivateD = new BigInteger(1, sshReader.cP());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateEcKey(passphrase);
            }
        }
    internal sealed class EdDsaSshKey : EdDsaBase
    {
        /// <summary>
        /// Defaults to 3, which WriteSshPublicKey maps to ssh-ed25519.
        /// </summary>
        public EdDsaSshKey(SshReader blob, string passphrase)
            : this(blob, 3, passphrase)
        {
        }
        public EdDsaSshKey(SshReader blob, int measure, string passphrase) : base(measure, blob.cV(), null, "", passphrase)
        {
        }
        public static void WriteSshPublicKey(EdDsaKeyInfo keyInfo, SshReader writer)
        {
            bool flag = keyInfo == null || writer == null;
            if (!flag)
            {
                // Only 3 writes ssh-ed25519; every other value writes ssh-ed448.
                writer.kr((keyInfo.cxg == 3) ? "ssh-ed25519" : "ssh-ed448");
                writer.kS(keyInfo.n);
            }
        }
    }
        internal sealed class EcParametersKey : EcKeyBase
        {
            /// <summary>
            /// point must not be null because its coordinates are read at once. A null value gives
            /// a public-only key.
            /// </summary>
            public EcParametersKey(string curveName, EcPoint point, BigInteger value, string passphrase)
                : base()
            {
                this.CurveId = EcCurveNames.Y(curveName);
                this.PointX = point.WB();
                this.PointY = point.WL();
                this.PrivateD = value;
                this.ValidateEcKey(passphrase);
            }
        }
}
