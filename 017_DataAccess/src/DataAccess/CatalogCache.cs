/*
 * Caches database metadata for one catalog, keyed by normalized schema name, with one
 * MetaCacheStore per schema holding that schema's SchemaInfo and its per-type children (tables,
 * views, procedures). StoreSchema fills entries, creating a schema entry when a child arrives
 * first, and GetChildren reads them back. UpdateNode and the Set*State methods mark entries stale
 * or drop them. The catalog-level State records how complete the schema list is, and GetChildren
 * returns null as a cache miss whenever it cannot answer from complete data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using EvdeFen;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using System.Collections;
using CacheState = MelmeTro.core.InMemoryMetaCacheContext.CacheState;
using CacheNodeType = MelmeTro.core.InMemoryMetaCacheContext.CacheNodeType;
using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class CatalogCache
    {
        /// <summary>
        /// Completeness of the schema list as a whole; GetChildren refuses catalog-wide queries
        /// (null schema) unless this is Full.
        /// </summary>
        public CacheState State = MelmeTro.core.InMemoryMetaCacheContext.CacheState.Empty;
        private CatalogInfo catalog;
        
        /// <summary>
        /// Maps SchemaCacheSession.NormalizeName(schema) to its store, so every lookup and insert
        /// must normalize the name first.
        /// </summary>
        private StringEnumeration.ElementTable schemas = new StringEnumeration.ElementTable();

        public CatalogCache(CatalogInfo catalogInfo) 
        {
            catalog = catalogInfo;
            this.State = CacheState.Empty;
            this.schemas.Entries = new JavaHashtable<string, MetaCacheStore>();
        }

        public CatalogInfo GetCatalog() {
            return catalog;
        }

        /// <summary>
        /// For Schemas, a null name clears everything (State Empty), while a known name drops only
        /// that entry (State Partial, since the list is no longer complete). For other node types,
        /// tableName is invalidated in the named schema, or in every schema when the name is null.
        /// </summary>
        public void UpdateNode(CacheNodeType cacheNodeType, string schemaName, string tableName) {
            if (cacheNodeType == CacheNodeType.Schemas) {
                if (schemaName == null) {
                    this.schemas.Entries = new JavaHashtable<string, MetaCacheStore>();
                    this.State = CacheState.Empty;
                    return;
                }
                string comparable = null;
                JavaHashtable<string, MetaCacheStore> javaHashtable = null;
                comparable = SchemaCacheSession.NormalizeName(schemaName);
                if (!this.schemas.Entries.ContainsKey(comparable)) {
                    return;
                }
                // The entry is removed from a copy, and the copy then replaces the table reference
                // instead of the table being edited in place.
                javaHashtable = (JavaHashtable<string, MetaCacheStore>) this.schemas.Entries.Clone();
                javaHashtable.Remove(comparable);
                this.schemas.Entries = javaHashtable;
                this.State = CacheState.Partial;
                return;
            }
            if (schemaName == null) {
                foreach (MetaCacheStore info in GetAllEntries()) {
                    info.Invalidate(cacheNodeType, tableName);
                }
                return;
            }
            // An unknown schema name is ignored here rather than creating an entry.
            MetaCacheStore info2 = null;
            info2 = FindEntry(schemaName);
            if (info2 != null) {
                info2.Invalidate(cacheNodeType, tableName);
            }
        }

        /// <summary>
        /// Returns null both for an unknown schema and when the stored value is null.
        /// </summary>
        public MetaCacheStore FindEntry(string str) {
            IComparable comparable = SchemaCacheSession.NormalizeName(str);
            bool contains = schemas.Entries.ContainsKey((string) comparable);
            if (contains) {
                return schemas.Entries.Get((string) comparable);
            }
            return null;
        }

        /// <summary>
        /// Builds a new list in key-enumeration order, so callers may iterate it while entries are
        /// being replaced.
        /// </summary>
        public JavaArrayList<MetaCacheStore> GetAllEntries() {
            JavaArrayList<MetaCacheStore> list = new JavaArrayList<MetaCacheStore>();
            for (JavaEnumeration keys = schemas.Entries.Keys(); keys.HasMoreElements(); )
            {
                IConvertible key = (string) keys.NextElement();
                list.Add(schemas.Entries.Get(key as string));
            }
            return list as JavaArrayList<MetaCacheStore>;
        }

        /// <summary>
        /// The string argument is passed on as the schema name, not a table name; null applies the
        /// state to all schemas.
        /// </summary>
        public void SetViewsState(string tableName, CacheState tableState) {
            SetState(CacheNodeType.Views, tableState, tableName);
        }

        public void SetTablesState(string tableName, CacheState tableState) {
            SetState(CacheNodeType.Tables, tableState, tableName);
        }
        
        public void SetProceduresState(string tableName, CacheState tableState) {
            SetState(CacheNodeType.Procedures, tableState, tableName);
        }

        /// <summary>
        /// For Schemas, structureName is the schema name and structureInfo must be a SchemaInfo
        /// (otherwise the cast throws). A re-store replaces the whole store, discarding its cached
        /// children.
        /// </summary>
        public void StoreSchema(CacheNodeType cacheNodeType, string schemaName, string structureName, object structureInfo) {
            MetaCacheStore val = null;
            if (cacheNodeType == CacheNodeType.Schemas) {
                string comparable = SchemaCacheSession.NormalizeName(structureName);
                bool contains = this.schemas.Entries.ContainsKey((string) comparable);
                SchemaInfo schema = (SchemaInfo) structureInfo;
                if (!contains) {
                    this.schemas.Entries.Put((string) comparable, new MetaCacheStore(schema));
                    return;
                }
                this.schemas.Entries.Remove((string) comparable);
                this.schemas.Entries.Put((string) comparable, new MetaCacheStore(schema));
                return;
            }
            string comparable2 = null;
            comparable2 = SchemaCacheSession.NormalizeName(schemaName);
            bool flag3 = this.schemas.Entries.ContainsKey((string) comparable2);
            if (!flag3) {
                // The child arrived before its schema, so a placeholder SchemaInfo is created with
                // the catalog name, which is null when no catalog was given, and no properties.
                string str3 = null;
                if (this.catalog != null) {
                    str3 = this.catalog.GetCatalogName();
                }
                val = new MetaCacheStore(new SchemaInfo(str3, schemaName, (App.Messaging.PropertyMap) null));
                this.schemas.Entries.Put(comparable2, val);
            } else {
                val = this.schemas.Entries.Get(comparable2);
            }
            val.Add2(cacheNodeType, structureName, structureInfo);
        }

        /// <summary>
        /// A null result means "not cached, ask the source", while an empty list means the cache
        /// knows there is nothing. For example, schemaName null with State Partial gives null, and
        /// a missing named schema under Schemas with State Full gives an empty list.
        /// </summary>
        public JavaArrayList<object> GetChildren(CacheNodeType cacheNodeType, string schemaName, string structurePattern) {
            JavaArrayList<MetaCacheStore> list = new JavaArrayList<MetaCacheStore>();
            if (schemaName != null) {
                MetaCacheStore item = this.FindEntry(schemaName);
                if (item != null) {
                    list.Add(item);
                }
            }
            else {
                list.AddAll(GetAllEntries());
            }
            // This check runs before the node type is examined, so any catalog-wide request on an
            // incomplete cache misses.
            if (schemaName == null && this.State != CacheState.Full)
            {
                return null;
            }
            JavaArrayList<object> arrayList = new JavaArrayList<object>();
            if (CacheNodeType.Schemas == cacheNodeType)
            {
                // A missing named schema counts as definitely absent only when the schema list is
                // Full.
                if (list.Size() == 0 && this.State != CacheState.Full)
                {
                    return null;
                }
                foreach (MetaCacheStore current in list)
                {
                    arrayList.Add(current.GetSchema());
                }
                return arrayList;
            }
            if (list.Size() == 0)
            {
                return null;
            }
            foreach (MetaCacheStore current in list)
            {
                JavaArrayList<object> list2 = current.GetValues(cacheNodeType, structurePattern);
                // If any one schema lacks cached values for this type, the whole merged answer is
                // unreliable, so the entire call misses.
                if (list2 == null)
                {
                    return null;
                }
                arrayList.AddAll(list2);
            }
            return arrayList;
        }

        /// <summary>
        /// A null schema name applies the state to every entry; an unknown name changes nothing.
        /// </summary>
        private void SetState(CacheNodeType cacheNodeType, CacheState cacheState, string schemaName) {
            if (schemaName != null) {
                MetaCacheStore item = null;
                item = this.FindEntry(schemaName);
                if (item == null) {
                    return;
                }
                item.SetState(cacheNodeType, cacheState);
                return;
            }
            foreach (MetaCacheStore info2 in GetAllEntries()) {
                info2.SetState(cacheNodeType, cacheState);
            }
        }

        internal sealed class StateHolder
        {
            internal LabelValue Node;
            internal bool IsPending;

            internal StateHolder()
            {
            }
        }
    }
}
