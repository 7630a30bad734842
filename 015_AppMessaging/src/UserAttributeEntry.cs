/*
 * Pairs a copy of a user attribute packet with its signatures. Clone builds new packets for the
 * attribute and every signature. AddSignature and CollectSignatures pass the stored objects
 * themselves.
 */
namespace App.Messaging
{
    using System;

    internal sealed class UserAttributeEntry : CloneableBase, ICloneable
    {
        private UserAttributePacket attributePacket = new UserAttributePacket();
        private ObjectList signatures = new ObjectList();

        public UserAttributeEntry()
        {
            this.attributePacket.Reset();
        }

        /// <summary>
        /// Copies the packet body into the existing attributePacket, so the argument is not kept.
        /// </summary>
        internal void SetAttributePacket(UserAttributePacket packet)
        {
            this.attributePacket.SetBody(packet.GetBody(), packet.GetBodyLength());
        }

        public UserAttributePacket GetAttributePacket()
        {
            return this.attributePacket;
        }

        public override object Clone()
        {
            UserAttributeEntry copy = new UserAttributeEntry();
            copy.SetAttributePacket(this.attributePacket);
            for (int i = 0; i < this.signatures.Size(); i++)
            {
                SignaturePacket item = new SignaturePacket();
                SignaturePacket source = (SignaturePacket) this.signatures.Get(i);
                item.SetBody(source.GetBody(), source.GetBodyLength());
                copy.signatures.Add(item);
            }
            return copy;
        }

        /// <summary>
        /// Appends the stored signature objects in insertion order, without copying them.
        /// </summary>
        public void CollectSignatures(ObjectList packets)
        {
            for (int i = 0; i < this.signatures.Size(); i++)
            {
                PgpPacket item = (PgpPacket) this.signatures.Get(i);
                packets.Add(item);
            }
        }

        public void AddSignature(SignaturePacket signature)
        {
            this.signatures.Add(signature);
        }
    }
}
