/*
 * Keeps a revocation record: a copy of a public key packet, a copy of a revocation signature, and
 * a status code. Most getters read fields from the signature and fall back to fixed defaults when
 * its body is empty. Initialize copies in both packet bodies and resets the status to 1.
 * CheckRevocation then moves the status to 4, 2 or 0, or throws when the signature does not check
 * out. Once the status is 2 or 4, later checks leave it unchanged.
 */
namespace App.Messaging
{
    using System;

    internal sealed class KeyRevocationInfo : CloneableBase, ICloneable
    {
        private int revocationStatus;
        private PublicKeyPacket keyPacket = new PublicKeyPacket();
        private SignaturePacket revocationSignature = new SignaturePacket();
        private ByteBuffer2 fingerprintText = new ByteBuffer2();
        private ByteBuffer2 keyIdText = new ByteBuffer2();

        /// <summary>
        /// Status 1 is the unsettled value that CheckRevocation will act on.
        /// </summary>
        public KeyRevocationInfo()
        {
            this.revocationStatus = 1;
            this.revocationSignature.Reset();
            ((PgpPacket) this.keyPacket).Reset();
        }

        public void SetRevocationStatus(int status)
        {
            this.revocationStatus = status;
        }

        public int GetRevocationKeyId()
        {
            return this.revocationSignature.HQ();
        }

        public SignaturePacket GetRevocationSignature()
        {
            return this.revocationSignature;
        }

        /// <summary>
        /// Falls back to 1 when the signature body is empty.
        /// </summary>
        public int GetRevocationVersion()
        {
            if (PacketCodec.IsBodyEmpty(this.revocationSignature))
            {
                return 1;
            }
            return this.revocationSignature.IsCritical();
        }

        public int GetRevocationStatus()
        {
            return this.revocationStatus;
        }

        /// <summary>
        /// With an empty signature the current Unix time is returned, so the result changes from
        /// call to call.
        /// </summary>
        public long GetRevocationTime()
        {
            if (PacketCodec.IsBodyEmpty(this.revocationSignature))
            {
                return PgpHelper.GetCurrentUnixTime();
            }
            return this.revocationSignature.HR();
        }

        /// <summary>
        /// Renders the first 8 bytes of Hx() into the reused keyIdText buffer, which is reset on
        /// each call.
        /// </summary>
        public string GetRevocationDetails()
        {
            this.keyIdText.Reset();
            PgpHelper.AppendSaltString(this.revocationSignature.Hx(), 8, this.keyIdText);
            return this.keyIdText.GetText();
        }

        public void WriteRevocationKey(ByteBuffer2 output)
        {
            output.AppendString(this.revocationSignature.He());
        }

        /// <summary>
        /// Falls back to 2 when the signature body is empty.
        /// </summary>
        public int GetRevocationHashAlgorithm()
        {
            if (PacketCodec.IsBodyEmpty(this.revocationSignature))
            {
                return 2;
            }
            return this.revocationSignature.B();
        }

        /// <summary>
        /// Falls back to 0x20, the same value IsKeyRevocation tests for.
        /// </summary>
        public int GetRevocationType()
        {
            if (PacketCodec.IsBodyEmpty(this.revocationSignature))
            {
                return 0x20;
            }
            return this.revocationSignature.H();
        }

        /// <summary>
        /// HC() is first copied into a fresh buffer so that its byte count is known for rendering.
        /// </summary>
        public string GetRevocationFingerprint()
        {
            this.fingerprintText.Reset();
            ByteBuffer2 outbuf = new ByteBuffer2();
            outbuf.Append(this.revocationSignature.HC());
            PgpHelper.AppendSaltString(outbuf.GetBuffer(), outbuf.CountBytes(), this.fingerprintText);
            return this.fingerprintText.GetText();
        }

        public bool IsKeyRevocation()
        {
            return (this.revocationSignature.H() == 0x20);
        }

        /// <summary>
        /// True only when HR() is strictly greater than time. With HR() at 1000, a time of 999
        /// gives true and a time of 1000 gives false.
        /// </summary>
        public bool IsRevokedBefore(long time)
        {
            return (this.revocationSignature.HR() > time);
        }

        public PublicKeyPacket GetRevocationKey()
        {
            return this.keyPacket;
        }

        /// <summary>
        /// Initialize resets the status to 1, so the source status is copied afterwards.
        /// </summary>
        public override object Clone()
        {
            KeyRevocationInfo copy = new KeyRevocationInfo();
            copy.Initialize(this.keyPacket, this.revocationSignature);
            copy.SetRevocationStatus(this.revocationStatus);
            return copy;
        }

        /// <summary>
        /// A null key leaves keyPacket as it was. The signature is dereferenced, so it must not be
        /// null. Bodies are copied, so later changes to the arguments do not reach this object.
        /// </summary>
        internal void Initialize(PublicKeyPacket key, SignaturePacket signature)
        {
            if (key != null)
            {
                this.keyPacket.SetBody(((PgpPacket) key).GetBody(), key.GetBodyLength());
            }
            this.revocationSignature.SetBody(signature.GetBody(), signature.GetBodyLength());
            this.revocationStatus = 1;
        }

        /// <summary>
        /// Statuses 2 and 4 are final and skip all work. An empty signature sets 4. Otherwise the
        /// key's id is compared with the first 8 bytes of Hx(). On a mismatch the status becomes 0.
        /// On a match, M must accept the key and keyPacket or error 0x77 is thrown, and the status
        /// becomes 2.
        /// </summary>
        public void CheckRevocation(PublicKeyPacket key)
        {
            if ((this.revocationStatus != 2) && (this.revocationStatus != 4))
            {
                if (PacketCodec.IsBodyEmpty(this.revocationSignature))
                {
                    this.revocationStatus = 4;
                }
                else
                {
                    ByteBuffer2 outbuf = new ByteBuffer2();
                    key.GetKeyId(outbuf);
                    if (outbuf.ContentEquals(this.revocationSignature.Hx(), 8))
                    {
                        if (!this.revocationSignature.M(key, (PgpPacket) this.keyPacket))
                        {
                            throw new CodedException(0x77, "Revocation signature is not valid!");
                        }
                        this.revocationStatus = 2;
                    }
                    else
                    {
                        this.revocationStatus = 0;
                        return;
                    }
                }
            }
        }
    }
}
