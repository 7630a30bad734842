/*
 * Holds one elliptic-curve key as byte buffers (private scalar, public X and Y) plus a small
 * integer curve id, and converts it to and from PEM-style text. Constructors and setters fill the
 * buffers. ExportPublicPem and ExportPrivatePem build the encoded key through Asn1Writer from the
 * named curve's parameters and the key bytes. ImportPublicPem and ImportPrivatePem check the
 * header, decode the text and walk the structure back into the same buffers. ImportParams and
 * ExportParams move the values to and from a DsaPublicKey, and the two PEM buffers only hold the
 * result of the last export.
 */
using System;
namespace App.Messaging
{
    internal sealed class EccKey : CloneableBase
    {
        //Member Variables
        private int curveId; //Curve Name

        //Member Object-references
        private ByteBuffer2 privateKey = new ByteBuffer2(); //PrivKey
        private ByteBuffer2 pointX = new ByteBuffer2(); //PubKeyX
        private ByteBuffer2 pointY = new ByteBuffer2(); //PubKeyY
        /// <summary>
        /// Scratch buffer for ExportPublicPem; it is reset before each export and starts empty in a
        /// clone.
        /// </summary>
        private ByteBuffer2 publicPem = new ByteBuffer2(); // Store public key
        private ByteBuffer2 privatePem = new ByteBuffer2(); // Store private key

        //Constructor
        public EccKey()
        {
        }

        /// <summary>
        /// ResetKey runs first so every buffer starts empty; constructors that take no curve leave
        /// the curve id at 0.
        /// </summary>
        public EccKey(byte[] x, byte[] y)
        {
            this.ResetKey();
            this.pointX.Append(x);
            this.pointY.Append(y);
        }

        public EccKey(byte[] x, byte[] y, int curve)
        {
            this.ResetKey();
            this.pointX.Append(x);
            this.pointY.Append(y);
            this.curveId = curve;
        }

        /// <summary>
        /// The private scalar, X and Y are appended as given, with the curve id left at 0.
        /// </summary>
        public EccKey(byte[] key, byte[] x, byte[] y)
        {
            this.ResetKey();
            this.privateKey.Append(key);
            this.pointX.Append(x);
            this.pointY.Append(y);
        }

        public EccKey(byte[] key, byte[] x, byte[] y, int curve)
        {
            this.ResetKey();
            this.privateKey.Append(key);
            this.pointX.Append(x);
            this.pointY.Append(y);
            this.curveId = curve;
        }

        //Methods
        public byte[] GetPrivateKey()
        {
            return this.GetBytes(this.privateKey);
        }

        public void SetPrivateKey(byte[] value)
        {
            // A null value is passed with length 0, which makes SetBuffer clear the private key
            // instead of throwing.
            this.SetBuffer(this.privateKey, value, 0, value == null ? 0 : value.Length);
        }

        public void SetPrivateKeyRange(byte[] value, int offset, int length)
        {
            // The range must end within value; SetBuffer does the check and treats a non-positive
            // length as a clear.
            this.SetBuffer(this.privateKey, value, offset, length);
        }

        public byte[] GetPointX()
        {
            return this.GetBytes(this.pointX);
        }

        public void SetPointX(byte[] value)
        {
            this.SetBuffer(this.pointX, value, 0, value == null ? 0 : value.Length);
        }

        public void SetPointXRange(byte[] value, int offset, int length)
        {
            this.SetBuffer(this.pointX, value, offset, length);
        }

        public byte[] GetPointY()
        {
            return this.GetBytes(this.pointY);
        }

        public void SetPointY(byte[] value)
        {
            this.SetBuffer(this.pointY, value, 0, value == null ? 0 : value.Length);
        }

        public void SetPointYRange(byte[] value, int offset, int length)
        {
            this.SetBuffer(this.pointY, value, offset, length);
        }

        public int GetCurveId()
        {
            return this.curveId;
        }

        public void SetCurveId(int value)
        {
            // Values outside 0..2 are ignored and the previous id stays, e.g. SetCurveId(5) after
            // curve 1 leaves 1.
            if (value >= 0 && value <= 2)
            {
                this.curveId = value;
            }
        }

        public string ExportPublicPem()
        {
            // Only an all-empty key exports as an empty string; a key holding just X, Y or the
            // private scalar still goes through WritePem.
            if (this.IsEmpty())
            {
                return "";
            }
            // The scratch buffer is cleared here and WritePem resets it again, so the result never
            // carries text from an earlier export.
            this.publicPem.Reset();
            this.WritePem(false, this.publicPem);
            return this.publicPem.GetText();
        }

