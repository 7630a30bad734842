/*
 * A SEQUENCE of SafeBag entries: each member is created as a new SafeBag, and Write emits the bags
 * in list order, throwing error 222 at the first child of another type.
 */
using System;
namespace App.Messaging {
    internal sealed class SafeContentsSequence : ConstructedElement {
        public SafeContentsSequence(){
            Tag = 48;
        }
        protected internal override AlgorithmParams CreateChild(){
            return new SafeBag();
        }
        public override void Write(Asn1Writer writer){
            Asn1Writer inner = new Asn1Writer();
            for (int i = 0; i < Children.GetCount(); i++) {
                if ((Children.GetItem(i) is SafeBag) == false) {
                    throw new CodedException(222,"Type validation error in SafeContents.");
                }
                ((SafeBag)Children.GetItem(i)).Write(inner);
            }
            inner.WrapWithTag(Tag);
            writer.WriteRaw(inner.ToByteArray());
        }
    }
}
