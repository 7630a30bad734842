/*
 * Holds one subkey: its key packet, a binding signature, further signatures, and a verification
 * status. SetKeyPacket copies the key body into a new secret or public subkey packet chosen by tag
 * 7. CopyTo and Clone build new packets for the key and every signature, so the copy shares no
 * packet objects. VerifySubkeyBinding uses the same status pattern as the other records: 2 and 4
 * are final, and a failed check throws. The text helpers reuse per-instance buffers.
 */
namespace App.Messaging
{
    using System;

    internal sealed class PgpSubkey : CloneableBase, ICloneable
    {
        private PublicKeyPacket keyPacket;
        private int verificationStatus;
        private SignaturePacket bindingSignature = new SignaturePacket();
        private ObjectList subkeySignatures = new ObjectList();
        private ByteBuffer2 keyIdText = new ByteBuffer2();
        private ByteBuffer2 fingerprintText = new ByteBuffer2();

        public PgpSubkey()
        {
            this.verificationStatus = 1;
            this.bindingSignature.Reset();
            this.keyPacket = null;
        }

        /// <summary>
        /// keyPacket is null until SetKeyPacket or CopyTo sets it, so this getter and the others
        /// that read it need that call first.
        /// </summary>
        public int GetKeyLength()
        {
            return this.keyPacket.GetAlgorithm();
        }

        /// <summary>
        /// The target list is cleared first and then receives the same objects returned by Get.
        /// Unlike CopyTo, it does not build new SignaturePacket copies.
        /// </summary>
        public void CopySubkeySignatures(PgpSubkey target)
        {
            ObjectList targetSignatures = target.subkeySignatures;
            ObjectList sourceSignatures = this.subkeySignatures;
            targetSignatures.Clear();
            for (int i = 0; i < sourceSignatures.Size(); i++)
            {
                targetSignatures.Add((PgpPacket) sourceSignatures.Get(i));
            }
        }

        public long GetKeyCreationTime()
        {
            return this.keyPacket.MarkDirty();
        }

        /// <summary>
        /// Renders the key packet's GetFingerprint output into fingerprintText.
        /// </summary>
        public string GetKeyIdHex()
        {
            this.fingerprintText.Reset();
            ByteBuffer2 outbuf = new ByteBuffer2();
            this.keyPacket.GetFingerprint(outbuf);
            PgpHelper.AppendSaltString(outbuf.GetBuffer(), outbuf.CountBytes(), this.fingerprintText);
            return this.fingerprintText.GetText();
        }

        /// <summary>
        /// Renders the key packet's GetKeyId output into keyIdText.
        /// </summary>
        public string GetKeyFingerprint()
        {
            this.keyIdText.Reset();
            ByteBuffer2 outbuf = new ByteBuffer2();
            this.keyPacket.GetKeyId(outbuf);
            PgpHelper.AppendSaltString(outbuf.GetBuffer(), outbuf.CountBytes(), this.keyIdText);
            return this.keyIdText.GetText();
        }

        public int GetKeyVersion()
        {
            return this.keyPacket.GetKeyBitLength();
        }

        public void SetBindingSignature(SignaturePacket signature)
        {
            this.bindingSignature.SetBody(signature.GetBody(), signature.GetBodyLength());
        }

        public PublicKeyPacket GetKeyPacket()
        {
            return this.keyPacket;
        }

        /// <summary>
        /// The hash setting is applied with v before u is called with the secret key, the
        /// passphrase and this subkey's packet.
        /// </summary>
        public void SignSubkey(SecretKeyPacket key, string passphrase, int hashAlgorithm)
        {
            this.bindingSignature.v(hashAlgorithm);
            this.bindingSignature.u(key, passphrase, (PgpPacket) this.GetKeyPacket());
        }

        public int GetBindingAlgorithm()
        {
            return this.bindingSignature.Hl();
        }

        /// <summary>
        /// The binding signature comes first, and only when its body is non-empty. The other
        /// signatures follow in the order they were added.
        /// </summary>
        public void CollectSignatures(ObjectList packets)
        {
            if (!PacketCodec.IsBodyEmpty(this.bindingSignature))
            {
                packets.Add(this.bindingSignature);
            }
            for (int i = 0; i < this.subkeySignatures.Size(); i++)
            {
                PgpPacket item = (PgpPacket) this.subkeySignatures.Get(i);
                packets.Add(item);
            }
        }

