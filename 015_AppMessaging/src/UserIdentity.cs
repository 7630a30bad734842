/*
 * Holds one user id: its packet, a self-signature, certification signatures, and per-certification
 * levels and comments. AddCertification keeps the three certification lists in step by index. Most
 * getters read the self-signature and fall back to fixed defaults when its body is empty.
 * SetSelfSignature decides by creation time whether an incoming signature replaces the
 * self-signature or becomes a certification. VerifyUserIdSignature and SignUserId move the status
 * toward 2.
 */
namespace App.Messaging
{
    using System;

    internal sealed class UserIdentity : CloneableBase, ICloneable
    {
        private int verificationStatus;
        private UserIdPacket userIdPacket = new UserIdPacket();
        private SignaturePacket selfSignature = new SignaturePacket();
        private ObjectList certifications = new ObjectList();
        /// <summary>
        /// One byte per certification, at the same index as in certifications.
        /// </summary>
        private ByteBuffer2 certificationLevels = new ByteBuffer2();
        /// <summary>
        /// One comment per certification, at the same index; AddCertification starts each one as an
        /// empty string.
        /// </summary>
        private StringList certificationComments = new StringList();
        private ByteBuffer2 keyIdText = new ByteBuffer2();

        public UserIdentity()
        {
            this.verificationStatus = 1;
            this.selfSignature.Reset();
        }

        public UserIdPacket GetUserId()
        {
            return this.userIdPacket;
        }

