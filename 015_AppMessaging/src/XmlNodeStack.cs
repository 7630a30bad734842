/*
 * Keeps a stack of XmlNodeCursor objects, one per open path, with writerIndex pointing at the top
 * entry. The methods ending in All apply the same child, attribute, text or move-up to every open
 * cursor, while the methods ending in At target a single stack position. Pop releases the top
 * cursor before removing it.
 */
using System;

namespace App.Messaging {
    internal class XmlNodeStack {
        private ItemList2<XmlNodeCursor> writerList;
        private int writerIndex = -1;

        /// <summary>
        /// Read only by Push, so changing it affects cursors pushed afterwards and not those
        /// already open.
        /// </summary>
        private bool showFormatting = true;
        public XmlNodeStack() {
            writerList = new ItemList2<XmlNodeCursor>();
            writerIndex = -1;
        }
        public void SetEncodeOutput(bool showFormatting) {
            this.showFormatting = showFormatting;
        }
        public bool IsEmpty() {
            return writerIndex < 0;
        }
        public int GetCount() {
            return writerIndex + 1;
        }
        public void Push(String xpath) {
            writerList.Add(new XmlNodeCursor(xpath, showFormatting));
            writerIndex++;
        }
        public void Pop() {
            writerList.Get(writerIndex).Release();
            writerList.RemoveAt(writerIndex);
            writerIndex--;
        }
        /// <summary>
        /// An empty stack reports false here, so callers must check IsEmpty to tell an empty stack
        /// from a non-empty top cursor.
        /// </summary>
        public bool CurrentIsEmpty() {
            if (writerIndex < 0) {
                return false;
            }

            return writerList.Get(writerIndex).IsEmpty();
        }
        public bool ContainsName(String xpath) {
            for (int i = 0; i <= writerIndex; i++) {
                if (writerList.Get(i).GetName().Equals(xpath)) {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// CurrentName and CurrentXml index the top entry, so they need a non-empty stack.
        /// </summary>
        public String CurrentName() {
            return writerList.Get(writerIndex).GetName();

        }
        public String CurrentXml() {
            return writerList.Get(writerIndex).ToString();
        }
        public void AddChildAt(String nodeName, int index) {
            writerList.Get(index).AddChild(nodeName);
        }
        public void AddChildToAll(String nodeName) {
            for (int i = 0; i <= writerIndex; i++) {
                writerList.Get(i).AddChild(nodeName);
            }
        }
        public void MoveUpAll() {
            for (int i = 0; i <= writerIndex; i++) {
                writerList.Get(i).MoveUp();
            }
        }
        public void SetAttributeAll(String name, String value) {
            for (int i = 0; i <= writerIndex; i++) {
                writerList.Get(i).AddAttribute(name, value);
            }
        }
        public void SetAttributeAt(String name, String value, int index) {
            writerList.Get(index).AddAttribute(name, value);
        }
        public void SetTextAll(String content) {
            for (int i = 0; i <= writerIndex; i++) {
                writerList.Get(i).SetText(content);
            }
        }
        /// <summary>
        /// Resets each cursor and then empties the stack.
        /// </summary>
        public void Clear() {
            foreach(XmlNodeCursor currWriter in writerList) {
                currWriter.Reset();
            }

            writerList.Clear();

            writerIndex = -1;
        }
        /// <summary>
        /// Releases every cursor but leaves them on the stack and writerIndex unchanged.
        /// </summary>
        public void DisposeAll() {
            foreach(XmlNodeCursor currWriter in writerList) {
                currWriter.Release();
            }
        }
    }
}
