/*
 * A SEQUENCE of EncapsulatedContent entries: CreateChild yields a fresh entry for each member, and
 * Write encodes the children in list order, failing with error 222 at the first entry of another
 * type.
 */
using System;
namespace App.Messaging {
    internal sealed class ContentInfoSequence : ConstructedElement {
        public ContentInfoSequence(){
            base.Tag = 48;
        }
        
        protected internal override AlgorithmParams CreateChild(){
            return new EncapsulatedContent();
        }
        public override void Write(Asn1Writer writer){
            Asn1Writer inner = new Asn1Writer();
            for (int i = 0; i < this.Children.GetCount(); i++) {
                if ((this.Children.GetItem(i) is EncapsulatedContent) == false) {
                    throw new CodedException(222,"Type validation error in ContentInfos.");
                }
                ((EncapsulatedContent)this.Children.GetItem(i)).Encode(inner);
            }
            // Wrapping happens only after the loop, so a validation failure adds nothing to the
            // caller's writer.
            inner.WrapWithTag(this.Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
    }
}
