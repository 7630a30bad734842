using System;

namespace App.Messaging
{
    //
    // Specialized class to hold a collection case-sensitive objects that allow for
    // sorting and subsetting
    //
    internal abstract partial class ItemCollectionBase<Pff>
    {
        /// <summary>
        /// These names are off by one from their comments: Like checks starts-with, StartsWith
        /// checks ends-with, EndsWith checks contains, Contains checks match, and ReverseLike
        /// checks equality, as MatchesRule shows. The values are LikePattern's kinds (1 exact,
        /// 2 "x%", 3 "%x", 4 "%x%") and 5 for a whole LIKE pattern.
        /// </summary>
        public const int None = 0; // No criteria
        public const int Like = 2; // STARTSWITH
        public const int StartsWith = 3; // ENDSWITH
        public const int EndsWith = 4; // CONTAINS
        public const int Contains = 5; // MATCHES
        public const int ReverseLike = 1; // EQUALS

        public const int NotFoundError = 1001;
        public const int DuplicateError = 1002;

        /// <summary>
        /// Maps the upper-cased key to its list position. It is built on demand and must be cleared
        /// whenever the list changes order or content, or lookups return wrong positions.
        /// </summary>
        private KeyValueMap<string, int> keyIndex;

        public abstract int CompareItems(Pff o1, Pff o2);

        protected internal abstract string GetKey(Pff o);

        protected internal ItemCollectionBase(Pff[] vals)
        {
            _list = new ItemList<Pff>();
            foreach (Pff val in vals)
            {
                _list.Add(val);
            }
        }

        protected internal ItemCollectionBase(Pff val)
        {
            _list = new ItemList<Pff>();
            _list.Add(val);
        }

        public int Count()
        {
            return _list.Count();
        }

        public void Sort()
        {
            // Sorting moves items without clearing keyIndex, so key lookups built earlier can
            // point at the old positions.
            _list.Sort(CompareItems);
        }

        /// <summary>
        /// Keeps only items that match every rule; the list and index are replaced only when
        /// something was removed.
        /// </summary>
        public void FilterByRules(ItemList<LikePattern> r)
        {
            if (r != null && r.Count() > 0)
            {
                ItemList<Pff> c = new ItemList<Pff>();
                using (ItemEnumerator2<Pff> en = _list.Enumerate())
                {
                    while (en.MoveNext())
                    {
                        Pff o = en.Current;
                        bool bFound = true;
                        using (ItemEnumerator2<LikePattern> en2 = r.Enumerate())
                        {
                            while (en2.MoveNext())
                            {
                                LikePattern crit = en2.Current;

                                if (!MatchesRule(o, crit.Kind, crit.Text, crit.Column))
                                {
                                    bFound = false;
                                    break;
                                }
                            }
                        }

                        if (bFound)
                            c.Add(o);
                    }
                }


                if (c.Count() != _list.Count())
                {
                    _list = c;
                    ResetIndex();
                }
            }
        }

        public void Filter(int restype, String val)
        {
            FilterByRule(restype, val, null);
        }

        public void FilterByRule(int restype, String val, String metakey)
        {
            // A null value filters as the empty string.
            if (val == null)
            {
                val = "";
            }

            ItemList<Pff> c = new ItemList<Pff>();
            using (ItemEnumerator2<Pff> en = _list.Enumerate())
            {
                while (en.MoveNext())
                {
                    Pff o = en.Current;
                    if (MatchesRule(o, restype, val, metakey))
                    {
                        c.Add(o);
                    }
                }
            }

            if (c.Count() != _list.Count())
            {
                _list = c;
                ResetIndex();
            }
        }

        public void AppendCollection(ItemCollectionBase<Pff> coll)
        {
            this.AppendFrom(coll, null);
        }

        /// <summary>
        /// With a key, only that one item is copied, and only if the source has it; without a key
        /// the whole source list is appended, and a null source then fails.
        /// </summary>
        public void AppendFrom(ItemCollectionBase<Pff> coll, String key)
        {
            if (key != null)
            {
                // Add only by key
                if (coll != null && coll.ContainsKey(key))
                {
                    _list.Add(coll.GetByKey(key));
                    keyIndex = null;
                }
            }
            else
            {
                // Add the whole list
                _list.AddAll(coll._list);
                keyIndex = null;
            }
        }

        public void AddRange(Pff[] vals)
        {
            if (vals != null)
            {
                if (vals.Length > 0)
                {
                    foreach (Pff val in vals)
                    {
                        _list.Add(val);
                    }
                }
            }

            keyIndex = null;
        }

        public void AddFrom(ItemCollectionBase<Pff> coll, int index)
        {
            // With a null source, the item at index is duplicated from this collection.
            _list.Add((coll != null ? coll : this).GetItem(index));
            keyIndex = null;
        }

        /// <summary>
        /// Add and Remove leave keyIndex untouched, so the next key lookup may use a stale index
        /// unless ResetIndex is called.
        /// </summary>
        public void Add(Pff val)
        {
            _list.Add(val);
        }

        public void Remove(Pff val)
        {
            _list.Remove(val);
        }

        public virtual String GetExtraInfo3(int col, String mkey)
        {
            throw ErrorFactory2.Create("ColumnCollection", "ExtraInfo is not implemented on ColumnCollection");
        }

        public virtual String GetExtraInfo2(String index, String mkey)
        {
            throw ErrorFactory2.Create("ColumnCollection", "ExtraInfo is not implemented on ColumnCollection");
        }

