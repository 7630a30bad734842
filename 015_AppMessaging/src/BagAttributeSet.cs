/*
 * Holds a DER SET (tag 49) of bag attributes; decoding builds its members through CreateChild, and
 * encoding rejects any child that is not a BagAttribute with error 222.
 */
using System;
namespace App.Messaging {
    internal sealed class BagAttributeSet : ConstructedElement {
        public BagAttributeSet() {
            this.Tag = 49;
        }
        public override void Write(Asn1Writer writer) {
            Asn1Writer inner = new Asn1Writer();
            for (int i = 0; i < this.Children.GetCount(); i++) {
                if ((this.Children.GetItem(i) is BagAttribute) == false) {
                    throw new CodedException(222, "Type validation error in PKCS12AttrSet.");
                }
                ((BagAttribute)this.Children.GetItem(i)).Encode(inner);
            }
            inner.WrapWithTag(this.Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
        /// <summary>
        /// Member factory: always a new, empty BagAttribute.
        /// </summary>
        protected internal override AlgorithmParams CreateChild(){
            return new BagAttribute();
        }
    }
}
