/*
 * Attribute2 subtype that BagAttributeSet requires of each member.
 */
namespace App.Messaging {
    internal sealed class BagAttribute : Attribute2 {
        public BagAttribute(){
        }
    }
}