        /// <summary>
        /// Only the extra signatures are checked, not the binding signature; one whose H() equals
        /// 40 is enough.
        /// </summary>
        public bool HasEncryptionSubkey()
        {
            for (int i = 0; i < this.subkeySignatures.Size(); i++)
            {
                if (((SignaturePacket) this.subkeySignatures.Get(i)).H() == 40)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A tag-7 key keeps its type only when asPublic is false. Otherwise its body is copied
        /// into a new PublicSubkeyPacket using GetBodyLength2. Signatures are appended to whatever
        /// the target list already holds; Clone passes an empty target.
        /// </summary>
        public void CopyTo(PgpSubkey target, bool asPublic)
        {
            target.verificationStatus = this.verificationStatus;
            if (this.keyPacket != null)
            {
                if (asPublic || (this.keyPacket.GetTag() != 7))
                {
                    PublicSubkeyPacket copy = new PublicSubkeyPacket();
                    copy.SetBody(((PgpPacket) this.keyPacket).GetBody(), this.keyPacket.GetBodyLength2());
                    target.SetKeyPacket(copy);
                }
                else
                {
                    // SetKeyPacket copies the body into a new SecretSubkeyPacket, so the target
                    // still gets its own object.
                    target.SetKeyPacket(this.keyPacket);
                }
            }
            target.SetBindingSignature(this.bindingSignature);
            for (int i = 0; i < this.subkeySignatures.Size(); i++)
            {
                SignaturePacket item = new SignaturePacket();
                SignaturePacket source = (SignaturePacket) this.subkeySignatures.Get(i);
                item.SetBody(source.GetBody(), source.GetBodyLength());
                target.subkeySignatures.Add(item);
            }
        }

        /// <summary>
        /// Stores the given object itself, not a copy.
        /// </summary>
        public void AddSubkeySignature(SignaturePacket signature)
        {
            this.subkeySignatures.Add(signature);
        }

        public int GetBindingSignatureType()
        {
            return this.bindingSignature.Hn();
        }

        /// <summary>
        /// Tag 7 selects SecretSubkeyPacket; any other tag gives PublicSubkeyPacket. Only the body
        /// is copied from the argument.
        /// </summary>
        public void SetKeyPacket(PublicKeyPacket key)
        {
            if (key.GetTag() == 7)
            {
                this.keyPacket = new SecretSubkeyPacket();
            }
            else
            {
                this.keyPacket = new PublicSubkeyPacket();
            }
            this.keyPacket.SetBody(((PgpPacket) key).GetBody(), key.GetBodyLength());
        }

        public override object Clone()
        {
            PgpSubkey copy = new PgpSubkey();
            this.CopyTo(copy, false);
            return copy;
        }

        public bool IsBindingValid()
        {
            return this.bindingSignature.HJ();
        }

        /// <summary>
        /// An empty binding signature sets status 4 without looking at the other signatures.
        /// Otherwise only signatures whose first 8 Hx() bytes match the key's id are checked with
        /// M. The status becomes 2 even when none match.
        /// </summary>
        public void VerifySubkeyBinding(PublicKeyPacket key)
        {
            if ((this.verificationStatus != 2) && (this.verificationStatus != 4))
            {
                if (PacketCodec.IsBodyEmpty(this.bindingSignature))
                {
                    this.verificationStatus = 4;
                }
                else
                {
                    ByteBuffer2 outbuf = new ByteBuffer2();
                    key.GetKeyId(outbuf);
                    if (outbuf.ContentEquals(this.bindingSignature.Hx(), 8) && !this.bindingSignature.M(key, (PgpPacket) this.keyPacket))
                    {
                        throw new CodedException(0x77, "Subkey signature is not valid!");
                    }
                    for (int i = 0; i < this.subkeySignatures.Size(); i++)
                    {
                        SignaturePacket signature = (SignaturePacket) this.subkeySignatures.Get(i);
                        if (outbuf.ContentEquals(signature.Hx(), 8) && !signature.M(key, (PgpPacket) this.keyPacket))
                        {
                            throw new CodedException(0x77, "Subkey signature is not valid!");
                        }
                    }
                    this.verificationStatus = 2;
                }
            }
        }
    }
}
