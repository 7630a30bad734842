/*
 * Wraps a DataRecord and exposes its attributes through the DataRow2 and MelmeTro.MIRORELItem
 * interfaces, mostly by forwarding each call to the record. Each mutator first checks the writable
 * flag and throws ReadOnlyItemException when it is false. Several setters also prepend the
 * configured prefix to names that have no colon. Getters pass lookupCase through to the record,
 * and the positional getter turns the caller's zero-based position into the record's one-based
 * form.
 */
using System;
using System.Collections;

namespace App.Messaging
{
    // This class provides a view of an MIROREL item.
    internal sealed class MirorelItemView : DataRow2, MelmeTro.MIRORELItem {
        private string prefix;
        /// <summary>
        /// Set by SetPrefix as the prefix plus a colon, ready to prepend to unqualified names.
        /// </summary>
        private string prefixWithColon;
        private DataRecord data;
        /// <summary>
        /// False unless set by the two-argument constructor or SetWritable, so a view is read-only
        /// by default.
        /// </summary>
        private bool writable;
        /// <summary>
        /// Passed to the record's name lookups as their case flag; true unless SetLookupCase
        /// changes it.
        /// </summary>
        private bool lookupCase = true;

        /// <summary> 
        /// Returns a dictionary holding the first value of each attribute
        /// of the current item's view.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> AsDictionary {
            // Names whose first value throws on reading are left out rather than failing the whole
            // dictionary.
            get {
                System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>(); 
                String[] names = GetNames();
                foreach (String key in names) {
                    string value = String.Empty;
                    try {
                        value = GetValueAt(key, 0);
                    }
                    catch (Exception) {
                        continue;
                    }
                    result.Add(key, value); 
                }
                return result; 
            }
        }

        /// <summary>
        /// Creates a read-only view, since writable keeps its default.
        /// </summary>
        public MirorelItemView(DataRecord record) {
            data = record;
        }

        public MirorelItemView(DataRecord record, bool isWritable) {
            data = record;
            writable = isWritable;
        }

        public void SetLookupCase(bool value) {
            lookupCase = value;
        }

