/*
 * Finds the concrete types in an assembly that can be assigned to any of five base types and
 * indexes them for lookup by name. CatalogAssembly caches one AssemblyCatalog per assembly name
 * under a lock. It then scans every loadable type and, for each base type a type matches, wraps it
 * in a MethodResolver, files it in the matching TypeBucket and records it in the catalog under the
 * same kind number, 1 to 5. GetEntry later maps a kind number to its bucket and returns the first
 * resolver filed under a key. Each bucket has its own lock, separate from the catalog table's
 * lock.
 */
namespace DataAccess {
    using System;
    using System.Collections;
    using System.Reflection;
    
    
    internal sealed class TypeRegistry {
        
        private TypeBucket operations;
        
        private TypeBucket formatters;
        
        private TypeBucket itemFormatters;
        
        private TypeBucket feedFormatters;
        
        private TypeBucket sessionHosts;
        
        /// <summary>
        /// Holds the catalog table, the object locked around it, and the reporter passed to the
        /// constructor.
        /// </summary>
        private DsaKeyDecoder.KeyHolder state;
        
        public TypeRegistry(ErrorReporter reporter) {
            this.state = new DsaKeyDecoder.KeyHolder();
            this.state.Table = new Hashtable();
            this.state.Value = new object();
            // These bucket numbers are the same kind codes that CatalogAssembly passes to AddEntry
            // and that GetEntry switches on, so all three must change together.
            this.operations = new TypeBucket(1);
            this.formatters = new TypeBucket(2);
            this.itemFormatters = new TypeBucket(3);
            this.feedFormatters = new TypeBucket(4);
            this.sessionHosts = new TypeBucket(5);
            this.state.Handler = reporter;
        }
        
        public AssemblyCatalog CatalogAssembly(Assembly assembly) {
            AssemblyCatalog catalog;
            // Only the cache lookup and insert are locked; the scan below runs outside the lock. A
            // cached catalog does not skip the scan, so every call registers the assembly's types
            // again.
            lock (this.state.Value) {
                catalog = ((AssemblyCatalog)(this.state.Table[nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText(InsertExecutor.GetAssemblyName(assembly, 656, 'ʞ'), 103, 98)]));
                if ((catalog == null)) {
                    catalog = new AssemblyCatalog(assembly);
                    this.state.Table[nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText(InsertExecutor.GetAssemblyName(assembly, 308, 'ĺ'), 795, 798)] = catalog;
                }
            }
            Type operationType = typeof(MelmeTro.MIRORELOperation);
            Type formatterType = typeof(MelmeTro.MIRORELFormatter);
            Type itemFormatterType = typeof(MelmeTro.MIRORELItemFormatter);
            Type feedFormatterType = typeof(MelmeTro.MIRORELFeedFormatter);
            Type sessionHostType = typeof(ISessionHost);
            Type[] types;
            try {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex) {
                types = ex.Types;
            }
            for (int index = 0; (index < types.Length); index = (index + 1)) {
                Type type = types[index];
                // Abstract classes and interfaces cannot be instantiated, so they are skipped. The
                // checks that follow are independent ifs, so one type may be filed under several
                // kinds.
                if ((type == null) || type.IsAbstract || type.IsInterface) {
                    continue;
                }
                if (operationType.IsAssignableFrom(type)) {
                    this.RegisterType(type, this.operations);
                    catalog.AddEntry(type, 1);
                }
                if (formatterType.IsAssignableFrom(type)) {
                    this.RegisterType(type, this.formatters);
                    catalog.AddEntry(type, 2);
                }
                if (itemFormatterType.IsAssignableFrom(type)) {
                    this.RegisterType(type, this.itemFormatters);
                    catalog.AddEntry(type, 3);
                }
                if (feedFormatterType.IsAssignableFrom(type)) {
                    this.RegisterType(type, this.feedFormatters);
                    catalog.AddEntry(type, 4);
                }
                if (sessionHostType.IsAssignableFrom(type)) {
                    this.RegisterType(type, this.sessionHosts);
                    catalog.AddEntry(type, 5);
                }
            }
            return catalog;
        }
        
        /// <summary>
        /// Reads the cache only and never scans. An assembly that was not passed to CatalogAssembly
        /// first gives null, as does a null name.
        /// </summary>
        public AssemblyCatalog LoadByName(AssemblyName name) {
            if ((name == null)) {
                return null;
            }
            AssemblyCatalog catalog;
            lock (this.state.Value) {
                catalog = ((AssemblyCatalog)(this.state.Table[nsoftware.IPWorks.DefaultEXMLEvents.ToLowerText(DecodingFilter.GetFullName(name, 1006, 'Ͼ'), 246, 243)]));
            }
            return catalog;
        }
        
