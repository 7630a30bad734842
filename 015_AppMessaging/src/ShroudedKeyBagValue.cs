/*
 * EncryptedPrivateKeyInfo subtype that SafeBag uses to decode shrouded key bags.
 */
namespace App.Messaging {
    internal sealed class ShroudedKeyBagValue : EncryptedPrivateKeyInfo {
        public ShroudedKeyBagValue(){
        }
    }
}