        public virtual String[] GetExtraInfoList(int col, String mkey)
        {
            throw ErrorFactory2.Create("ColumnCollection", "ExtraInfo is not implemented on ColumnCollection");
        }

        public virtual String[] GetExtraInfoList(String index)
        {
            throw ErrorFactory2.Create("ColumnCollection", "ExtraInfo is not implemented on ColumnCollection");
        }

        /// <summary>
        /// Key lookups ignore case. Any failure while building the index is reported as "not found"
        /// rather than thrown.
        /// </summary>
        public bool ContainsKey(String val)
        {
            try
            {
                BuildIndex();

                String idx = (val == null ? "" : val.ToUpper());
                return keyIndex.ContainsKey(idx);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public void ResetIndex()
        {
            keyIndex = null;
        }

        public int IndexOfKey(String val)
        {
            BuildIndex();

            String idx = (val == null ? "" : val.ToUpper());
            if (keyIndex.ContainsKey(idx))
            {
                return keyIndex.Get(idx);
            }

            // Always throws unless overridden; the -1 is reached only when an override returns.
            ThrowKeyNotFound(val);
            return -1;
        }

        public bool IsEmpty()
        {
            return _list == null || !(_list.Count() > 0);
        }

        public Pff GetItem(int index)
        {
            if (index > -1 && index < _list.Count())
            {
                return _list.Get(index);
            }

            ThrowIndexOutOfRange(index);
            return default(Pff);
        }

        public void SetItem(int index, Pff val)
        {
            if (index > -1 && index < _list.Count())
            {
                _list.Set(index, val);
            }
            else
            {
                ThrowIndexOutOfRange(index);
            }
        }

        public int IndexOf(Pff val)
        {
            return _list.IndexOf(val);
        }

        internal ItemList<Pff> GetList()
        {
            return _list;
        }

        // Exception-Throwing methods...
        protected internal virtual void ThrowIndexOutOfRange(int index)
        {
            throw ErrorFactory2.Create("Collection", "The {0} {1} out of range", "index", index);
        }

        protected internal virtual void ThrowKeyNotFound(String key)
        {
            throw ErrorFactory2.Create("Collection", "The key [{0}] does not exist.", key);
        }

        // Utility methods...
        protected internal virtual String GetValueByName(Pff o, string key)
        {
            return null;
        }

        protected internal Pff GetByKey(String val)
        {
            BuildIndex();

            String idx = (val == null ? "" : val.ToUpper());
            if (keyIndex.ContainsKey(idx))
            {
                int i = keyIndex.Get(idx);
                return _list.Get(i);
            }

            ThrowKeyNotFound(val);
            return default(Pff);
        }

        /// <summary>
        /// Compares without case. A null on either side compares as equal to non-null x (0) but
        /// returns -1 when only x is null.
        /// </summary>
        protected internal int CompareKeys(String x, String y)
        {
            x = (x == null ? null : x.ToLower());
            y = (y == null ? null : y.ToLower());
            if (x != null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return x.CompareTo(y);
                }
            }
            else
            {
                if (y == null)
                {
                    return 0;
                }
            }

            return -1;
        }

        protected internal virtual bool MatchesRule(Pff o, int restype, String val, String mkey)
        {
            if (restype == None)
            {
                return true;
            }
            else if (restype == Like)
            {
                // Starts-with is checked on the item key, or on the named value when mkey is
                // given; a null value never matches.
                String compVal = (mkey == null ? this.GetKey(o) : GetValueByName(o, mkey));
                return compVal != null && StringHelper.StartsWith(compVal, val);
            }
            else if (restype == StartsWith)
            {
                return StringUtil.EndsWith((mkey == null ? this.GetKey(o) : GetValueByName(o, mkey)), val, true);
            }
            else if (restype == EndsWith)
            {
                return StringUtil.Contains((mkey == null ? this.GetKey(o) : GetValueByName(o, mkey)), val, true);
            }
            else if (restype == Contains)
            {
                return StringUtil.Matches((mkey == null ? this.GetKey(o) : GetValueByName(o, mkey)), val, true);
            }
            else if (restype == ReverseLike)
            {
                String first = (mkey == null ? this.GetKey(o) : GetValueByName(o, mkey));
                // Equality is tested against the item key or the named value.
                return StringUtil.AreEqual(val, first);
            }

            return false;
        }

        /// <summary>
        /// Items with a null or empty key are left out of the index. Two keys that differ only in
        /// case both go through Add, so the map's duplicate behaviour decides the result.
        /// </summary>
        private void BuildIndex()
        {
            if (keyIndex == null)
            {
                keyIndex = new KeyValueMap<string, int>();
                // Starts at -1 so the first item gets position 0 even when keyless items are
                // skipped.
                int iCount = -1;
                using (ItemEnumerator2<Pff> en = _list.Enumerate())
                {
                    while (en.MoveNext())
                    {
                        Pff o = en.Current;
                        iCount++;
                        String strKey = this.GetKey(o);

                        if (!StringUtil.IsNullOrEmpty(strKey))
                        {
                            String idx = strKey.ToUpper();
                            keyIndex.Add(idx, iCount);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The list the collection keeps; Items reads it.
    /// </summary>
    internal abstract partial class ItemCollectionBase<Pff>
    {
        protected internal ItemList<Pff> _list;

        protected internal ItemList<Pff> Items
        {
            get { return _list; }
        }
    }
}
