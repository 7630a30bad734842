/*
 * An ItemList of ColumnNode with a stored current index that starts at -1. The index is only kept
 * and returned, never checked against the list size. AsList returns this same object, not a copy.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal partial class QueryResolver : StatementNode<IDataConnection> {
        public sealed class ClauseNodeSet : ItemList<ColumnNode>, ClauseNodes {
            private int currentIndex;
            public ClauseNodeSet() {
                currentIndex = -1;
            }
            public int GetCurrentIndex() {
                return currentIndex;
            }
            public void SetCurrentIndex(int index) {
                currentIndex = index;
            }
            public ItemList<ColumnNode> AsList() {
                return this;
            }
            public void AddTable(ColumnNode node) {
                Add(node);
            }
        }
    }
}
