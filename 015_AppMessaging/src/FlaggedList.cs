/*
 * An ItemList of ExpressionNode with one boolean mark, set by the constructor and only ever
 * cleared afterwards by ClearMark.
 */
namespace App.Messaging
{
    internal class FlaggedList : ItemList<ExpressionNode> {
        private bool marked;
        public FlaggedList(bool marked) {
            this.marked = marked;
        }
        public bool IsMarked() {
            return marked;
        }
        public void ClearMark() {
            marked = false;
        }
    }
}