        /// <summary>
        /// Returns 0 when there is no self-signature.
        /// </summary>
        public int GetSignatureType()
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return 0;
            }
            return this.selfSignature.Hn();
        }

        /// <summary>
        /// Without a self-signature, the first 7 entries of PgpConstants.PreferredCiphers are
        /// written instead.
        /// </summary>
        public void WriteCipherPreferences(ByteBuffer2 output)
        {
            if (!PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                this.selfSignature.Pa(output);
            }
            else
            {
                output.SetFromStart(PgpConstants.PreferredCiphers, 7);
            }
        }

        public string GetUserIdString()
        {
            return this.userIdPacket.GetUserId();
        }

        /// <summary>
        /// Without a self-signature, the first 4 default compression entries are written.
        /// </summary>
        public void WriteCompressionPreferences(ByteBuffer2 output)
        {
            if (!PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                this.selfSignature.PW(output);
            }
            else
            {
                output.SetFromStart(PgpConstants.PreferredCompressions, 4);
            }
        }

        /// <summary>
        /// Without a self-signature, the first 8 default hash entries are written.
        /// </summary>
        public void WriteHashPreferences(ByteBuffer2 output)
        {
            if (!PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                this.selfSignature.PL(output);
            }
            else
            {
                output.SetFromStart(PgpConstants.PreferredHashes, 8);
            }
        }

        /// <summary>
        /// Accepts indexes from 0 to the comment count minus one and throws error 0x1fc otherwise.
        /// </summary>
        public void SetCertificationComment(int index, string comment)
        {
            if ((index < 0) || (index >= this.certificationComments.Size()))
            {
                throw new CodedException(0x1fc, "Invalid index, should not happen!");
            }
            this.certificationComments.SetText(index, comment);
        }

        public int GetSignatureAlgorithm()
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return 0;
            }
            return this.selfSignature.Hl();
        }

        /// <summary>
        /// The status returns to 1 so that the next VerifyUserIdSignature checks the new id again.
        /// </summary>
        public void SetUserId(UserIdPacket packet)
        {
            ((PgpPacket) this.userIdPacket).SetBody(((PgpPacket) packet).GetBody(), packet.GetBodyLength());
            this.verificationStatus = 1;
        }

        /// <summary>
        /// The signature body is copied. The level keeps only its low 8 bits, so 300 is stored as
        /// 44.
        /// </summary>
        public void AddCertification(SignaturePacket signature, int level)
        {
            SignaturePacket item = new SignaturePacket();
            item.SetBody(signature.GetBody(), signature.GetBodyLength());
            this.certifications.Add(item);
            this.certificationLevels.AppendByte((byte) (level & 0xff));
            this.certificationComments.Append("");
        }

        public bool IsSelfSignatureValid()
        {
            return (!PacketCodec.IsBodyEmpty(this.selfSignature) && this.selfSignature.HJ());
        }

        public string GetCertificationDetails(int index)
        {
            this.keyIdText.Reset();
            PgpHelper.AppendSaltString(this.GetCertification(index).Hx(), 8, this.keyIdText);
            return this.keyIdText.GetText();
        }

        /// <summary>
        /// False when this self-signature is empty and true when the argument is empty. Otherwise
        /// it compares HR() strictly: 2000 against 1500 gives true, and equal values give false.
        /// </summary>
        public bool IsNewerSignature(SignaturePacket signature)
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return false;
            }
            if (PacketCodec.IsBodyEmpty(signature))
            {
                return true;
            }
            return (this.selfSignature.HR() > signature.HR());
        }

        public long GetCreationTime()
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return PgpHelper.GetCurrentUnixTime();
            }
            return this.selfSignature.HR();
        }

        /// <summary>
        /// When a self-signature exists and is newer than the incoming one, the incoming signature
        /// is added as a certification with status as its level. Otherwise it replaces the
        /// self-signature and status becomes the verification status. With a current HR() of 2000,
        /// an incoming 1500 becomes a certification and an incoming 2500 replaces it.
        /// </summary>
        public void SetSelfSignature(SignaturePacket signature, int status)
        {
            if (!PacketCodec.IsBodyEmpty(this.selfSignature) && this.IsNewerSignature(signature))
            {
                this.AddCertification(signature, status);
            }
            else
            {
                this.verificationStatus = status;
                this.selfSignature.SetBody(signature.GetBody(), signature.GetBodyLength());
            }
        }

        public bool HasSignature()
        {
            return !PacketCodec.IsBodyEmpty(this.selfSignature);
        }

        /// <summary>
        /// Index is checked against the level count, and the level is cut to its low 8 bits.
        /// </summary>
        public void SetCertificationLevel(int index, int level)
        {
            if ((index < 0) || (index >= this.certificationLevels.CountBytes()))
            {
                throw new CodedException(0x1fc, "Invalid index, should not happen!");
            }
            this.certificationLevels.SetByte(index, (byte) (level & 0xff));
        }

        public int GetCertificationCount()
        {
            return this.certifications.Size();
        }

        public int GetCertificationLevel(int index)
        {
            if ((index < 0) || (index >= this.certificationLevels.CountBytes()))
            {
                throw new CodedException(0x1fc, "Invalid index, should not happen!");
            }
            // The stored byte is returned as an int from 0 to 255.
            return this.certificationLevels.GetBuffer()[index];
        }

        /// <summary>
        /// Falls back to 2 when there is no self-signature.
        /// </summary>
        public int GetKeyAlgorithm()
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return 2;
            }
            return this.selfSignature.B();
        }

        /// <summary>
        /// Falls back to 1 when there is no self-signature.
        /// </summary>
        public int GetHashAlgorithm()
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return 1;
            }
            return this.selfSignature.IsCritical();
        }

        /// <summary>
        /// Reads the other identity's private self-signature directly and applies the same rules as
        /// IsNewerSignature.
        /// </summary>
        public bool IsNewerThan(UserIdentity other)
        {
            return this.IsNewerSignature(other.selfSignature);
        }

        public SignaturePacket GetCertification(int index)
        {
            if ((index < 0) || (index >= this.certifications.Size()))
            {
                throw new CodedException(0x1fc, "Invalid index, should not happen!");
            }
            return (SignaturePacket) this.certifications.Get(index);
        }

        public string GetCertificationComment(int index)
        {
            if ((index < 0) || (index >= this.certificationComments.Size()))
            {
                throw new CodedException(0x1fc, "Invalid index, should not happen!");
            }
            return this.certificationComments.Get(index);
        }

        public int GetSignatureExpiry()
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                return 0;
            }
            return this.selfSignature.HB();
        }

        /// <summary>
        /// The self-signature comes first if its body is non-empty, then each certification in
        /// order, as the stored objects.
        /// </summary>
        public void CollectPackets(ObjectList packets)
        {
            if (!PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                packets.Add(this.selfSignature);
            }
            for (int i = 0; i < this.certifications.Size(); i++)
            {
                PgpPacket item = (PgpPacket) this.certifications.Get(i);
                packets.Add(item);
            }
        }

        /// <summary>
        /// This and the next three getters go through GetCertification, so a bad index throws error
        /// 0x1fc.
        /// </summary>
        public long GetCertificationTime(int index)
        {
            return this.GetCertification(index).HR();
        }

        public int GetCertificationCipherAlgorithm(int index)
        {
            return this.GetCertification(index).B();
        }

        public int GetCertificationHashAlgorithm(int index)
        {
            return this.GetCertification(index).IsCritical();
        }

        public int GetCertificationKeyType(int index)
        {
            return this.GetCertification(index).H();
        }

        /// <summary>
        /// Statuses 2 and 4 are final. An empty self-signature sets 4. Otherwise M must accept the
        /// key against userIdPacket or error 0x77 is thrown, and the status becomes 2.
        /// </summary>
        public void VerifyUserIdSignature(PublicKeyPacket key)
        {
            if ((this.verificationStatus != 2) && (this.verificationStatus != 4))
            {
                if (PacketCodec.IsBodyEmpty(this.selfSignature))
                {
                    this.verificationStatus = 4;
                }
                else
                {
                    if (!this.selfSignature.M(key, (PgpPacket) this.userIdPacket))
                    {
                        throw new CodedException(0x77, "UserId signature is not valid!");
                    }
                    this.verificationStatus = 2;
                }
            }
        }

        /// <summary>
        /// When no self-signature exists, one is set up with c, t, u(15) and the first preferred
        /// cipher, and the status becomes 2 before signing. The hash choice is then applied with v
        /// before u is called with the secret key, passphrase and user id packet.
        /// </summary>
        public void SignUserId(SecretKeyPacket key, string passphrase, int hashAlgorithm)
        {
            if (PacketCodec.IsBodyEmpty(this.selfSignature))
            {
                this.selfSignature.c(0x13);
                this.selfSignature.t(0x13);
                this.selfSignature.u(15);
                this.selfSignature.F(PgpConstants.PreferredCiphers[0]);
                this.verificationStatus = 2;
            }
            this.selfSignature.v(hashAlgorithm);
            this.selfSignature.u(key, passphrase, (PgpPacket) this.userIdPacket);
        }

        /// <summary>
        /// The new copy has an empty self-signature, so SetSelfSignature always takes its replace
        /// branch and copies the status. Certifications are rebuilt as new packets. Levels,
        /// comments with their numbers, and keyIdText are copied so the copy keeps every list in
        /// step by index.
        /// </summary>
        public override object Clone()
        {
            UserIdentity copy = new UserIdentity();
            copy.SetUserId(this.userIdPacket);
            copy.SetSelfSignature(this.selfSignature, this.verificationStatus);
            for (int i = 0; i < this.certifications.Size(); i++)
            {
                SignaturePacket item = new SignaturePacket();
                SignaturePacket source = (SignaturePacket) this.certifications.Get(i);
                item.SetBody(source.GetBody(), source.GetBodyLength());
                copy.certifications.Add(item);
            }
            copy.certificationLevels.SetFromStart(this.certificationLevels.GetBuffer(), this.certificationLevels.CountBytes());
            for (int j = 0; j < this.certificationComments.Size(); j++)
            {
                copy.certificationComments.Append(this.certificationComments.Get(j), this.certificationComments.GetNumber(j));
            }
            copy.keyIdText.SetFromStart(this.keyIdText.GetBuffer(), this.keyIdText.CountBytes());
            return copy;
        }
    }
}
