/*
 * Extends the aggregate JSON stream so that a column-mapped path which opens an object or array is
 * stored as one JSON text column instead of being flattened. Start tokens open a JsonWriter3 scope
 * for a mapped path and copy nested brackets into every open scope, and OnValue copies raw value
 * text into rawValue. OnEndToken writes scalars into the scopes and, when a scope closes, stores
 * its rendered text through the table. valueCaptured is set before base.OnEndToken and cleared in
 * finally, so it holds only while the base handling of that token runs, which is where OnEmitValue
 * reads it. pendingColumns tracks mapped paths not yet seen; once it empties, no new scopes are
 * opened and start brackets are no longer copied.
 */
namespace App.Messaging {
    using System;

    internal class JsonNestedAggregateStream : JsonAggregateStream
    {
        /// <summary>
        /// Mapped paths whose values have not been emitted yet; null once a capture scope has been
        /// opened or every entry has been seen.
        /// </summary>
        private PropertyMap pendingColumns;
        internal bool valueCaptured;
        /// <summary>
        /// Gates all scope handling in OnStartToken; false when no column map is set or every
        /// pending path has been emitted.
        /// </summary>
        private bool trackPendingColumns = true;
        /// <summary>
        /// Holds the open capture scopes; while IsRoot holds, no scope is treated as open.
        /// </summary>
        private JsonWriter3 writer = new JsonWriter3();
        /// <summary>
        /// Raw value text for the token being ended; cleared after every end token.
        /// </summary>
        private TextBuilder rawValue = new TextBuilder();

        public JsonNestedAggregateStream(RequestContext3 context) 
           : base(context)
        {
        }

        public void SetPrettyPrint(bool pretty)
        {
            this.writer.SetPrettyPrint(pretty);
        }

        public override void RecordArrayKeys(PropertyMap map)
        {
            base.RecordArrayKeys(map);
            if (this.hasColumnMap)
            {
                // Seeds the pending set from columnMap's keys, each with an empty value, so
                // OnEmitValue can cross them off as they appear.
                this.pendingColumns = new PropertyMap(this.columnMap.Size());
                IReadable keys = this.columnMap.GetKeys();
                while (keys.HasValue())
                {
                    this.pendingColumns.Put((string)keys.GetValueObject(), "");
                }
                this.trackPendingColumns = true;
                return;
            }
            this.trackPendingColumns = false;
        }

        public override void OnValue(string value)
        {
            if (this.LastError != null)
            {
                return;
            }
            base.OnValue(value);
            try
            {
                // Only text seen while a scope is open is kept here; at root the value lives only
                // in the base buffers.
                if (!this.writer.IsRoot())
                {
                    this.rawValue.Append(value);
                }
            }
            catch (System.Exception ex)
            {
                this.LastError = ex;
            }
        }