        public void ImportPublicPem(string pem)
        {
            // Null or empty text is ignored and the key is left as it was; otherwise a bad header
            // throws code 122 before any decoding.
            if (pem == null || pem.Length <= 0)
            {
                return;
            }
            this.ValidatePemHeader(pem, false);
            this.ParsePem(pem, false);
        }

        public string ExportPrivatePem()
        {
            // Returns an empty string unless a private scalar is present, even when X and Y are
            // set.
            if (this.IsPublicOnly())
            {
                return "";
            }
            this.privatePem.Reset();
            this.WritePem(true, this.privatePem);
            return this.privatePem.GetText();
        }

        public void ImportPrivatePem(string pem)
        {
            if (pem == null || pem.Length <= 0)
            {
                return;
            }
            // Only text starting with the EC header passes here; the bare public-key header is
            // accepted only by ImportPublicPem.
            this.ValidatePemHeader(pem, true);
            this.ParsePem(pem, true);
        }

        public void ImportParams(DsaPublicKey parameters)
        {
            // Null fields clear the matching buffers, non-null ones are appended through
            // SetBuffer, and a curve id outside 0..2 keeps the current one.
            this.SetPointX(parameters.publicX);
            this.SetPointY(parameters.publicY);
            this.SetPrivateKey(parameters.privateValue);
            this.SetCurveId(parameters.curveId);
        }

        public void ExportParams(ref DsaPublicKey parameters)
        {
            // Only non-empty buffers overwrite the caller's fields, so fields this key lacks keep
            // whatever the caller put in them; the curve id is always written.
            if (this.privateKey.CountBytes() > 0)
            {
                parameters.privateValue = this.GetPrivateKey();
            }
            if (this.pointX.CountBytes() > 0)
            {
                parameters.publicX = this.GetPointX();
            }
            if (this.pointY.CountBytes() > 0)
            {
                parameters.publicY = this.GetPointY();
            }
            parameters.curveId = this.curveId;
        }

        public void ResetKey()
        {
            // Clears all five buffers and returns the curve id to 0; every constructor that takes
            // values calls this first.
            this.privateKey.Reset();
            this.pointX.Reset();
            this.pointY.Reset();
            this.publicPem.Reset();
            this.privatePem.Reset();
            this.curveId = 0;
        }

        public bool IsEmpty()
        {
            // The curve id plays no part here: a key holding only a curve id counts as empty.
            if (this.pointX.CountBytes() <= 0 && this.pointY.CountBytes() <= 0 && this.privateKey.CountBytes() <= 0)
            {
                return true;
            }
            return false;
        }

        public bool IsPublicOnly()
        {
            // IsEmpty implies public-only, so an empty key is also reported as public-only.
            if (this.IsEmpty() || this.privateKey.CountBytes() <= 0)
            {
                return true;
            }
            return false;
        }

        public void CopyFrom(EccKey other)
        {
            // Copies only X, Y and the curve id; this key's private scalar and PEM buffers are not
            // touched, and because the id goes through SetCurveId, ids outside 0..2 are not
            // copied.
            this.pointX.SetFromStart(other.pointX.GetBuffer(), other.pointX.CountBytes());
            this.pointY.SetFromStart(other.pointY.GetBuffer(), other.pointY.CountBytes());
            this.SetCurveId(other.curveId);
        }

        public void CopyWithPrivate(EccKey other)
        {
            this.CopyFrom(other);
            // The private scalar is added with AppendBuffer after CopyFrom, onto whatever private
            // bytes this key already held.
            this.privateKey.AppendBuffer(other.privateKey);
        }

        private byte[] GetBytes(ByteBuffer2 buffer)
        {
            return buffer.GetBuffer();
        }

        private void SetBuffer(ByteBuffer2 buffer, byte[] value, int offset, int length)
        {
            // Null input or a non-positive length clears the buffer rather than failing.
            if (value == null || length <= 0)
            {
                buffer.Reset();
                return;
            }
            // Rejects ranges running past the end, e.g. value length 32 with offset 8 and length
            // 32 gives 40 > 32 and throws code 105.
            if (offset + length > value.Length)
            {
                throw new CodedException(105, "ECC key parameters incorrect.");
            }
            // A copy of the range is appended, so later changes to the caller's array do not reach
            // the key.
            buffer.Append(StringUtil2.CopyRange(value, offset, length));
        }

