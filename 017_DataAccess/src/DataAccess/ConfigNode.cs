/*
 * Stores one named node of a configuration tree in one of two stores: a ValueMap when the mode
 * flag in state is true, otherwise a ValueCache kept in state.settingsValue. Almost every member
 * branches on that flag, and many members throw MIRORELException when called in the wrong mode.
 * Reads can fall back, in list order, to other ConfigNode instances held in sources. The resolving
 * flag stops a lookup from re-entering a node that is already on the current lookup path, so
 * cyclic source lists end instead of recursing forever. Attributes are kept in a separate
 * hashtable that the stores never touch.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    using ArrayList = System.Collections.ArrayList;

    /// <summary>
    /// A node of the configuration tree. Its values are kept either in a value map or in a
    /// value cache, and lookups may fall back to a list of source nodes.
    /// </summary>
    internal class ConfigNode
    {
        /// <summary>
        /// Backing store used only while state.useCompression is true; it is left null or stale in
        /// the other mode.
        /// </summary>
        private ValueMap valueMap;
        /// <summary>
        /// Set for the duration of FindNodes, FindObjects and CollectBoxValues on this node and
        /// cleared in their finally blocks; a nested call that finds it set returns null or
        /// nothing, which ends cycles through sources.
        /// </summary>
        private bool resolving;
        /// <summary>
        /// Fallback nodes for lookups, searched in insertion order; created lazily, and it may be
        /// shared by reference with other nodes through ShallowCopy, CopyFrom, SetChildren and
        /// SetChildList.
        /// </summary>
        private JavaArrayList sources;
        public string Name;
        /// <summary>
        /// Name-to-string attribute table, separate from the value store; it stays null until the
        /// first attribute is stored.
        /// </summary>
        private JavaHashtable attributes;
        /// <summary>
        /// Holds the mode flag (useCompression: true selects valueMap) and the ValueCache
        /// (settingsValue) used when the flag is false.
        /// </summary>
        private ChannelSession3.ChannelOptions state;

        /// <summary>
        /// Uses a name built from a decoded table string and a map-backed store.
        /// </summary>
        public ConfigNode() : this(ResponseParser.DecodeStringFromTable(2, 851950547, 'Z'), false, true)
        {
        }

        /// <summary>
        /// Creates a new ConfigurationNode.
        /// </summary>
        /// <param name="name">The name of this node.</param>
        public ConfigNode(string name) : this(name, false, true)
        {
        }

        /// <summary>
        /// Creates a new configuration node with a name and a new backing store.
        /// </summary>
        /// <param name="name">The name of this configuration node.</param>
        /// <param name="useDotNet">Passed on to the new backing store.</param>
        /// <param name="usej2cs">True to use a value map, false to use a value cache.</param>
        public ConfigNode(string name, bool useDotNet, bool usej2cs)
        {
            // Each field is reset before the name is assigned and the store is chosen, so a node
            // ends up holding only the store that matches its mode.
            state = new ChannelSession3.ChannelOptions();
            valueMap = null;
            state.settingsValue = null;
            resolving = false;
            sources = null;
            Name = null;
            attributes = null;
            Name = name;
            // The flag written here decides the branch taken by every later call; only SetMode and
            // CopyFrom change it afterwards.
            state.useCompression = usej2cs;
            if (usej2cs)
            {
                valueMap = new ValueMap(useDotNet);
            }
            else
            {
                state.settingsValue = new ValueCache(useDotNet);
            }
        }

        /// <summary>
        /// Creates a new configuration node with a name and an existing value map.
        /// </summary>
        /// <param name="name">The name of this configuration node.</param>
        /// <param name="c">The value map that holds the values of this node.</param>
        public ConfigNode(string name, ValueMap c)
        {
            state = new ChannelSession3.ChannelOptions();
            valueMap = null;
            state.settingsValue = null;
            resolving = false;
            sources = null;
            Name = null;
            attributes = null;
            Name = name;
            // Map mode is fixed because the caller provides the map; the node uses that instance
            // as its store.
            state.useCompression = true;
            valueMap = c;
        }

        /// <summary>
        /// Creates a new configuration node with a name and an existing value cache.
        /// </summary>
        /// <param name="name">The name of this configuration node.</param>
        /// <param name="cache">The value cache that holds the values of this node.</param>
        public ConfigNode(string name, ValueCache cache)
        {
            state = new ChannelSession3.ChannelOptions();
            valueMap = null;
            state.settingsValue = null;
            resolving = false;
            sources = null;
            Name = null;
            attributes = null;
            Name = name;
            // Cache mode is fixed, and the given cache becomes the node's store.
            state.useCompression = false;
            state.settingsValue = cache;
        }

        /// <summary>
        /// Creates a new node with a copy of the values, attributes and (optionally) sources of the parent node.
        /// </summary>
        /// <param name="parent">The node to copy.</param>
        /// <returns>A new configuration node with the same values as parent.</returns>
        public static ConfigNode DeepCopy(ConfigNode parent, bool useDotNet)
        {
            // The new node gets the same mode as the parent and a copy of the parent's store made
            // by that store type's own copy method.
            ConfigNode copy = null;
            if (!parent.IsEnabled())
            {
                copy = new ConfigNode(parent.Name, ValueCache.DeepCopy(parent.state.settingsValue));
            }
            else
            {
                copy = new ConfigNode(parent.Name, ValueMap.Copy(parent.valueMap));
            }

            // Only with useDotNet set does the copy get its own new source list holding the same
            // source nodes; otherwise it has no sources.
            if (useDotNet && parent.sources != null)
            {
                copy.sources = new JavaArrayList();
                copy.sources.AddAll(parent.sources);
            }

            // Attributes pass through AddAttributeValue, so keys are parsed again and entries with
            // a missing key or value are dropped.
            if (parent.attributes != null)
            {
                JavaEnumeration en = (JavaEnumeration)ConfigParser.GetKeyEnumerator(parent.attributes);
                while (en.HasMoreElements())
                {
                    string key = (string)en.NextElement();
                    copy.AddAttributeValue(key, (string)parent.attributes.Get(key));
                }
            }

            // The value vector is carried over after the store copy, so it replaces whatever the
            // copied store held.
            copy.SetValues(parent.GetValues());

            return copy;
        }

        /// <summary>
        /// Creates a new configuration node from the values of the parent; the source list is shared, not copied.
        /// </summary>
        /// <returns>A new ConfigurationNode built from the parent.</returns>
        public static ConfigNode ShallowCopy(ConfigNode parent, bool useDotNet)
        {
            string name = parent.Name;
            ConfigNode copy = null;
            // A cache-backed parent is snapshotted; a map-backed parent gets a new map rebuilt
            // from its table and value vector.
            if (!parent.IsEnabled())
            {
                copy = new ConfigNode(name, ValueCache.Snapshot(parent.state.settingsValue));
            }
            else
            {
                ValueMap c = new ValueMap(parent.IsEmpty());
                // GetAttributes throws only in cache mode, which this branch never reaches, so the
                // empty catch only takes effect if SetTable itself throws.
                try { c.SetTable(parent.GetAttributes()); } catch (MIRORELException) { }
                copy = new ConfigNode(name, c);
                copy.SetValues(parent.GetValues());
            }

            // Shallow means the source list is the same instance, so AddChild or ClearChildren on
            // either node affects both.
            if (useDotNet)
            {
                copy.sources = parent.sources;
            }

            return copy;
        }

        /// <summary>
        /// Copies the configuration items from the parameter node to this node
        /// </summary>
        public void CopyFrom(ConfigNode source, bool useDotNet)
        {
            // Takes over the source's name and mode; the store of the mode being left is not
            // cleared.
            Name = source.Name;

            if (source.IsEnabled())
            {
                ValueMap map = new ValueMap(source.IsEmpty());
                try
                {
                    // A failing SetTable is ignored, leaving the new map without the source's
                    // table.
                    map.SetTable(source.GetAttributes());
                }
                catch (MIRORELException) { }

                state.useCompression = true;
                valueMap = map;
            }
            else
            {
                ValueCache cache = ValueCache.Snapshot(source.state.settingsValue);
                state.useCompression = false;
                state.settingsValue = cache;
            }

            // With useDotNet false the node keeps its own sources; otherwise it shares the source
            // node's list instance.
            if (useDotNet)
            {
                sources = source.sources;
            }

            // Applied last, so the value vector overrides what the rebuilt store held.
            SetValues(source.GetValues());
        }

        /// <summary>
        /// Builds a new node in the same mode that holds only the keys BuildValueList finds for
        /// prefix. The store's active flag is passed as the new store's constructor argument.
        /// </summary>
        public virtual ConfigNode SelectNode(string prefix, bool useDotNet)
        {
            bool isActive;
            if (state.useCompression)
            {
                isActive = valueMap.IsActive();
            }
            else
            {
                isActive = state.settingsValue.IsEnabled();
            }

            ConfigNode node = new ConfigNode(Name, isActive, state.useCompression);
            JavaVector keys = BuildValueList(prefix, useDotNet);
            for (int i = 0; i < keys.Size(); i++)
            {
                string key = (string)keys.ElementAt(i);
                // Map-backed nodes copy every value of a key through FindNodes; cache-backed nodes
                // copy a single value through GetValue.
                if (state.useCompression)
                {
                    node.AppendValues(key, new JavaVector((ICollection)FindNodes(key, useDotNet)));
                }
                else
                {
                    node.SetValue(key, GetValue(key, useDotNet));
                }
            }

            return node;
        }

        /// <summary>
        /// Returns the active or enabled flag of whichever store is in use; ApplyFlag sets the same
        /// flag.
        /// </summary>
        public bool IsEmpty()
        {
            if (!state.useCompression)
            {
                return state.settingsValue.IsEnabled();
            }

            return valueMap.IsActive();
        }

        public void ApplyFlag(bool b)
        {
            if (state.useCompression)
            {
                valueMap.SetActive(b);
            }
            else
            {
                state.settingsValue.SetEnabled(b);
            }
        }

        /// <summary>
        /// Adds a source node to this node, unless it is already listed.
        /// </summary>
        public virtual void AddChild(ConfigNode source)
        {
            if (sources == null)
            {
                sources = new JavaArrayList();
            }

            // Duplicate entries are skipped, so adding the same node twice leaves one entry and it
            // is searched once.
            if (!JavaVectorQuery.ContainsItem<object, ArrayList>(sources, source, 723, 663))
            {
                sources.Add(source);
            }
        }

        /// <summary>
        /// Return a listing of all the sources
        /// </summary>
        public virtual JavaArrayList GetChildren()
        {
            // Returns the live list, so changes the caller makes to it change this node's fallback
            // order.
            if (sources == null)
            {
                sources = new JavaArrayList();
            }

            return sources;
        }

        /// <summary>
        /// Set a pre-defined listing of all the sources
        /// </summary>
        public virtual void SetChildren(JavaArrayList sources)
        {
            this.sources = sources;
        }

        /// <summary>
        /// Clears all previously added sources
        /// </summary>
        public virtual void ClearChildren()
        {
            if (sources != null)
            {
                // The list instance is emptied in place, so nodes sharing it through ShallowCopy
                // lose their sources as well.
                NextMonthRange2.ClearList<ArrayList>(sources, 'ɑ', 544);
            }
        }

        /// <summary>
        /// This method sets a configuration value for this configuration object.
        /// </summary>
        /// <param name="key">The key (unique name) of this value.</param>
        /// <param name="value">The value to assign to this key.</param>
        public virtual void SetAttribute(string key, string value)
        {
            if (state.useCompression)
            {
                valueMap.AddValue(key, value);
            }
            else
            {
                state.settingsValue.AddKeyedValue(key, value);
            }
        }

        /// <summary>
        /// This method removes configuration values for this configuration object.
        /// </summary>
        /// <param name="key">The key (unique name) of this value.</param>
        public virtual void ClearValues(string key)
        {
            JavaVector results = null;
            // A null key, or a key equal to either of the two decoded special strings, leaves
            // results null and hands null to the store's removal call. Any other key is expanded
            // through BuildValueList without sources, so only this node's own matching keys are
            // removed.
            if (key != null)
            {
                if (!SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(0, 851956680, 'æ'), 'ƀ', 'Ǯ')
                    && !SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(7, 851950562, 'd'), 'ʨ', 'ˆ'))
                {
                    results = BuildValueList(key, false);
                }
            }

            if (state.useCompression)
            {
                valueMap.RemoveKeys(results);
            }
            else
            {
                state.settingsValue.LoadFromVector(results);
            }
        }

        /// <summary>
        /// Gets the hashtable containing the configuration for this config node.
        /// </summary>
        /// <returns>the hashtable containing configuration entries keyed by string with a data 
        /// value of a list or string.</returns>
        public JavaHashtable GetAttributes()
        {
            // Map mode only; a cache-backed node throws instead of returning a table.
            if (!state.useCompression)
            {
                throw new MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(6, 1116037653, 4), ReturnValueCommand.DecodeTableEntry(1079500159, 6, 6, 13L));
            }

            return (JavaHashtable)valueMap.GetTable();
        }

        /// <summary>
        /// Return the vector of values kept by this node.
        /// </summary>
        /// <returns></returns>
        public JavaVector GetValues()
        {
            ArrayList values;
            if (state.useCompression)
            {
                values = valueMap.GetCachedValues();
            }
            else
            {
                values = state.settingsValue.GetPendingKeys();
            }

            // The as cast yields null when the store's list is not a JavaVector.
            return values as JavaVector;
        }

        /// <summary>
        /// Appends value to the vector returned by GetValues, which is the store's own list when
        /// the cast succeeds.
        /// </summary>
        public void CollectValues(string value)
        {
            ArrayList values = GetValues();
            MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>((JavaVector)values, value, 237, 220);
        }

        /// <summary>
        /// Hands the vector to the store in use; the other store is untouched.
        /// </summary>
        public void SetValues(JavaVector values)
        {
            if (state.useCompression)
            {
                valueMap.SetCachedValues(values);
            }
            else
            {
                state.settingsValue.SetPendingKeys(values);
            }
        }

        /// <summary>
        /// Gets a string representation of the ConfigurationNode.
        /// </summary>
        /// <returns>A string representation of the ConfigurationNode.</returns>
        public override string ToString()
        {
            string text;
            if (state.useCompression)
            {
                text = ObjectHelper.ToText<object>(valueMap, 604, 'ɫ');
            }
            else
            {
                text = ObjectHelper.ToText<object>(state.settingsValue, 737, '˖');
            }

            return text;
        }

        /// <summary>
        /// b true selects cache mode and b false selects map mode. A call that asks for the current
        /// mode does nothing; a switch discards the old store and all its values for an empty new
        /// one. Example: SetMode(true) on a map-backed node nulls valueMap and creates a new
        /// ValueCache(false).
        /// </summary>
        public void SetMode(bool b)
        {
            if (state.useCompression == !b)
            {
                return;
            }

            state.useCompression = !b;
            if (state.useCompression)
            {
                valueMap = new ValueMap(false);
                state.settingsValue = null;
            }
            else
            {
                valueMap = null;
                state.settingsValue = new ValueCache(false);
            }
        }

        /// <summary>Returns the entries of the value cache as a HashTable.
        /// </summary>
        /// <returns>The entries as a HashTable.
        /// </returns>
        public JavaHashtable GetAttributeTable()
        {
            // Cache mode only; a map-backed node throws.
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(Subsystem.ႷႨႠ), 1, 1094188792), MelmeTro.Formatters.toitalic.Ⴃ(991537399, 'C', 5));
            }

            object entries = state.settingsValue.GetEntries();
            return entries as JavaHashtable;
        }

        /// <summary>
        /// This method loads the entries of the value cache from the HashTable.
        /// </summary>
        /// <param name="ht">The source to load from.</param>
        public void ApplyAttributes(JavaHashtable ht)
        {
            // Cache mode only; loads the entries into the value cache and throws for a map-backed
            // node.
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(InMemoryDataModel), 5, 1094188796), MelmeTro.core.ConnectionOption.DecodeString(9, 1116037796, 3));
            }

            state.settingsValue.SetEntries(ht);
        }

        /// <summary>
        /// Tells if the configuration node is backed by a value cache.
        /// </summary>
        public bool IsUnlocked()
        {
            // True exactly when IsEnabled is false.
            return !state.useCompression;
        }

        /// <summary>
        /// Gets all the values of the value cache.
        /// </summary>
        /// <returns>A vector of this node's values</returns>
        public JavaVector GetValueCollection()
        {
            // Cache mode only; a map-backed node throws.
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.@and), 3, 1094188794), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_pcache_methods), 1, 1094189002));
            }

            object values = state.settingsValue.GetValues();
            return values as JavaVector;
        }

        /// <summary>
        /// Sets all the values of the value cache.
        /// </summary>
        public void SetValueCollection(JavaVector children)
        {
            // Cache mode only; a map-backed node throws.
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(ႭႣႤႣ), 7, 1094188798), ResponseParser.DecodeStringAlternate(2, 333535242, '®'));
            }

            state.settingsValue.SetValues(children);
        }

        /// <summary>
        /// Gets a flag indicating whether this node is backed by a value map.
        /// </summary>
        public bool IsEnabled()
        {
            // True for map mode; several members throw unless this is true, and others throw
            // unless it is false.
            return state.useCompression;
        }

        /// <summary>
        /// Returns the attribute value for the passed in key
        /// </summary>
        /// <param name="key">Key of the value to return</param>
        /// <returns>Value</returns>
        public virtual string LookupString(string key)
        {
            // The key is normalized by ParseIdentifier before lookup; an unparsable key or a node
            // without attributes yields null rather than an exception.
            string name = ConfigParser.ParseIdentifier(key);
            if (name == null || attributes == null)
            {
                return null;
            }

            return (string)attributes.Get(name);
        }

        /// <summary>
        /// Returns the attribute table of this node, creating it when needed.
        /// </summary>
        public virtual JavaHashtable EnsureAttributes()
        {
            // Returns the live table, so the caller's changes show up in LookupString.
            if (attributes == null)
            {
                attributes = new JavaHashtable();
            }

            return attributes;
        }

        /// <summary>
        /// Stores an attribute value of this node.
        /// </summary>
        public virtual void AddAttributeValue(string key, string value)
        {
            // Entries with a missing key or value are silently ignored, and a key that does not
            // parse is also dropped; an existing key is overwritten.
            if (ConfigParser.IsMissingValue(key) || ConfigParser.IsMissingValue(value))
            {
                return;
            }

            key = ConfigParser.ParseIdentifier(key);
            if (key == null)
            {
                return;
            }

            if (attributes == null)
            {
                attributes = new JavaHashtable();
            }

            attributes.Put(key, value);
        }

        /// <summary>
        /// Removes an attribute of this node when it holds the given value.
        /// </summary>
        public virtual void RemoveAttribute(string key, string value)
        {
            if (attributes == null)
            {
                return;
            }

            if (ConfigParser.IsMissingValue(key) || ConfigParser.IsMissingValue(value))
            {
                return;
            }

            key = ConfigParser.ParseIdentifier(key);
            if (key == null)
            {
                return;
            }

            // Removal happens only when the stored value equals the given one, so a stale value
            // cannot remove a newer entry under the same key.
            string currentValue = (string)attributes.Get(key);
            if (currentValue != null && SmpSessionTable.KeysEqual<string, string>(currentValue, value, 'ı', 'ş'))
            {
                attributes.Remove(key);
            }
        }

        /// <summary>
        /// Copies the parent's store contents into this node's store of the same kind, so the
        /// parent is expected to be in the same mode. Sources are appended without the duplicate
        /// check AddChild makes.
        /// </summary>
        public virtual void CopyChildrenFrom(ConfigNode parent, bool useDotNet)
        {
            if (state.useCompression)
            {
                valueMap.CopyFrom(parent.valueMap);
            }
            else
            {
                state.settingsValue.CopyFrom(parent.state.settingsValue);
            }

            if (useDotNet && parent.sources != null)
            {
                if (sources == null)
                {
                    sources = new JavaArrayList();
                }
                sources.AddAll(parent.sources);
            }
        }

        /// <summary>
        /// Cache mode only: returns the cache's IndexOf result for the name.
        /// </summary>
        public int GetIntValue(string nodeName)
        {
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlCollection<>), 0, 1094188793), DaemonDataSourceFactory.ResolveName('\u0085', 2, 1485124330, typeof(CryptoContext2)));
            }

            return state.settingsValue.IndexOf(nodeName);
        }

        /// <summary>
        /// Always searches sources.
        /// </summary>
        public string GetString(string key)
        {
            return GetValue(key, true);
        }

        public virtual string GetValue(string key, bool useDotNet)
        {
            // In cache mode the key is passed straight to FindObjects with index -1.
            if (!state.useCompression)
            {
                return (string)FindObjects(key, useDotNet, -1);
            }

            // In map mode the key is first parsed against the map's active flag; a key that yields
            // no ConnectionState2 returns null.
            ConnectionState2 box = (ConnectionState2)ConfigParser.FindHandlerWithOption(key, valueMap.IsActive());
            if (box != null)
            {
                return ReadValue(box, useDotNet);
            }

            return null;
        }

        /// <summary>
        /// Chooses its result from the parsed key flags. Optional keys give the number of distinct
        /// collected keys as text. Escaped keys with Index -1 give the value count as text, and
        /// other Index values are 1-based positions. Plain keys must have at most one value.
        /// </summary>
        public virtual string ReadValue(ConnectionState2 box, bool useDotNet)
        {
            string result = null;

            if (box.IsOptional)
            {
                JavaHashtable values = new JavaHashtable();
                CollectBoxValues(box, values, useDotNet);
                // The count of distinct keys gathered from this node and its sources is returned
                // as text instead of a value.
                return SubExpressionWrapper.ToText<object>((object)values.Size(), 'Γ', 976);
            }

            JavaVector vals = FindNodes(box.Label, useDotNet);
            if (vals == null)
            {
                return null;
            }

            if (box.IsEscaped)
            {
                if (box.Index == -1)
                {
                    return SubExpressionWrapper.ToText<object>((object)vals.Size(), 'r', 49);
                }

                // Index is 1-based: with 3 values and Index 2, element 1 (the second value) is
                // returned; with Index 4 the result stays null.
                if (vals.Size() >= box.Index)
                {
                    result = (string)vals.ElementAt(box.Index - 1);
                }
            }
            else
            {
                // A plain key with several values is ambiguous and throws; with no values it
                // returns null.
                if (vals.Size() > 1)
                {
                    throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 8, 675253691), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851950562, '\u009C'), box.Prefix, TDS.Core.TDS_Token.DecodeCachedString(typeof(SqliteBuilder), 5, 1094188782), 'ɜ', 566));
                }

                if (vals.Size() == 1)
                {
                    result = (string)vals.ElementAt(0);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes a 1-based index and always searches sources.
        /// </summary>
        public string GetValueAt(string key, int index)
        {
            return ResolveValue(key, true, index);
        }

        public virtual string ResolveValue(string key, bool useDotNet, int index)
        {
            // Index 0 is rejected because positions start at 1; the decrement below turns position
            // 1 into element 0.
            if (index == 0)
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(index, 5, 675253686), ResponseParser.DecodeStringFromTable(6, 851950510, 'Ë'));
            }

            index--;
            if (!state.useCompression)
            {
                return (string)FindObjects(key, useDotNet, index);
            }

            object box = ConfigParser.FindHandlerWithOption(key, valueMap.IsActive());
            // Only a plain key (neither escaped nor optional) can be read by position; anything
            // else, including an unparsed key, falls through to the throw.
            if (box is ConnectionState2 && !((ConnectionState2)box).IsEscaped && !((ConnectionState2)box).IsOptional)
            {
                return (string)FindObjects(((ConnectionState2)box).Label, useDotNet, index);
            }

            throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(index, 1, 675253682), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(3, 851950432, '¸'), key, nsoftware.IPWorks.ECertMgr.Ⴍ(index, 5, 675254014), '̺', 848));
        }

        /// <summary>
        /// Cache mode only. Out-of-range indexes give null, a string slot gives the string, an
        /// empty slot gives null, and a list slot or any other type throws.
        /// </summary>
        public virtual string GetValueByIndex(int index)
        {
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(PseudoRandomGenerator), 8, 1094188785), ResponseParser.DecodeStringAlternate(6, 333535561, 'e'));
            }

            // The range is checked against the current size of the cache's value list, so negative
            // or too-large indexes never reach GetValueAt.
            if (index < 0 || index >= state.settingsValue.GetValues().Size())
            {
                return null;
            }

            object obj = state.settingsValue.GetValueAt(index);
            if (obj is JavaVector)
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 8, 675253691), SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.Ⴃ(991537539, '\u0006', 0), (object)index, ResponseParser.DecodeStringAlternate(2, 333535500, '\u00A0'), 299, 316));
            }

            if (obj is string)
            {
                return (string)obj;
            }

            if (obj != null)
            {
                throw new MIRORELException(StringResolver.DecodeString(3L, null, 994171146, 2), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675270084) + TypeRouter.ResolveType<object>(obj, 696, 644).Name);
            }

            return null;
        }

        /// <summary>
        /// Cache mode only; passes both arguments to the cache unchanged.
        /// </summary>
        public virtual string GetNamedValue(int index, int scope)
        {
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedShortArithmeticOperation), 2, 1094188795), ResponseParser.DecodeStringAlternate(8, 333535559, '\u0099'));
            }

            return state.settingsValue.GetStringAt(index, scope);
        }

        /// <summary>
        /// Counts with source fallback.
        /// </summary>
        public int CountChildren(string key)
        {
            return CountMatches(key, true);
        }

        /// <summary>
        /// In cache mode the result is the number of values found for the key (0 when none). In map
        /// mode the key must parse to a non-optional ConnectionState2 or the call throws.
        /// </summary>
        public virtual int CountMatches(string key, bool useDotNet)
        {
            int index = 0;
            JavaVector result;
            bool isActive;
            if (state.useCompression)
            {
                isActive = valueMap.IsActive();
            }
            else
            {
                isActive = state.settingsValue.IsEnabled();
            }

            if (!state.useCompression)
            {
                result = FindNodes(key, useDotNet);
                if (result != null)
                {
                    index = result.Size();
                }

                return index;
            }

            object box = ConfigParser.FindHandlerWithOption(key, isActive);
            if (!(box is ConnectionState2) || ((ConnectionState2)box).IsOptional)
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675253680), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(0, 851950435, '\u0014'), key, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 7, 675254012), 'É', 163));
            }

            ConnectionState2 found = (ConnectionState2)box;
            result = FindNodes(found.Label, useDotNet);
            if (result != null)
            {
                // An escaped key names a single position, so it counts as 1 once the list is long
                // enough; with Index 2 and 3 values the result is 1. Other keys count every value,
                // and a shorter list gives its own size.
                if (found.IsEscaped && result.Size() >= found.Index)
                {
                    index = 1;
                }
                else
                {
                    index = result.Size();
                }
            }

            return index;
        }

        /// <summary>
        /// Cache mode only. A list slot gives its size, a string slot 1, an empty or out-of-range
        /// slot 0, and any other type throws with the type name.
        /// </summary>
        public virtual int GetValueLength(int index)
        {
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CoreEngineContext), 1, 1094188792), ResponseParser.DecodeStringAlternate(2, 333535565, 'e'));
            }

            if (index < 0 || index >= state.settingsValue.GetValues().Size())
            {
                return 0;
            }

            int ret_value = 0;
            object value = state.settingsValue.GetValueAt(index);
            if (value is JavaVector)
            {
                ret_value = ((JavaVector)value).Size();
            }
            else if (value is string)
            {
                ret_value = 1;
            }
            else if (value == null)
            {
                ret_value = 0;
            }
            else
            {
                throw new MIRORELException(StringResolver.DecodeString(0L, null, 994171144, 0), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675270087) + DateTimeStringConverter.GetMemberName<System.Reflection.MemberInfo>(TypeRouter.ResolveType<object>(value, 485, 473), 290, 359));
            }

            return ret_value;
        }

        /// <summary>
        /// Reads element 0 of the key with source fallback; any MIRORELException becomes null.
        /// </summary>
        public virtual string TryGetValue(string key, bool useDotNet)
        {
            try
            {
                return (string)FindObjects(key, useDotNet, 0);
            }
            catch (MIRORELException)
            {
            }

            return null;
        }

        /// <summary>
        /// returns the list of values for some key, looking in the sources when this node has none
        /// </summary>
        /// <param name="key">config item</param>
        /// <returns>The values found, or null</returns>
        public virtual JavaVector FindNodes(string key, bool useDotNet)
        {
            object ret_value = null;

            // A nested call that comes back to this node through a source cycle returns null.
            if (resolving)
            {
                return null;
            }

            // The flag is cleared in finally, so an exception from a store or source does not
            // leave the node blocked for later lookups.
            resolving = true;
            try
            {
                if (state.useCompression)
                {
                    ret_value = valueMap.GetValues(key);
                }
                else
                {
                    ret_value = state.settingsValue.GetVector(key);
                }

                // Sources are consulted only when the own result is not a JavaVector. They are
                // tried in order and the first non-null result wins; if none returns one, the own
                // non-vector result is replaced by null.
                if (!(ret_value is JavaVector) && useDotNet && sources != null)
                {
                    for (int i = 0; i < sources.Size(); i++)
                    {
                        ret_value = ((ConfigNode)sources.Get(i)).FindNodes(key, useDotNet);
                        if (ret_value != null)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                resolving = false;
            }

            return ret_value as JavaVector;
        }

        /// <summary>
        /// Same guarded walk as FindNodes but returns a single object at index. Sources are
        /// consulted only when the node's own store returns null.
        /// </summary>
        public virtual object FindObjects(string key, bool useDotNet, int index)
        {
            object ret_value = null;

            if (resolving)
            {
                return null;
            }

            resolving = true;
            try
            {
                if (state.useCompression)
                {
                    ret_value = valueMap.GetValueAt(key, index);
                }
                else
                {
                    ret_value = state.settingsValue.ResolveValue(key, index);
                }

                if (ret_value == null && useDotNet && sources != null)
                {
                    for (int i = 0; i < sources.Size(); i++)
                    {
                        ret_value = ((ConfigNode)sources.Get(i)).FindObjects(key, useDotNet, index);
                        if (ret_value != null)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                resolving = false;
            }

            return ret_value;
        }

        /// <summary>
        /// Same as GetChildren: creates the list if absent and returns the live instance.
        /// </summary>
        public virtual JavaArrayList EnsureChildren()
        {
            if (sources == null)
            {
                sources = new JavaArrayList();
            }

            return sources;
        }

        /// <summary>
        /// Builds the key list with source fallback.
        /// </summary>
        public JavaVector GetValueList(string key)
        {
            return BuildValueList(key, true);
        }

        /// <summary>
        /// Unlike the find methods this gathers from all sources rather than stopping at the first
        /// match, merging every hit into the one hashtable; a node already being visited adds
        /// nothing.
        /// </summary>
        private void CollectBoxValues(ConnectionState2 box, JavaHashtable value, bool useDotNet)
        {
            if (resolving)
            {
                return;
            }

            resolving = true;
            try
            {
                if (state.useCompression)
                {
                    valueMap.FillFromTable(box, value, useDotNet);
                }
                else
                {
                    state.settingsValue.ApplyFilter(box, value, useDotNet);
                }

                // Every source contributes in order; keys that repeat across nodes collapse in the
                // hashtable.
                if (useDotNet && sources != null)
                {
                    for (int i = 0; i < sources.Size(); i++)
                    {
                        ConfigNode source = (ConfigNode)sources.Get(i);
                        source.CollectBoxValues(box, value, useDotNet);
                    }
                }
            }
            finally
            {
                resolving = false;
            }
        }

        public virtual JavaVector BuildValueList(string key, bool useDotNet)
        {
            // A null key is replaced by a decoded default pattern string.
            if (key == null)
            {
                key = ResponseParser.DecodeStringFromTable(1, 851950564, '\u0095');
            }

            JavaHashtable results = new JavaHashtable();
            bool isActive;
            if (state.useCompression)
            {
                isActive = valueMap.IsActive();
            }
            else
            {
                isActive = state.settingsValue.IsEnabled();
            }

            // A key that parses to nothing returns an empty vector rather than null.
            ConnectionState2 box = (ConnectionState2)ConfigParser.FindHandlerWithOption(key, isActive);
            if (box == null)
            {
                return new JavaVector();
            }

            CollectBoxValues(box, results, useDotNet);

            // Only the hashtable keys are kept, so the vector holds distinct names in the
            // hashtable's enumeration order.
            JavaVector vec = new JavaVector();
            JavaEnumeration keys = (JavaEnumeration)ConfigParser.GetKeyEnumerator(results);
            while (keys.HasMoreElements())
            {
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(vec, keys.NextElement(), 1002, 987);
            }

            return vec;
        }

        /// <summary>
        /// Stores with replacement enabled and no index; a MIRORELException yields false.
        /// </summary>
        public virtual bool TrySetValue(string key, string value)
        {
            try
            {
                return StoreValue(key, value, -1, true);
            }
            catch (MIRORELException)
            {
            }

            return false;
        }

        /// <summary>
        /// Stores without replacement and with index -1.
        /// </summary>
        public virtual void SetValue(string key, string value)
        {
            StoreValue(key, value, -1, false);
        }

        /// <summary>
        /// Stores at the given index without replacement.
        /// </summary>
        public virtual void SetValueAt(string key, string value, int index)
        {
            StoreValue(key, value, index, false);
        }

        /// <summary>
        /// Cache mode appends under the raw key. Map mode parses the key and requires a plain form,
        /// then appends under the parsed Target.
        /// </summary>
        public void AddValues(string key, JavaVector values)
        {
            if (!state.useCompression)
            {
                AppendValues(key, values);
                return;
            }

            ConnectionState2 item = (ConnectionState2)ConfigParser.FindHandlerWithOption(key, valueMap.IsActive());
            // Escaped and optional keys name positions or patterns, not a single entry, so they
            // are refused along with unparsable keys.
            if (item == null || item.IsEscaped || item.IsOptional)
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675253682), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851950434, 'Ü'), key, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675254010), 'ɰ', 538));
            }

            AppendValues(item.Target, values);
        }

        /// <summary>
        /// Routes to the store in use; in map mode the index is not passed on.
        /// </summary>
        private bool StoreValue(string key, string value, int index, bool replace)
        {
            bool retVal = false;
            if (state.useCompression)
            {
                retVal = valueMap.MatchesValue(key, value, replace);
            }
            else
            {
                retVal = state.settingsValue.TryInsert(key, value, index, replace);
            }

            return retVal;
        }

        /// <summary>
        /// Cache mode only; a slot holding a list is refused, so a single value is never written
        /// over a list.
        /// </summary>
        public virtual void SetIndexedValue(int index, string nodeName)
        {
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(PrimaryEncoder), 3, 1094188794), ResponseParser.DecodeStringAlternate(2, 333535565, '\u0011'));
            }

            if (state.settingsValue.GetValueAt(index) is JavaVector)
            {
                throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(index, 8, 675253691), SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.Ⴃ(991537538, '×', 1), (object)index, TDS.Core.TDS_Token.DecodeCachedString(typeof(ႭႣႤႷ), 1, 1094188714), 671, 648));
            }

            state.settingsValue.StoreAt(nodeName, index);
        }

        /// <summary>
        /// Cache mode only; forwards key, index and scope to the cache's FillRange.
        /// </summary>
        public virtual void InsertValue(int index, string key, int scope)
        {
            if (state.useCompression)
            {
                throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(EmptyResultSetBuilder), 8, 1094188785), ResponseParser.DecodeStringAlternate(6, 333535561, 'Ý'));
            }

            state.settingsValue.FillRange(key, index, scope);
        }

        /// <summary>
        /// Same as SetChildren: the caller's list becomes this node's sources by reference, and
        /// null removes every fallback.
        /// </summary>
        public virtual void SetChildList(JavaArrayList source)
        {
            sources = source;
        }

        /// <summary>
        /// Map mode writes through SetSingleValue; cache mode inserts with index -1.
        /// </summary>
        public virtual void AppendValue(string nodeName, string value)
        {
            if (state.useCompression)
            {
                valueMap.SetSingleValue(nodeName, value);
            }
            else
            {
                state.settingsValue.InsertAt(nodeName, value, -1);
            }
        }

        /// <summary>
        /// Only map-backed nodes are changed; on a cache-backed node the call does nothing.
        /// </summary>
        public virtual void AppendText(string nodeName, string value)
        {
            if (state.useCompression)
            {
                valueMap.SetSingleValue(nodeName, value);
            }
        }

        /// <summary>
        /// Stores the whole vector under the name in whichever store is in use.
        /// </summary>
        public virtual void AppendValues(string name, JavaVector value)
        {
            if (state.useCompression)
            {
                valueMap.SetValues(name, value);
            }
            else
            {
                state.settingsValue.PutKeyed(name, (object)value);
            }
        }

        /// <summary>
        /// Map mode only; cache-backed nodes throw, matching GetAttributes.
        /// </summary>
        public void SetAttributes(JavaHashtable ht)
        {
            if (!state.useCompression)
            {
                throw new MIRORELException(MelmeTro.core.ConnectionOption.DecodeString(9, 1116037652, 5), MelmeTro.core.ConnectionOption.DecodeString(9, 1116037759, 1));
            }

            valueMap.SetTable(ht);
        }

        /// <summary>
        /// Runs once before the first use of ConfigNode, so the registration is in place before any
        /// constructor decodes its strings.
        /// </summary>
        static ConfigNode()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