        public override void OnStartToken(string token)
        {
            if (this.LastError != null)
            {
                return;
            }
            base.OnStartToken(token);
            if (!this.table.IsInNestedNode())
            {
                return;
            }
            // Skips the [ that opens the table's current node itself: the path length equals the
            // node's path and it is not inside an enclosing array. The repeat array's own bracket
            // is therefore never written into a scope.
            if (this.isArrayStart && this.currentPath.Length == this.table.GetCurrentPath().Length && !JsonStreamHelper.IsInArray(this.reader, this.reader.GetNameStackDepth() - 1))
            {
                return;
            }
            try
            {
                if (this.trackPendingColumns)
                {
                    if (this.isArrayStart || this.isObjectStart)
                    {
                        string path = this.currentPath.ToString();
                        if (this.columnMap.ContainsKey(path))
                        {
                            // A scope already open under a name that starts with this path means
                            // the bracket belongs to that capture, so no second scope is opened;
                            // opening a scope clears pendingColumns.
                            if (this.writer.IsRoot() || !this.writer.GetCurrentName().StartsWith(path))
                            {
                                this.writer.BeginScope(path);
                                this.pendingColumns = null;
                            }
                        }
                        else if (this.writer.IsRoot())
                        {
                            if (this.isObjectStart || JsonStreamHelper.IsInArray(this.reader, this.reader.GetNameStackDepth() - 1))
                            {
                                if (this.columnMap.ContainsKey(path + "/*"))
                                {
                                    path += "/*";
                                    this.writer.BeginScope(path);
                                    this.pendingColumns = null;
                                }
                            }
                        }
                        // Indexed-key mappings use the base's KeyBuffer text as the scope name and
                        // compare it exactly rather than by prefix.
                        if (this.HasIndexedKeys)
                        {
                            string key = this.KeyBuffer.ToString();
                            if (this.columnMap.ContainsKey(key))
                            {
                                if (this.writer.IsRoot() || !this.writer.GetCurrentName().Equals(key))
                                {
                                    this.writer.BeginScope(key);
                                    this.pendingColumns = null;
                                }
                            }
                        }
                    }
                    // Every bracket inside an open scope is copied into all open scopes, named
                    // after the entry two below the top of the reader's name stack.
                    if (!this.writer.IsRoot())
                    {
                        if (this.isArrayStart)
                        {
                            this.writer.AddArrayItemToAll(this.reader.GetNameAt(this.reader.GetNameStackDepth() - 2));
                        }
                        else if (this.isObjectStart)
                        {
                            this.writer.BeginObjectAll(this.reader.GetNameAt(this.reader.GetNameStackDepth() - 2));
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.LastError = ex;
            }
        }

        public override void OnEndToken(string token)
        {
            if (this.LastError != null)
            {
                return;
            }
            try
            {
                if (!this.writer.IsRoot())
                {
                    if (token.Equals("]"))
                    {
                        this.writer.EndArrayAll();
                        // When IsCurrentEmpty reports true after the close, the rendered scope
                        // becomes one column under the scope name and the column the map gives
                        // that name, and then the scope is dropped.
                        if (this.writer.IsCurrentEmpty())
                        {
                            this.table.AddColumnWithPrefix(this.writer.GetCurrentName(), (string)this.columnMap.Get(this.writer.GetCurrentName()), this.writer.RenderCurrent());
                            this.writer.EndScope();
                        }
                    }
                    else if (token.Equals("}"))
                    {
                        this.writer.EndObjectAll();
                        if (this.writer.IsCurrentEmpty())
                        {
                            this.table.AddColumnWithPrefix(this.writer.GetCurrentName(), (string)this.columnMap.Get(this.writer.GetCurrentName()), this.writer.RenderCurrent());
                            this.writer.EndScope();
                        }
                    }
                    else if (StringUtil.IsNullOrEmpty(token) || (this.reader.GetValueType() != 0 && this.reader.GetValueType() != 1))
                    {
                        if (!this.writer.IsCurrentEmpty())
                        {
                            this.writer.AddPropertyAll(token, this.rawValue.ToString());
                            this.valueCaptured = true;
                        }
                    }
                }
                // The base call runs while rawValue and valueCaptured still hold this token's
                // state; finally resets both for every end token, including ones that failed.
                base.OnEndToken(token);
                return;
            }
            catch (System.Exception ex)
            {
                this.LastError = ex;
                return;
            }
            finally
            {
                this.rawValue.SetLength(0);
                this.valueCaptured = false;
            }
        }

        protected internal override void OnEmitValue(string name)
        {
            // A captured unnamed array item is not emitted generically. With array keys it is
            // stored only if KeyBuffer plus the reader index is mapped; for example, a KeyBuffer
            // of /json/tags at index 2 gives /json/tags[2].
            if (this.valueCaptured && StringUtil.IsNullOrEmpty(name))
            {
                if (this.HasArrayKeys)
                {
                    int depth = this.reader.GetNameStackDepth() - 1;
                    string key = this.KeyBuffer.ToString() + "[" + this.reader.GetIndexAt(depth) + "]";
                    if (this.columnMap.ContainsKey(key))
                    {
                        this.table.AddColumnWithPrefix(key, (string)this.columnMap.Get(key), this.valueIsNull ? null : this.valueBuffer.ToString());
                    }
                }
                return;
            }
            // Crosses off the current path and, with indexed keys, the KeyBuffer text. When
            // nothing is left, tracking switches off, so later start tokens skip scope handling.
            if (this.trackPendingColumns && this.pendingColumns != null)
            {
                string path = this.currentPath.ToString();
                if (this.pendingColumns.ContainsKey(path))
                {
                    this.pendingColumns.Remove(path);
                }
                if (this.HasIndexedKeys)
                {
                    string key = this.KeyBuffer.ToString();
                    if (this.pendingColumns.ContainsKey(key))
                    {
                        this.pendingColumns.Remove(key);
                    }
                }
                if (this.pendingColumns.Size() == 0)
                {
                    this.pendingColumns = null;
                    this.trackPendingColumns = false;
                }
            }
            base.OnEmitValue(name);
        }
    }
}
