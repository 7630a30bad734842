/*
 * Builds and checks DSA, EdDSA and EC key objects from their numeric parts, and holds the EC
 * helpers that decode points, resolve curve parameters and map curve names to OIDs. Readers fill
 * the public BigInteger fields first and then call ValidateDsaKey or ValidateEcKey. Those methods
 * reject incomplete data and turn the fields into public and private key objects stored in the
 * inherited u and v. Every error raised here is a CryptoException with code 280. The EC static
 * helpers are shared by the reader classes, which pass curve names or OIDs through NameToOid,
 * DecodePublicPoint and GetCurveParameters before validation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
namespace App.Caching
{
        /// <summary>
        /// DSA keys are held as separate fields for p, q, g and the public and private values; all
        /// start null so ValidateDsaKey can tell which parts a reader supplied.
        /// </summary>
        internal class DsaKeyBase : AsymmetricKeyBase
        {
            public BigInteger PrivateValue = null;
            public BigInteger PrimeP = null;
            public BigInteger PrimeQ = null;
            public BigInteger BaseG = null;
            public BigInteger PublicValue = null;
            public DsaKeyBase()
            {
                // Each key family here stores a different constant in K: 1 for RSA, 2 for DSA and
                // 3 for EC.
                base.K = 2;
            }
            /// <summary>
            /// Must run after the fields are set, and readers call it last in their constructors.
            /// It requires p, q and g and at least one of the two values, then builds a public spec
            /// when the public value exists and a private spec when the private value exists, so a
            /// private-only input yields both.
            /// </summary>
            public void ValidateDsaKey(string passphrase)
            {
                string str;
                bool flag = this.PrimeP == null || this.PrimeQ == null || this.BaseG == null;
                if (flag)
                {
                    str = "DSA key data is missing one or more parameters.";
                    throw new CryptoException(280, str);
                }
                flag = (this.PublicValue == null && this.PrivateValue == null);
                if (flag)
                {
                    str = "DSA key data contained no public or private values.";
                    throw new CryptoException(280, str);
                }
                flag = (this.PublicValue == null);
                if (flag)
                {
                    // With only the private value present, the public value is derived here from
                    // g, the private value and p, so a public spec is built below whenever the
                    // checks above pass.
                    this.PublicValue = this.BaseG.X(this.PrivateValue, this.PrimeP);
                }
                try
                {
                    KeyProcessor processor = AsymmetricKeyBase.U("DSA", passphrase);
                    flag = !(this.PublicValue == null);
                    if (flag)
                    {
                        base.u = processor.mr(new DsaPublicKeySpec(this.PublicValue, this.PrimeP, this.PrimeQ, this.BaseG));
                    }
                    flag = !(this.PrivateValue == null);
                    if (flag)
                    {
                        base.v = processor.mI(new DsaPrivateKeySpec(this.PrivateValue, this.PrimeP, this.PrimeQ, this.BaseG));
                    }
                }
                catch (System.Exception)
                {
                    // Any exception raised in the try block is replaced by this single message, so
                    // the original cause is not passed on to the caller.
                    str = "Could not validate DSA key data.";
                    throw new CryptoException(280, str);
                }
            }
            public override int KeySize()
            {
                // Returns 0 when p is unset; otherwise the size comes from p alone.
                return (this.PrimeP == null) ? 0 : this.PrimeP.v();
            }
        }
        /// <summary>
        /// Parses an EdDSA key from a DER-style structure that carries an algorithm OID and a key
        /// element, and picks up an optional element from the trailing entries.
        /// </summary>
        internal sealed class EdDsaKeyReader : EdDsaBase
        {
            public EdDsaKeyReader(byte[] data, string passphrase)
            {
                DerReader reader = new DerReader(data);
                try
                {
                    // Failures of these first two reads are reported as an incorrect password, the
                    // only check in this constructor that uses that message.
                    reader.U();
                    reader.w();
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                // num stays -1 unless the OID matches. array must be found or the constructor
                // throws, while array2 may stay null.
                int num = -1;
                byte[] array = null;
                byte[] array2 = null;
                byte[] value = reader.kk();
                // The algorithm block is parsed only when bit value 16 is set in the result of
                // c(). Otherwise array stays null and the check below throws.
                bool flag = (reader.c() & 16) == 16;
                if (flag)
                {
                    DerReader innerReader = new DerReader(value);
                    string a = innerReader.kX();
                    bool flag2 = a == "1.3.101.112";
                    if (flag2)
                    {
                        num = 3;
                    }
                    else
                    {
                        bool flag3 = a == "1.3.101.113";
                        if (flag3)
                        {
                            num = 4;
                        }
                    }
                    // The next element is parsed with its own reader, and that reader's first
                    // value becomes array.
                    value = reader.kk();
                    innerReader = new DerReader(value);
                    array = innerReader.kk();
                    // Remaining elements are scanned to the end, and each later match overwrites
                    // array2, so the last qualifying element wins.
                    while (!reader.P())
                    {
                        value = reader.kk();
                        // An element is taken only if bit 32 is clear and bits 128 and 1 are both
                        // set. For example 129 (0x81) qualifies, while 161 (0xA1) is skipped
                        // because bit 32 is set.
                        bool flag5 = (reader.c() & 32) == 32;
                        if (!flag5)
                        {
                            bool flag6 = (reader.c() & 129) == 129;
                            if (flag6)
                            {
                                array2 = value;
                            }
                        }
                    }
                }
                bool flag7 = array == null;
                if (flag7)
                {
                    throw new CryptoException(280, "Unknown ASN.1 format for EdDSA key.");
                }
                // The curve choice, the optional element and the key bytes go into the inherited
                // d, X and f before Y is called with the passphrase.
                this.d = num;
                this.X = array2;
                this.f = array;
                this.a = "";
                this.Y(passphrase);
            }
        }
        /// <summary>
        /// EC keys keep the public point as two coordinates plus an optional private scalar, with
        /// CurveId at -1 until a reader resolves the curve.
        /// </summary>
        internal class EcKeyBase : AsymmetricKeyBase
        {
            public BigInteger PointX = null;
            public BigInteger PointY = null;
            public BigInteger PrivateD = null;
            public int CurveId = -1;
            public EcKeyBase()
                : base()
            {
                base.K = 3;
            }
            /// <summary>
            /// Requires a resolved curve and either both coordinates or the private scalar. A
            /// public object is built only when both coordinates exist, and the private object
            /// receives the coordinates even when they are null.
            /// </summary>
            public void ValidateEcKey(string passphrase)
            {
                bool flag = this.CurveId == -1;
                string str;
                if (flag)
                {
                    str = "EC key data contained no EC parameter.";
                    throw new CryptoException(280, str);
                }
                flag = ((this.PointX == null || this.PointY == null) && this.PrivateD == null);
                if (flag)
                {
                    str = "EC key data contained no public or private values.";
                    throw new CryptoException(280, str);
                }
                try
                {
                    // An unknown curve id makes GetCurveParameters throw, and the catch below
                    // turns that into the generic validation message.
                    string str2 = EcCurveNames.X(this.CurveId);
                    EcDomainParams parameters = EcKeyBase.GetCurveParameters(this.CurveId);
                    flag = (this.PointX != null && this.PointY != null);
                    if (flag)
                    {
                        this.u = new EcPublicKeyParams(this.PointX, this.PointY, parameters, str2);
                    }
                    flag = this.PrivateD != null;
                    if (flag)
                    {
                        base.v = new EcPrivateKeyParams(this.PrivateD, this.PointX, this.PointY, parameters, str2);
                    }
                }
                catch (System.Exception)
                {
                    str = "Could not validate EC key data.";
                    throw new CryptoException(280, str);
                }
            }
            /// <summary>
            /// Decodes the encoded point for the named curve and stores its two coordinates; badly
            /// formed input throws from DecodePublicPoint.
            /// </summary>
            protected internal void LoadPoint(byte[] encoded, string algorithmVariant)
            {
                EcPoint point = EcKeyBase.DecodePublicPoint(encoded, algorithmVariant);
                this.PointX = point.WB();
                this.PointY = point.WL();
            }
            public override int KeySize()
            {
                // The private scalar is preferred for the size, then the X coordinate, and the
                // result is 0 when neither is set.
                int result;
                bool flag = this.PrivateD != null;
                if (flag)
                {
                    result = this.PrivateD.v();
                }
                else
                {
                    bool flag2 = this.PointX != null;
                    if (flag2)
                    {
                        result = this.PointX.v();
                    }
                    else
                    {
                        result = 0;
                    }
                }
                return result;
            }
            /// <summary>
            /// Writes the value 4 followed by x and y. Each coordinate is first passed through
            /// EdDsaKeyInfo.J with the same per-curve number that DecodePublicPoint uses as the
            /// coordinate length.
            /// </summary>
            public static byte[] EncodeSignature(byte[] x, byte[] y, int curveId)
            {
                SignatureBuilder builder = new SignatureBuilder();
                builder.d(4);
                builder.J(EdDsaKeyInfo.J(x, EcCurveNames.G(curveId)));
                builder.J(EdDsaKeyInfo.J(y, EcCurveNames.G(curveId)));
                byte[] result = builder.R();
                return result;
            }
            /// <summary>
            /// Returns null for null input. Otherwise the input is first passed through
            /// CryptoHelper.F, and the curve named by algorithmVariant must give a non-negative
            /// length num.
            /// </summary>
            public static EcPoint DecodePublicPoint(byte[] encoded, string algorithmVariant)
            {
                EcPoint result;
                bool flag = encoded == null;
                if (flag)
                {
                    result = null;
                }
                else
                {
                    encoded = CryptoHelper.F(encoded);
                    int num = EcCurveNames.G(EcCurveNames.Y(algorithmVariant));
                    flag = (num < 0);
                    if (flag)
                    {
                        throw new CryptoException(280, "Error decoding key: unknown curve information.");
                    }
                    // The point must start with byte 4 and hold exactly two num-byte halves. With
                    // num 32 the input must be 65 bytes, and the coordinate calls below use the
                    // pairs (1, 32) and (33, 32); longer, shorter or differently prefixed input is
                    // rejected.
                    flag = (encoded[0] != 4 || encoded.Length != 2 * num + 1);
                    if (flag)
                    {
                        throw new CryptoException(280, "Error decoding key: invalid EC public key.");
                    }
                    result = new EcPoint(new BigInteger(1, PathUtil.a(encoded, 1, num)), new BigInteger(1, PathUtil.a(encoded, num + 1, num)));
                }
                return result;
            }
            /// <summary>
            /// Looks up the stored curve entry for the id and throws when none exists. Otherwise it
            /// builds a new curve and domain object from that entry's fields on each call.
            /// </summary>
            public static EcDomainParams GetCurveParameters(int curveId)
            {
                EcDomainParams result = null;
                EcCurveInfo bestNameFor = EcCurveInfo.H(curveId);
                bool flag = bestNameFor == null;
                if (flag)
                {
                    throw new CryptoException(280, "Error decoding key: unsupported EC curve.");
                }
                EcPrivateCurve curve = new EcPrivateCurve(new EcFieldParams(new BigInteger(1, bestNameFor.W)), new BigInteger(1, bestNameFor.G), new BigInteger(1, bestNameFor.D), null);
                result = new EcDomainParams(curve, new EcPoint(new BigInteger(1, bestNameFor.o), new BigInteger(1, bestNameFor.t)), new BigInteger(1, bestNameFor.Q), bestNameFor.cyj);
                return result;
            }
            /// <summary>
            /// Maps the SSH curve names nistp256, nistp384 and nistp521 to the OIDs held in
            /// EcCurveNames. Null input and any other name both return null.
            /// </summary>
            public static string NameToOid(string name)
            {
                bool flag = name == null;
                string result;
                if (flag)
                {
                    result = null;
                }
                else
                {
                    string text = null;
                    flag = PathUtil.ip(name, "nistp256");
                    if (flag)
                    {
                        text = EcCurveNames.L;
                    }
                    else
                    {
                        flag = PathUtil.ip(name, "nistp384");
                        if (flag)
                        {
                            text = EcCurveNames.B;
                        }
                        else
                        {
                            flag = PathUtil.ip(name, "nistp521");
                            if (flag)
                            {
                                text = EcCurveNames.V;
                            }
                        }
                    }
                    result = text;
                }
                return result;
            }
            /// <summary>
            /// Reverses NameToOid for the same three curves and returns one of the three lowercase
            /// names, or null for null or any other OID.
            /// </summary>
            public static string OidToName(string oid)
            {
                bool flag = oid == null;
                string result;
                if (flag)
                {
                    result = null;
                }
                else
                {
                    string text = null;
                    flag = PathUtil.ip(oid, EcCurveNames.L);
                    if (flag)
                    {
                        text = "nistp256";
                    }
                    else
                    {
                        flag = PathUtil.ip(oid, EcCurveNames.B);
                        if (flag)
                        {
                            text = "nistp384";
                        }
                        else
                        {
                            flag = PathUtil.ip(oid, EcCurveNames.V);
                            if (flag)
                            {
                                text = "nistp521";
                            }
                        }
                    }
                    result = text;
                }
                return result;
            }
            /// <summary>
            /// Returns -1 for null parameters. Otherwise it rebuilds an EcCurveInfo from the field,
            /// curve and point values converted to bytes and returns its F() result. The cast
            /// requires the field to be an EcFieldParams, or it throws InvalidCastException.
            /// </summary>
            public static int GetCurveId(EcDomainParams parameters)
            {
                bool flag = parameters == null;
                int result;
                if (flag)
                {
                    result = -1;
                }
                else
                {
                    EcFieldParams field = (EcFieldParams)parameters.U().H();
                    EcCurveInfo bestInfoFor = new EcCurveInfo(EcKeyBase.ToUnsignedBytes(field.l()), EcKeyBase.ToUnsignedBytes(parameters.U().S()), EcKeyBase.ToUnsignedBytes(parameters.U().J()), EcKeyBase.ToUnsignedBytes(parameters.K().WB()), EcKeyBase.ToUnsignedBytes(parameters.K().WL()), EcKeyBase.ToUnsignedBytes(parameters.T()), parameters.U().F());
                    result = bestInfoFor.F();
                }
                return result;
            }
            /// <summary>
            /// Passes null through as null, so optional values can be converted without a check at
            /// each call site.
            /// </summary>
            protected internal static byte[] ToUnsignedBytes(BigInteger value)
            {
                bool flag = value == null;
                byte[] result;
                if (flag)
                {
                    result = null;
                }
                else
                {
                    result = value.G();
                }
                return result;
            }
        }
}
