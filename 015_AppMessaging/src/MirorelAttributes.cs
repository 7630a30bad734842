/*
 * Stores named attributes as a map from name to slot index plus a list of slots, where each slot
 * holds a single value, an ObjectList3 for a multi-valued attribute, or null. Writers such as
 * SetValue, AddValue and SetIndexed resolve a name through FindIndex, take a fresh index from
 * NextIndex for a new name, and store through SetValueAt. Readers resolve names the same way and
 * read through GetValueAt. In case-insensitive mode writers lowercase names and lookups retry in
 * lowercase. A name without a colon also matches under each stored prefix. AddValue remembers the
 * slots it set to null, so a later value lands at position 1 of a list.
 */
using System;

namespace App.Messaging {
     internal sealed class MirorelAttributes {
          /// <summary>
          /// Highest slot index accepted. SetNameAt and AddNameAt throw above it, while SetValueAt
          /// silently ignores such indices.
          /// </summary>
          private const int MaxIndex = (int) 0x1000;
          /// <summary>
          /// Maps each attribute name to its boxed int slot index in values. CloneShallow shares
          /// this map between instances, and SetAttributes replaces it outright.
          /// </summary>
          private PropertyMap nameIndex;
          /// <summary>
          /// Slot list addressed by the indices stored in nameIndex. A slot holds a value, an
          /// ObjectList3 of values, or null.
          /// </summary>
          private ObjectList3 values;
          /// <summary>
          /// Prefixes tried in list order by FindIndexExact when a looked-up name has no colon, so
          /// "x" can resolve to a stored "p:x".
          /// </summary>
          private ObjectList3 prefixes;
          private bool caseSensitive;
          /// <summary>
          /// True while pendingIndices is non-empty. AddValue checks it before searching the list.
          /// </summary>
          internal bool hasPendingIndices = false;
          /// <summary>
          /// Builds a second instance over the very same map and lists, so writes through either
          /// one are seen by both. Pending-null tracking is not carried over; the new instance
          /// starts with its own empty list.
          /// </summary>
          public static MirorelAttributes CloneShallow(MirorelAttributes source) {
               return new MirorelAttributes(source.IsCaseSensitive(), source.nameIndex, source.values, source.GetPrefixes());
          }

          /// <summary>
          /// Copies into fresh containers: a new map with the same name-to-index pairs, and a new
          /// slot list of the same size holding the same element references. An ObjectList3 in a
          /// multi-valued slot therefore stays shared with the source. Prefixes and pending-null
          /// tracking start empty in the copy, and a null source gives null.
          /// </summary>
          public static MirorelAttributes Duplicate(MirorelAttributes source) {
               if(source == null) {
                    return null;
               }
               MirorelAttributes copy = new MirorelAttributes(source.IsCaseSensitive());
               PropertyMap names = copy.GetAttributes();
               IReadable keys = MirorelHelpers.GetBasicResult(source.nameIndex);
               while(keys.HasValue()) {
                    string name = (string) keys.GetValueObject();
                    int index = (int) source.nameIndex.Get(name);
                    names.Put(name, (object) index);
               }
               ObjectList3 copyValues;
               copyValues = copy.GetValues();
               // Sizing the list first lets SetAt fill each slot by position.
               copyValues.SetSize((int) source.values.Size());
               for(int i = 0; i < source.values.Size(); i++) {
                    copyValues.SetAt((object) source.values.Get(i), i);
               }
               return copy;
          }

