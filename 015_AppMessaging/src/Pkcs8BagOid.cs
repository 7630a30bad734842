/*
 * PrivateKeyInfo subtype with no members of its own.
 */
namespace App.Messaging {
    internal sealed class Pkcs8BagOid : PrivateKeyInfo {
        public Pkcs8BagOid(){
        }
    }
}