        private void WritePem(bool includePrivate, ByteBuffer2 output)
        {
            ByteBuffer2 point = new ByteBuffer2();
            Asn1Writer element = new Asn1Writer();
            Asn1Writer curve = new Asn1Writer();
            Asn1Writer parameters = new Asn1Writer();
            Asn1Writer key = new Asn1Writer();
            // Curve parameters come from the stored curve id, so the key must carry the right id
            // before export.
            CurveParams2 curveParams = CurveParams2.GetNamedCurve(this.curveId);
            // Three writers are filled in this order: element from the OID string and the prime,
            // curve from A and B, then parameters, which takes both of them plus the base point
            // and the order.
            element.aH("1.2.840.10045.1.1");
            element.SH(curveParams.Prime, 2);
            element.Sk();
            curve.r(curveParams.CurveA, 4);
            curve.r(curveParams.CurveB, 4);
            curve.Sk();
            parameters.ak(1);
            parameters.oa(element);
            parameters.oa(curve);
            point.Reset();
            // The base point is recomputed from BaseX and BaseY for the current curve and written
            // into parameters ahead of the order.
            point.Append(EcdsaCng2.ComputeCurvePoint(false, curveParams.BaseX, curveParams.BaseY, this.curveId));
            parameters.r(point.GetBuffer(), 4);
            parameters.SH(curveParams.Order, 2);
            parameters.ak(1);
            parameters.Sk();
            // Output is cleared here; a private export first writes the parameters block under the
            // label EC PARAMETERS, so its result holds that block followed by the key block.
            output.Reset();
            if (includePrivate)
            {
                SignatureHelpers.ComputeMac(parameters.SJ(), parameters.SJ().Length, "EC PARAMETERS", output);
            }
            // From here on the element writer is reused for the key body, after the call to
            // element.t().
            element.t();
            if (includePrivate)
            {
                element.oa(parameters);
                // For a private key, the key writer gets ak(1) and the private scalar first, then
                // the parameters element passed through aF(160), then the public point element
                // passed through aF(161), in that order.
                key.ak(1);
                key.r(this.privateKey.GetBuffer(), 4);
                element.aF(160);
            }
            else
            {
                // The public form puts OidEcPublicKey ahead of the parameters in one element.
                element.aH(EcdsaCng2.OidEcPublicKey);
                element.oa(parameters);
                element.Sk();
            }
            key.oa(element);
            element.t();
            point.Reset();
            // A single zero byte precedes the point bytes from ComputeCurvePoint before element.M
            // receives them.
            byte[] prefix = new byte[1];
            prefix[0] = 0;
            point.Append(prefix);
            point.Append(EcdsaCng2.ComputeCurvePoint(false, this.pointX.GetBuffer(), this.pointY.GetBuffer(), this.curveId));
            element.M(point.GetBuffer(), 3);
            if (includePrivate)
            {
                element.aF(161);
            }
            key.oa(element);
            key.Sk();
            // The finished key block is handed to ComputeMac with the label for the key kind, the
            // same label ParsePem passes when importing.
            SignatureHelpers.ComputeMac(key.SJ(), key.SJ().Length, includePrivate ? "EC PRIVATE KEY" : "PUBLIC KEY", output);
        }