          public void MergeFrom(MirorelAttributes other) {
               if(other == null) {
                    return;
               }
               // A source without names contributes nothing, even if its slot list holds values.
               if(other.nameIndex == null || other.nameIndex.Size() <= 0) {
                    return;
               }
               // When this set has no names, the source's pairs are copied as they stand, keeping
               // their indices, and this set's slots and prefixes are replaced by copies of the
               // source's. A null source list leaves the matching list here unchanged.
               if(nameIndex == null || nameIndex.Size() <= 0) {
                    if(nameIndex == null) {
                         nameIndex = new PropertyMap();
                    }
                    else {
                         nameIndex.Clear();
                    }
                    IReadable keys = MirorelHelpers.GetBasicResult(other.nameIndex);
                    while(keys.HasValue()) {
                         object key = keys.GetValueObject();
                         object index = other.nameIndex.Get(key);
                         nameIndex.Put(key, index);
                    }
                    if(other.values != null) {
                         if(this.values == null) {
                              this.values = new ObjectList3();
                         }
                         else {
                              this.values.Clear();
                         }
                         foreach(object value in other.values) {
                              this.values.Add(value);
                         }
                    }
                    if(other.prefixes != null) {
                         if(prefixes == null) {
                              prefixes = new ObjectList3();
                         }
                         else {
                              prefixes.Clear();
                         }
                         foreach(object prefix in other.prefixes) {
                              prefixes.Add(prefix);
                         }
                    }
               }
               else {
                    // Otherwise each source name is re-added through SetValue. That call keeps the
                    // existing index of a name already present here and gives new names an index
                    // from NextIndex, so source indices are not preserved. count sizes the
                    // index-to-name table as the larger of the source's name count and slot count.
                    int count = other.nameIndex.Size();
                    if(other.values != null && other.values.Size() > count) {
                         count = other.values.Size();
                    }
                    ObjectList3 extraNames = null;
                    string[] namesByIndex = new string[count];
                    int valueCount;
                    IReadable keys = MirorelHelpers.GetBasicResult(other.nameIndex);
                    while(keys.HasValue()) {
                         string name = (string) keys.GetValueObject();
                         if(name != null) {
                              int index = (int) other.nameIndex.Get(name);
                              // Names whose index falls outside the table are still merged, but
                              // with a null value. Example: two names at 0 and 5 with two slots
                              // give count 2, so the name at 5 goes to extraNames.
                              if(index < count) {
                                   namesByIndex[index] = name;
                              }
                              else {
                                   if(extraNames == null) {
                                        extraNames = new ObjectList3();
                                   }
                                   extraNames.Add((object) name);
                              }
                         }
                    }
                    valueCount = other.values == null ? 0 : other.values.Size();
                    // Walking in index order allocates new names here in the source's index order.
                    // A source index at or beyond the source's slot count yields null.
                    for(int i = 0; i < count; i++) {
                         string name = namesByIndex[i];
                         if(name != null) {
                              SetValue(name, i < valueCount ? other.values.Get(i) : null);
                         }
                    }
                    if(extraNames != null) {
                         for(int i = 0; i < extraNames.Size(); i++) {
                              SetValue((string) extraNames.Get(i), null);
                         }
                    }
               }
          }

          /// <summary>
          /// Slot indices that AddValue set to null. A later AddValue on one of them starts a list
          /// with null at position 0 and removes the index from this list.
          /// </summary>
          internal ItemList2<int> pendingIndices = new ItemList2<int>();

          /// <summary>
          /// Case-insensitive by default, with empty containers.
          /// </summary>
          public MirorelAttributes() {
               this.caseSensitive = false;
               this.prefixes = new ObjectList3();
               this.nameIndex = new PropertyMap();
               this.values = new ObjectList3();
          }

          public MirorelAttributes(bool isCaseSensitive) {
               this.caseSensitive = isCaseSensitive;
               this.prefixes = new ObjectList3();
               this.nameIndex = new PropertyMap();
               this.values = new ObjectList3();
          }

          /// <summary>
          /// Adopts the given containers without copying; CloneShallow relies on this to share
          /// state.
          /// </summary>
          public MirorelAttributes(bool isCaseSensitive, PropertyMap names, ObjectList3 valueList, ObjectList3 prefixList) {
               this.caseSensitive = isCaseSensitive;
               this.prefixes = prefixList;
               this.nameIndex = names;
               this.values = valueList;
          }

          public bool IsCaseSensitive() {
               return caseSensitive;
          }