        /// <summary>
        /// Kind 1 selects operations, 2 formatters, 3 item formatters, 4 feed formatters and 5
        /// session hosts; any other value returns null.
        /// </summary>
        public MethodResolver GetEntry(string name, int kind) {
            switch (kind) {
                case 1: 
                    return this.FindFirst(name, this.operations);
                case 2: 
                    return this.FindFirst(name, this.formatters);
                case 3: 
                    return this.FindFirst(name, this.itemFormatters);
                case 4: 
                    return this.FindFirst(name, this.feedFormatters);
                case 5: 
                    return this.FindFirst(name, this.sessionHosts);
            }
            return null;
        }
        
        /// <summary>
        /// Returns the earliest resolver added under the key, since AddToKey appends in
        /// registration order. Gives null when the key is absent or its list is empty. A null key
        /// makes Hashtable throw ArgumentNullException, which is not caught here.
        /// </summary>
        private MethodResolver FindFirst(string key, TypeBucket bucket) {
            lock (bucket.SyncRoot()) {
                System.Collections.Generic.IList<MethodResolver> entries = bucket.Find(key);
                if ((entries != null)) {
                    if ((entries.Count == 0)) {
                        return null;
                    }
                    return entries[0];
                }
                return null;
            }
        }
        
        /// <summary>
        /// Any exception while creating or registering the resolver is swallowed, so the type is
        /// left out of the bucket without notice, though CatalogAssembly still records it in the
        /// catalog.
        /// </summary>
        private void RegisterType(Type type, TypeBucket bucket) {
            lock (bucket.SyncRoot()) {
                try {
                    MethodResolver resolver = new MethodResolver();
                    resolver.TargetType = type;
                    bucket.Register(resolver);
                }
                catch {
                }
            }
        }
        
        /// <summary>
        /// Maps string keys to lists of resolvers for one kind. One resolver can be filed under up
        /// to four keys, and many resolvers may share a key. Callers hold SyncRoot while using it.
        /// </summary>
        private sealed class TypeBucket {
            Hashtable map = new Hashtable();

            object syncRoot = new object();

            int kind;
            
            public object SyncRoot() {
                return this.syncRoot;
            }
            
            public TypeBucket(int kind) {
                this.kind = kind;
            }
            
            /// <summary>
            /// The first pair of keys comes from the target type. One is its type name. The other
            /// is built from the namespace, a constant string and a member name, then passed
            /// through GetLastSegmentLower with this bucket's kind.
            /// </summary>
            public void Register(MethodResolver resolver) {
                if ((resolver.TargetType != null)) {
                    object typeName = TDS.Core.TDS_OrderToken.GetTypeName(resolver.TargetType, 'Ý', '\u008E');
                    object namespaceName = Envelope.GetNamespaceName(resolver.TargetType, 'ʒ', 746);
                    this.AddToKey(((string)(typeName)), resolver);
                    object qualifiedKey = ConfigParser.GetLastSegmentLower(ConditionNormalizer2.ConcatOrReplace(namespaceName as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbDataAccess.ReferenceColumn), 1, 1094158639), DateTimeStringConverter.GetMemberName(resolver.TargetType, 17, 84), 'ͻ', 785), this.kind);
                    this.AddToKey(((string)(qualifiedKey)), resolver);
                }
                // The second pair is added only when both ServiceName and Label are set: a key
                // taken from Label and ServiceName, and that same key passed through
                // GetLastSegmentLower.
                if ((resolver.ServiceName != null) && (resolver.Label != null)) {
                    object labelKey = ConfigParser.ExtractSubstring(resolver.Label, resolver.ServiceName);
                    this.AddToKey(((string)(labelKey)), resolver);
                    object lowerKey = ConfigParser.GetLastSegmentLower(((string)(labelKey)), this.kind);
                    this.AddToKey(((string)(lowerKey)), resolver);
                }
            }
            
            public System.Collections.Generic.IList<MethodResolver> Find(string key) {
                return this.Lookup(key);
            }
            
            /// <summary>
            /// Creates the list on the first use of a key. Duplicates are kept, so a resolver
            /// registered twice appears twice in the list.
            /// </summary>
            private void AddToKey(string key, MethodResolver resolver) {
                System.Collections.Generic.IList<MethodResolver> entries = this.Lookup(key);
                if ((entries == null)) {
                    entries = new System.Collections.Generic.List<MethodResolver>();
                    this.map[key] = entries;
                }
                entries.Add(resolver);
            }
            
            /// <summary>
            /// A missing key gives null from Hashtable. Every stored value is a List placed there
            /// by AddToKey, so the cast holds.
            /// </summary>
            private System.Collections.Generic.IList<MethodResolver> Lookup(string key) {
                return ((System.Collections.Generic.IList<MethodResolver>)(this.map[key]));
            }
        }
    }
}