        private void ParsePem(string pem, bool isPrivate)
        {
            ByteBuffer2 decoded = new ByteBuffer2();
            // The text is decoded with the label for the key kind; when nothing decodes, the
            // method returns without changing the key.
            SignatureHelpers.ComputeKeyedHash(pem, isPrivate ? "EC PRIVATE KEY" : "PUBLIC KEY", decoded);
            if (decoded.CountBytes() > 0)
            {
                ByteBuffer2 publicPoint = new ByteBuffer2();
                ByteBuffer2 basePoint = new ByteBuffer2();
                ByteBuffer2 privateValue = new ByteBuffer2();
                Asn1Writer parameters, field;
                ByteBuffer2 algorithm = new ByteBuffer2();
                CurveParams2 curveParams;
                Asn1Writer root = new Asn1Writer(decoded.GetBuffer());
                int curve;
                byte[] x, y;
                try
                {
                    root.TruncateToElement();
                    // Private keys take the scalar from index 1 and the parameters from the next
                    // child; public keys take the parameters child, then the point bytes from
                    // root.SS(), then the algorithm OID from inside the parameters.
                    if (isPrivate)
                    {
                        privateValue.Append(root.ReadBytesAt(1));
                        parameters = root.ReadChild();
                    }
                    else
                    {
                        parameters = root.ReadChild();
                        publicPoint.Append(root.SS());
                        algorithm.SetText(parameters.ReadOidString());
                    }
                    curveParams = new CurveParams2();
                    parameters.TruncateToElement();
                    // The leading integer and the field OID are read and discarded; only the prime
                    // is kept.
                    parameters.ReadInteger();
                    field = parameters.ReadChild();
                    field.ReadOidString();
                    ByteBuffer2 prime = new ByteBuffer2();
                    prime.Append(field.ReadContentBytes());
                    // One leading zero byte is dropped, e.g. a 33-byte prime starting with 00
                    // becomes 32 bytes.
                    if (prime.CharAt(0) == 0)
                    {
                        prime.RemoveHead(1);
                    }
                    curveParams.Prime = prime.GetBuffer();
                    field = parameters.ReadChild();
                    curveParams.CurveA = field.ReadContentBytes();
                    curveParams.CurveB = field.ReadContentBytes();
                    basePoint.Append(parameters.ReadContentBytes());
                    // X and Y each take half of the point after its first byte, e.g. a 65-byte
                    // point gives a 32-byte BaseX and a 32-byte BaseY.
                    curveParams.BaseX = new byte[(basePoint.CountBytes() - 1) / 2];
                    curveParams.BaseY = new byte[(basePoint.CountBytes() - 1) / 2];
                    EcdsaCng2.SplitUncompressedPoint(basePoint.GetBuffer(), ref curveParams.BaseX, ref curveParams.BaseY);
                    ByteBuffer2 order = new ByteBuffer2();
                    order.Append(parameters.ReadContentBytes());
                    if (order.CharAt(0) == 0)
                    {
                        order.RemoveHead(1);
                    }
                    curveParams.Order = order.GetBuffer();
                }
                catch (CodedException)
                {
                    // Only a CodedException from the parsing calls becomes code 105; other
                    // exceptions pass through unchanged.
                    throw new CodedException(105, "Cannot decode the key.");
                }
                // The algorithm check runs only for public keys and ignores case.
                if (!isPrivate && !algorithm.TextEqualsIgnoreCase(EcdsaCng2.OidEcPublicKey))
                {
                    throw new CodedException(105, "Cannot find EC public key.");
                }
                // The decoded parameters must map to a known curve; a negative id throws before
                // any key buffer is changed.
                curve = curveParams.GetCurveId();
                if (curve < 0)
                {
                    throw new CodedException(105, "Unsupported Ellipse curve.");
                }
                // The curve id is stored before the point is split, so a failure after this line
                // leaves the new id with the old points.
                this.curveId = curve;
                if (isPrivate)
                {
                    // In a private key the public point is in the child after the parameters, so
                    // it can only be read once they have been consumed.
                    parameters = root.ReadChild();
                    publicPoint.Append(parameters.SS());
                }
                x = new byte[(publicPoint.CountBytes() - 1) / 2];
                y = new byte[(publicPoint.CountBytes() - 1) / 2];
                EcdsaCng2.SplitUncompressedPoint(publicPoint.GetBuffer(), ref x, ref y);
                // X and Y are appended to the current buffers; the private scalar is then set from
                // the start of its buffer.
                this.pointX.Append(x);
                this.pointY.Append(y);
                if (isPrivate)
                {
                    this.privateKey.SetFromStart(privateValue.GetBuffer(), privateValue.CountBytes());
                }
            }
        }

        private void ValidatePemHeader(string pem, bool isPrivate)
        {
            bool valid = false;
            string ecHeader, publicHeader;
            ByteBuffer2 text = new ByteBuffer2();
            text.SetText(pem);
            // Leading and trailing whitespace is trimmed before the prefix test.
            text.Trim();
            ecHeader = "-----BEGIN EC ";
            // Any text starting with -----BEGIN EC passes; public imports also accept the
            // -----BEGIN PUBLIC KEY----- header.
            valid = text.StartsWith(ecHeader);
            if (!isPrivate)
            {
                publicHeader = "-----BEGIN PUBLIC KEY-----";
                valid = valid || text.StartsWith(publicHeader);
            }
            if (!valid)
            {
                throw new CodedException(122, "The specified key is invalid.");
            }
        }

        public override object Clone()
        {
            // MemberwiseClone copies the buffer references, so each ByteBuffer2 is replaced with
            // a new one holding a copy of the original's contents.
            EccKey copy = (EccKey)this.MemberwiseClone();
            copy.privateKey = CopyBuffer(this.privateKey);
            copy.pointX = CopyBuffer(this.pointX);
            copy.pointY = CopyBuffer(this.pointY);
            // The PEM scratch buffers are not copied; the clone gets empty ones and fills them on
            // its next export.
            copy.publicPem = new ByteBuffer2();
            copy.privatePem = new ByteBuffer2();
            return copy;
        }

    }
}