        public void SetValueWithPrefix(string name, string value) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            // The prefix applies only to names without a colon: with prefix "p", "x" becomes "p:x"
            // while "q:x" is kept as it is.
            if(prefix != null) {
                if(name.IndexOf(":") == -1) {
                    name = prefixWithColon + name;
                }
            }
            data.SetAttr(name, value);
        }

        public void SetValues(string name, ObjectList3 values) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            if(prefix != null) {
                if(name.IndexOf(":") == -1) {
                    name = prefixWithColon + name;
                }
            }
            data.SetAttrValues(name, values);
        }

        /// <summary>
        /// A null list is ignored. An ArrayList that is not already an ObjectList3 is passed
        /// through the ObjectList3 constructor, and the writable check happens in SetValues.
        /// </summary>
        public void SetValueList(string name, ArrayList values) {
            if(values == null) {
                return;
            }
            ObjectList3 list = null;
            if(values is ObjectList3) {
                list = (ObjectList3) values;
            }
            else {
                list = new ObjectList3(values);
            }
            this.SetValues(name, list);
        }

        public void Clear() {
            // Shares ClearAttribute's writable check and passes a null name to the record.
            this.ClearAttribute(null);
        }

        /// <summary>
        /// Unlike the setters, this method adds no prefix to name.
        /// </summary>
        public void ClearAttribute(string name) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            data.ClearAttr(name);
        }

        /// <summary>
        /// Only another MirorelItemView with the same indexed mode can be copied from. Child records
        /// are appended by reference, not cloned. For indexed items the hashtable and list are
        /// shared with the source.
        /// </summary>
        public void CopyFrom(DataRow2 source) {
            MirorelItemView view = null;
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            // A null source fails this type test and gets the same exception as a foreign item.
            if(source is MirorelItemView) {
                view = (MirorelItemView) source;
            }
            else {
                throw new MirorelException("mirorel:item", "The item specified to copy the values from is not an MelmeTro item.");
            }
            DataRecord sourceData = view.GetData();
            // The XOR is true when exactly one side is indexed.
            if(sourceData.IsIndexed() ^ this.IsIndexed()) {
                throw new MirorelException("mirorel:item", "You can only copy from similar items.");
            }

            ObjectList3 targetChildren = null;
            ObjectList3 sourceChildren = null;
            if(sourceData.IsIndexed()) {
                data.SetNameIndex(sourceData.GetNameIndex());
                data.SetSlotValues(sourceData.GetSlotValues());
                ObjectList3 targetList = data.GetLinks();
                ObjectList3 sourceList = sourceData.GetLinks();
                // When both records hold the same list object, the copy is skipped. Otherwise the
                // loop would append to the very list it reads, whose size grows with every pass.
                if(targetList != sourceList) {
                    for(int i = 0; i < sourceList.Size(); i++) {
                        DataRecord child = (DataRecord) sourceList.Get(i);
                        targetList.Add(child);
                    }
                }
                return;
            }
            // Non-indexed records take over the source's attributes through SetAttrs, then append
            // the source's children in the same way.
            data.SetAttrs(sourceData.GetAttrs());
            targetChildren = data.GetLinks();
            sourceChildren = sourceData.GetLinks();
            if(targetChildren != sourceChildren) {
                for(int i = 0; i < sourceChildren.Size(); i++) {
                    DataRecord child = (DataRecord) sourceChildren.Get(i);
                    targetChildren.Add(child);
                }
            }
        }

        public int IndexOfName(string name) {
            return data.IndexOfAttr(name);
        }

        public string GetValue(string name) {
            return data.GetAttr(name, lookupCase);
        }

        /// <summary>
        /// Converts the zero-based position to the record's one-based form: position 0 asks for
        /// value 1.
        /// </summary>
        public string GetValueAt(string name, int position) {
            return data.GetAttrAt(name, lookupCase, position + 1);
        }

        public string GetValueByIndex(int index) {
            return data.GetFirstValueAt(index);
        }

        public string GetValueAtIndex(int index, int position) {
            return data.GetStringAt(index, position);
        }

        public int GetCount(string name) {
            return data.CountAttr(name, lookupCase);
        }

        public int GetCountAt(int index) {
            return data.GetValueCountAt(index);
        }

        public DataRecord GetData() {
            return data;
        }

        public string GetNameOf(string name) {
            return data.GetAttrDefault(name);
        }

        public bool IsWritable() {
            return writable;
        }

        public string[] GetNames() {
            return this.GetNamesWithPrefix(null);
        }

        public string[] GetNamesWithPrefix(string pattern) {
            ObjectList3 list = data.ListAttrs(pattern, lookupCase);
            string[] names = new string[list.Size()];
            for(int i = 0; i < list.Size(); i++) {
                names[i] = (string) list.Get(i);
            }
            return names;
        }

        public void SetAttributeValue(string name, string value) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            if(prefix != null) {
                if(name.IndexOf(":") == -1) {
                    name = prefixWithColon + name;
                }
            }
            data.WriteAttr(name, value);
        }

        /// <summary>
        /// Indexed records take the zero-based position directly. Other records get a suffixed
        /// name, so "color" at position 1 is written as "color#2".
        /// </summary>
        public void SetValueAtName(string name, string value, int position) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            if(prefix != null) {
                if(name.IndexOf(":") == -1) {
                    name = prefixWithColon + name;
                }
            }
            if(data.IsIndexed()) {
                data.SetValueAtPosition(name, value, position);
                return;
            }
            data.WriteAttr(name + "#" + (position + 1), value);
        }

        public void SetValueByIndex(int index, string value) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            data.SetValueAt(index, value);
        }

        public void SetValueAtIndex(int index, string value, int position) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            data.SetValueAtPosition(index, value, position);
        }

        public void SetPrefix(string value) {
            // A null value is ignored, so a prefix once set stays in effect.
            if(value != null) {
                prefix = value;
                prefixWithColon = value + ":";
            }
        }

        public void SetData(DataRecord record) {
            data = record;
        }

        /// <summary>
        /// Forwards to the record's ResetAttr after the writable check, using the name without any
        /// prefix.
        /// </summary>
        public void AppendValue(string name, string value) {
            if(!writable) {
                throw new ReadOnlyItemException();
            }
            data.ResetAttr(name, value);
        }
        public void SetWritable(bool value) {
            writable = value;
        }
        /// <summary>
        /// Renders an HTML table with one row per value. When a name has several values, each label
        /// gets a one-based suffix such as "tag#1" and "tag#2". An exception while reading a name
        /// drops that name's remaining rows, and the table continues with the next name.
        /// </summary>
        public override string ToString() {
            string html = "<table>";
            string[] names = GetNames();
            foreach(string name in names) {
                try {
                    string value = "";
                    int count = GetCount(name);
                    for(int i = 0; i < count; i++) {
                        string label = name;
                        if(count > 1) {
                            label += "#" + (i + 1);
                        }
                        value = GetValueAt(name, i);
                        html += "<tr>";
                        html = html + "<td>" + label + "</td>";
                        html = html + "<td>" + value + "</td>";
                        html += "</tr>";
                    }
                }
                catch(Exception) {
                }
            }
            html += "</table>";
            return html;
        }

        public void SetItemCaseSensitive(bool value) {
            data.SetCaseSensitive(value);
        }

        public bool IsIndexed() {
            return data.IsIndexed();
        }

        public Hashtable GetHashtable() {
            return data.GetNameIndex();
        }

        /// <summary>
        /// A Hashtable that is not already a PropertyMap is passed through the PropertyMap
        /// constructor before it becomes the record's name index.
        /// </summary>
        public void SetHashtable(Hashtable table) {
            PropertyMap map = null;
            if(table is PropertyMap) {
                map = (PropertyMap) table;
            }
            else {
                map = new PropertyMap(table);
            }
            data.SetNameIndex(map);
        }

        public ArrayList GetArrayList() {
            return data.GetSlotValues();
        }

        /// <summary>
        /// Same pattern for slot values: a plain ArrayList goes through the ObjectList3
        /// constructor.
        /// </summary>
        public void SetArrayList(ArrayList list) {
            ObjectList3 values = null;
            if(list is ObjectList3) {
                values = (ObjectList3) list;
            }
            else {
                values = new ObjectList3(list);
            }
            data.SetSlotValues(values);
        }
    

        // The script API's item (017's MIRORELItem) is this view under other names.
        string MelmeTro.MIRORELItem.GetAttr(string name) {
            return GetValue(name);
        }

        string MelmeTro.MIRORELItem.GetAttr(string name, int index) {
            return GetValueAt(name, index);
        }

        int MelmeTro.MIRORELItem.GetAttrCount(string name) {
            return GetCount(name);
        }

        string[] MelmeTro.MIRORELItem.ListAttrs() {
            return GetNames();
        }

        string[] MelmeTro.MIRORELItem.ListAttrs(string pattern) {
            return GetNamesWithPrefix(pattern);
        }

        void MelmeTro.MIRORELItem.SetAttr(string name, string value) {
            SetAttributeValue(name, value);
        }

        void MelmeTro.MIRORELItem.CopyFrom(MelmeTro.MIRORELItem item) {
            // An item that is not a DataRow2 becomes null through as, and CopyFrom then rejects
            // it.
            CopyFrom(item as DataRow2);
        }

        bool MelmeTro.MIRORELItem.IsVectorItem() {
            return IsIndexed();
        }

        void MelmeTro.MIRORELItem.UseVectorItem(bool value) {
            // Forwards to SetItemCaseSensitive, which sets the record's case flag.
            SetItemCaseSensitive(value);
        }

        Hashtable MelmeTro.MIRORELItem.GetKeyIndex() {
            return GetHashtable();
        }

        void MelmeTro.MIRORELItem.SetKeyIndex(Hashtable keyIndex) {
            SetHashtable(keyIndex);
        }

        void MelmeTro.MIRORELItem.SetValues(ArrayList values) {
            SetArrayList(values);
        }
    }
}