          public void SetCaseSensitive(bool value) {
               // Moving to case-insensitive is refused once names exist. Names stored while
               // case-sensitive keep their case, so the lowercase lookup retry would not reach
               // them. Moving to case-sensitive is always allowed.
               if(value == false && nameIndex.Size() > 0) {
                    throw new MirorelException("MIRORELItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
               }
               caseSensitive = value;
          }

          public PropertyMap GetAttributes() {
               return this.nameIndex;
          }

          public void SetAttributes(PropertyMap names) {
               this.nameIndex = names;
          }

          /// <summary>
          /// Plain map lookup with no prefix or lowercase retry, unlike FindIndex. A missing name
          /// gives -1.
          /// </summary>
          public int GetIndexOf(string name) {
               if(this.nameIndex.ContainsKey(name)) {
                    return (int) this.nameIndex.Get(name);
               }
               else {
                    return -1;
               }
          }

          public ObjectList3 GetValues() {
               return this.values;
          }

          /// <summary>
          /// Stores the given string itself as the value of slot index. An index outside 0 through
          /// MaxIndex throws here, instead of being ignored as in SetValueAt.
          /// </summary>
          public void SetNameAt(string name, int index) {
               if(index < 0 || index > MaxIndex) {
                    throw new MirorelException("mirorel:item", "Invalid index " + index);
               }
               SetValueAt(name, index);

          }

          /// <summary>
          /// Adds a string at a position inside slot index. A single-string slot is replaced at
          /// position 0; otherwise it becomes a list with the old string at 0, padding nulls and
          /// the new string last, so old "x" with position 3 gives ["x", null, null, name]. A list
          /// slot is padded to position and then appended to, so a list already longer than
          /// position gets the string at its end. A null or other slot throws.
          /// </summary>
          public void AddNameAt(string name, int index, int position) {
               if(index < 0 || index > MaxIndex) {
                    throw new MirorelException("mirorel:item", "Invalid index " + index);
               }
               object current = this.values.Get(index);
               if(current is string) {
                    if(position == 0) {
                         SetValueAt(name, index);
                    }
                    else {
                         ObjectList3 list = new ObjectList3();
                         list.Add((string) current);
                         while(list.Size() < position) {
                              list.Add(null);
                         }
                         list.Add(name);
                         SetValueAt(list, index);
                    }
               }
               else if(current is ObjectList3) {
                    ObjectList3 list = (ObjectList3) current;
                    while(list.Size() < position) {
                         list.Add(null);
                    }
                    list.Add(name);
                    SetValueAt(list, index);
               }
               else {
                    throw new MirorelException("mirorel:item", "Unknown data type at index: " + index);
               }
          }

          public void SetValueAt(object value, int index) {
               // Out-of-range indices are dropped without error.
               if(index < 0 || index > MaxIndex) {
                    return;
               }
               // Grows the slot list so that index exists: index 5 on a list of 2 slots makes it 6
               // slots long.
               if(this.values.Size() < (int) (index + 1)) {
                    this.values.SetSize(index + 1);
               }
               this.values.SetAt(value, index);
          }

          public object GetValue(string name) {
               // An unknown name yields -1 here, which GetValueAt turns into null.
               int index = FindIndex(name);
               return GetValueAt(index);
          }

          public object GetValueAt(int index) {
               // Any index outside the list, including -1, reads as null.
               if(index < 0 || (index + 1) > values.Size()) {
                    return null;
               }
               return this.values.Get(index);
          }

          /// <summary>
          /// A plain string only answers position 0. A list answers any position below its size,
          /// and every other combination gives null. A non-string list element makes the cast
          /// throw.
          /// </summary>
          public string GetStringAt(int index, int position) {
               string result = null;
               if(index < 0 || (index + 1) > this.values.Size()) {
                    return null;
               }
               object value = this.values.Get(index);
               if(value is string && position == 0) {
                    result = (string) value;
               }
               else if(value is ObjectList3 && (((ObjectList3) value).Size() > position)) {
                    result = (string) ((ObjectList3) value).Get(position);
               }

               return result;
          }

          /// <summary>
          /// A single string is wrapped in a new one-element list. A multi-valued slot's own list
          /// is returned, so changes to that result alter the stored attribute. Null or other slot
          /// values give null.
          /// </summary>
          public ObjectList3 GetValueList(string name) {
               ObjectList3 list = null;
               object value = this.GetValue(name);
               if(value is string) {
                    list = new ObjectList3();
                    list.Add(value);
               }
               else if(value is ObjectList3) {
                    list = (ObjectList3) value;
               }
               return list;
          }

          /// <summary>
          /// A negative position means no position was given. For a list this is allowed only when
          /// the list has at most one entry, and entry 0 is then read: ["a","b"] with -1 throws,
          /// with 1 gives "b" and with 5 gives null. A single value answers positions 0 and below
          /// and gives null for higher positions.
          /// </summary>
          public object GetSingleValue(string name, int position) {
               object value = this.GetValue(name);

               if(value is ObjectList3) {
                    ObjectList3 list = (ObjectList3) value;
                    if((list.Size() > 1) && (position < 0)) {
                         throw new MirorelException("mirorel:item", "More than one value is available for the attribute '" + name + "'. Please be explicit by using a name of the form attrname#1.");
                    }
                    if(position < 0) {
                         position = 0;
                    }
                    value = (position < list.Size()) ? list.Get(position) : null;
               }
               else if(position > 0) { // attribute is not multi-valued, so must return attribute only if the index is 0.
                    value = null;
               }
               return value;
          }

          public void SetValues(ObjectList3 valueList) {
               this.values = valueList;
          }

          public ObjectList3 GetPrefixes() {
               return prefixes;
          }

          public void SetPrefixes(ObjectList3 prefixList) {
               prefixes = prefixList;
          }

          /// <summary>
          /// Puts into result, each with an empty-string value, every stored name whose prefix and
          /// local name both match the options, and only when options.Realm is false.
          /// </summary>
          public void CollectMatching(ConnectionOptions options, PropertyMap result, bool flag) {
               IReadable keys = MirorelHelpers.GetBasicResult(nameIndex);
               while(keys.HasValue()) {
                    int separator = 0;
                    bool prefixMatches = false;
                    bool nameMatches = false;
                    string fullName = (string) keys.GetValueObject();
                    string prefix = "";
                    string localName = "";

                    // The name splits at its first colon unless an '@' comes before that colon.
                    // "ns:attr" gives prefix "ns" and local name "attr", while "u@h:p" stays whole
                    // as the local name with an empty prefix.
                    separator = fullName.IndexOf(':');
                    if(separator != -1) {
                         int at = fullName.IndexOf('@');
                         if(at >= 0 && separator > at) {
                              separator = -1;
                         }
                    }
                    if(separator != -1) {
                         prefix = StringHelper.Substring(fullName, 0, separator);
                         localName = StringHelper.Substring(fullName, separator + 1);
                    }
                    else {
                         localName = fullName;
                    }

                    // With a Token set, the prefix is wildcard-matched against it; otherwise
                    // unprefixed names match.
                    if(options.Token != null) {
                         if(WildcardMatcher.Match(prefix, options.Token)) {
                              prefixMatches = true;
                         }
                    }
                    else {
                         // for all namespaces
                         if(prefix.Equals("")) {
                              prefixMatches = true;
                         }
                         // When the flag is on, a Scheme of "*" lets names with any prefix match.
                         // A null Scheme does not match here.
                         if(FeatureFlags.IsEnabled(5) && "*".Equals(options.Scheme)) {
                              prefixMatches = true;
                         }
                    }

                    // A null Scheme matches no name. Persistent options wildcard-match the local
                    // name against Scheme; otherwise the two must be equal.
                    if(options.Scheme != null) {
                         if(options.Persistent) {
                              if(WildcardMatcher.Match(localName, options.Scheme)) {
                                   nameMatches = true;
                              }
                         }
                         else if(options.Scheme.Equals(localName)) {
                              nameMatches = true;
                         }
                    }
                    if((prefixMatches == true) & (nameMatches == true) && !(options.Realm)) {
                         result.Put(fullName, "");
                    }
               }
          }

          /// <summary>
          /// Lookup with the prefix fallback and, in case-insensitive mode, the lowercase retry.
          /// </summary>
          public int FindIndex(string name) {
               return FindIndexCase(name, false);
          }

          /// <summary>
          /// Returns -1 for an empty set or for a null or empty name. exactOnly suppresses the
          /// lowercase retry. Otherwise the retry runs only when the set is case-insensitive and
          /// lowercasing changes the name, so a missing "Color" is tried again as "color".
          /// </summary>
          public int FindIndexCase(string name, bool exactOnly) {
               int index = -1;
               if(nameIndex.Size() <= 0 || name == null || name.Length <= 0) {
                    return index;
               }
               index = FindIndexExact(name);
               if(index == -1 && caseSensitive == false && exactOnly == false) {
                    string lower = MirorelHelpers.ToLowerText(name);
                    if(!name.Equals(lower)) {
                         index = FindIndexExact(lower);
                    }
               }
               return index;
          }

          /// <summary>
          /// Tries the name as given, then, only for a name without a colon, prefix + ":" + name
          /// for each prefix in list order, stopping at the first hit. With prefixes ["a","b"] and
          /// name "x", the lookups are "x", "a:x" and "b:x".
          /// </summary>
          private int FindIndexExact(string name) {
               object index = nameIndex.Get(name);
               if(index == null && name.IndexOf(':') == -1) {
                    for(int i = 0; i < prefixes.Size(); i++) {
                         string prefix = (string) prefixes.Get(i);
                         index = nameIndex.Get(prefix + ":" + name);
                         if(index != null) {
                              break;
                         }
                    }
               }
               if(index == null) {
                    return -1;
               }
               return (int) index;
          }

          /// <summary>
          /// Delegates to SetIndexed and reports true; exceptions from SetIndexed still propagate.
          /// </summary>
          public bool TrySetIndexed(string name, string value, int position, bool flag) {
               this.SetIndexed(name, value, position);
               return true;
          }

          /// <summary>
          /// Appends a value to an attribute, turning a single value into a list. The name is
          /// lowercased first when the set is case-insensitive, so the lookup below runs with
          /// exactOnly set and skips the lowercase retry.
          /// </summary>
          public void AddValue(string name, string value) {
               if(caseSensitive == false) {
                    name = MirorelHelpers.ToLowerText(name);
               }

               int index = FindIndexCase(name, caseSensitive == false);
               if(index == -1) {
                    // New names take the next index, past every slot and every index in use.
                    index = NextIndex();
                    nameIndex.Put(name, index);
                    this.SetValueAt(value, index);
                    // Store even the null values, so the item can restore its requested attributes to null.
                    if(value == null) {
                         pendingIndices.Add(index);
                         hasPendingIndices = true; // means that the list is not empty
                    }
               }
               else {
                    // For a known name, an empty slot either receives the value directly or, if it
                    // holds a recorded null, becomes [null, value]. AddValue("a", null) followed
                    // by AddValue("a", "x") leaves a list with null at position 0 and "x" at
                    // position 1.
                    object current = null;
                    if(this.values.Size() > index) {
                         current = this.values.Get(index);
                    }
                    if(current == null) {
                         int pending = -1;
                         if(hasPendingIndices == true) {
                              pending = pendingIndices.IndexOf(index);
                         }
                         if(pending >= 0) {
                              // Prepare for a multivalued attribute.
                              ObjectList3 list = new ObjectList3();
                              list.Add(null); // Put null in the first item.
                              list.Add(value);
                              this.SetValueAt(list, index);
                              pendingIndices.RemoveAt(pending);
                              if(pendingIndices.Size() == 0) {
                                   hasPendingIndices = false;
                              }
                         }
                         else {
                              this.SetValueAt(value, index);
                              // Store even the null values, so the item can restore its requested attributes to null.
                              if(value == null) {
                                   pendingIndices.Add(index);
                                   hasPendingIndices = true; // means that the list is not empty
                              }
                         }
                    }
                    else {
                         // A string slot becomes [old, new]; a list slot is appended to in place.
                         if(current is string) {
                              ObjectList3 list = new ObjectList3();
                              list.Add(current);
                              list.Add(value);
                              this.SetValueAt(list, index);
                         }
                         else if(current is ObjectList3) {
                              ((ObjectList3) current).Add(value);
                         }
                    }
               }
          }

          /// <summary>
          /// Sets one position of an attribute. Position -1 replaces the whole value, and position
          /// 0 on a single-valued or unknown name also replaces it.
          /// </summary>
          public void SetIndexed(string name, string value, int position) {
               if(position == -1) {
                    this.SetValue(name, value);
                    return;
               }

               object current = null;
               int index = FindIndex(name);
               if(index == -1) {
                    if(position == 0) {
                         this.SetValue(name, value);
                    }
               }
               else {
                    if(this.values.Size() > index) {
                         current = this.values.Get(index);
                    }
               }
               // A higher position, or an existing list, goes to list handling. A non-list slot is
               // rebuilt as [current, padding nulls, value], so an unknown name with position 2
               // ends as [null, null, value]. An existing list is padded to position + 1 entries
               // and the entry at position is overwritten: ["a"] with position 2 becomes ["a",
               // null, value].
               if(current is ObjectList3 || position > 0) {
                    ObjectList3 list = null;
                    if(current is ObjectList3 == false) {
                         list = new ObjectList3();
                         list.Add(current);
                         while(list.Size() < position) {
                              list.Add(null);
                         }
                         list.Add(value);
                         this.SetValue(name, list);
                    }
                    else {
                         list = (ObjectList3) current;
                         while(list.Size() <= position) {
                              list.Add(null);
                         }
                         list.Set(position, value); // Replace the value rather than inserting.
                    }
               }
               else {
                    this.SetValue(name, value);
               }
          }

          /// <summary>
          /// Replaces an attribute's whole slot. The name is lowercased when the set is
          /// case-insensitive, and a new name gets an index from NextIndex.
          /// </summary>
          public void SetValue(string name, object value) {
               if(caseSensitive == false) {
                    name = MirorelHelpers.ToLowerText(name);
               }
               int index = FindIndex(name);
               if(index == -1) {
                    index = NextIndex();
                    nameIndex.Put(name, index);
               }
               SetValueAt(value, index);
          }

          /// <summary>
          /// With null, only the slot list is replaced. The names stay mapped, but because the new
          /// list is empty their values read as null until rewritten.
          /// </summary>
          public void RemoveNames(ObjectList3 names) {
               if(names == null) {
                    // delete all the attributes
                    this.values = new ObjectList3();
                    return;
               }

               // Each removed name loses its map entry, and its slot is set to null rather than
               // removed, so other names keep their indices. The freed slot is not handed out
               // again, because NextIndex starts from the list size.
               for(int i = 0; i < names.Size(); i++) {
                    string name = caseSensitive ? (string) names.Get(i) : MirorelHelpers.ToLowerText((string) names.Get(i));
                    int index = FindIndexCase(name, caseSensitive == false);
                    if(index != -1) {
                         this.nameIndex.Remove(name);
                         if(this.values.Size() > index) {
                              values.SetAt(null, index);
                         }
                    }
               }
          }

          /// <summary>
          /// Returns one past the highest index in use, taking the list size into account. With 3
          /// slots and a name mapped to 7 the result is 8; with an empty set it is 0.
          /// </summary>
          private int NextIndex() {
               int next = this.values.Size();
               IReadable keys = MirorelHelpers.GetBasicResult(nameIndex);
               while(keys.HasValue()) {
                    int used = (int) nameIndex.Get(keys.GetValueObject()) + 1;
                    if(used > next) {
                         next = used;
                    }
               }
               return next;
          }

          /// <summary>
          /// Writes one line per slot in the form "[i]=value", ending each line with CRLF.
          /// </summary>
          public override string ToString() {
               TextBuilder builder = new TextBuilder();
               for(int i = 0; i < this.values.Size(); i++) {
                    // A multi-valued slot is written through the list's own ToString.
                    object slot = this.values.Get(i);
                    string value = slot is ObjectList3 ? slot.ToString() : (string) slot;
                    builder.Append("[").Append(i).Append("]").Append("=");
                    builder.Append(value);
                    builder.Append("\r\n");
               }
               return builder.ToString();
          }
     }
}
