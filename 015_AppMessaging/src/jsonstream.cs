/*
 * Turns streamed JSON parse events into flat name/value columns and rows, and builds JSON text
 * back from slash-separated paths. JsonFlattenStream and JsonAggregateStream extend JsonStreamBase
 * and react to the OnStartToken, OnValue and OnEndToken callbacks. Each keeps a text path buffer
 * plus a stack of offsets, so an end event can cut the buffer back to where its start event
 * appended. JsonRowStream creates its own JsonReader in Initialize and feeds two TableBuilder
 * instances: ObjectStack gathers column names from the repeat element, and ColumnStack gathers row
 * values that are handed to the RequestContext3 as work items. XPathJsonWriter splits each path
 * into steps and grows a tree of XPathNode objects that ToString renders. Callbacks store
 * exceptions in LastError instead of throwing, and several of them return early once it is set.
 */
using System;

namespace App.Messaging {
	/// <summary>
	/// Flattens nested JSON under the table's current node into columns. Nested arrays and objects
	/// are either written as paths such as "/a/b[1]" or collected in NameStack and written as one
	/// rendered value.
	/// </summary>
	internal class JsonFlattenStream : JsonStreamBase {
		/// <summary>
		/// Zero turns HasDepthLimit off and also makes IsWithinDepth false for every non-negative
		/// index. A negative value removes the index limit, and a positive N lets indexes 0 to N-1
		/// through.
		/// </summary>
		protected internal int MaxDepth;
		/// <summary>
		/// When false, an object start opens a NameStack scope, so the whole object is rendered
		/// into one column instead of being split by path.
		/// </summary>
		protected internal bool EmitArrayPaths = true;
		/// <summary>
		/// Holds the open scopes. Starts, ends and properties are applied to all open scopes, and a
		/// scope is written as a column once IsCurrentEmpty reports true after an end token.
		/// </summary>
		protected internal JsonWriter3 NameStack = new JsonWriter3();
		/// <summary>
		/// Raw text of the value now being read. It is filled only while a scope is open and
		/// cleared in OnEndToken's finally block.
		/// </summary>
		protected internal TextBuilder NameBuffer = new TextBuilder();
		protected internal TextBuilder PathBuffer = new TextBuilder();
		/// <summary>
		/// Each entry stores PathBuffer's length just before a push, so a pop can truncate back to
		/// it.
		/// </summary>
		private int[] pathOffsets = new int[64];
		/// <summary>
		/// -1 means nothing is pushed. The out-of-depth branch resets to it, and PopPath then does
		/// nothing.
		/// </summary>
		private int pathDepth = -1;

		public JsonFlattenStream (RequestContext3 context) : base (context) {
			table.SetRecordSourceMap (true);
		}

		/// <summary>
		/// Returns what table.GetPathByColumn gives, with no local processing.
		/// </summary>
		public override KeyValueMap<string, string> GetOutputValues () {
			return table.GetPathByColumn ();
		}
		public void SetMaxDepth (int value) {
			this.MaxDepth = value;
		}
		public void SetEmitArrayPaths(bool b) {
			EmitArrayPaths = b;
		}
		public void SetKeepNames (bool b) {
			// Only forwards the flag to NameStack.SetPrettyPrint, which affects how scoped values
			// are rendered.
			NameStack.SetPrettyPrint(b);
		}

		public override void RecordArrayKeys (PropertyMap value) {
			// Always throws, because this stream works without an array key map.
			throw new MirorelException ("JsonStreamFlatten", "ElementMap is not available here.  Please use JsonStream, JsonStreamIndexed or JsonStreamAggregates");
		}

		public override void OnValue (string name) {
			// The base call runs first. The raw name is then kept only while a scope is open,
			// because root-level values go through OnEmitValue instead.
			base.OnValue (name);
			try {
				if (!NameStack.IsRoot()) {
					NameBuffer.Append (name);
				}
			}
			catch (Exception e) {
				LastError = e;
			}
		}

		public override void OnStartToken (string value) {
			if (LastError != null) {
				return;
			}
			base.OnStartToken (value);
			// Events outside the table's nested node are ignored here once the base class has
			// handled them.
			if (!table.IsInNestedNode ()) {
				return;
			}
			// With wildcard paths, an array that starts exactly at the table's path opens no scope
			// and adds no path segment.
			if (hasWildcardPaths && isArrayStart && table.IsInNestedNode () && currentPath.Length == table.GetCurrentPath ().Length) {
				return;
			}
			try {
				// At root level a scope opens only when the token lies deeper than the table's
				// path.
				if (NameStack.IsRoot ()) {
					if (isObjectStart && !EmitArrayPaths) {
						if (currentPath.Length > table.GetCurrentPath ().Length) {
							NameStack.BeginScope (currentPath.ToString ());
						}
					} else if (isArrayStart && currentPath.Length > table.GetCurrentPath ().Length) {
						NameStack.BeginScope (currentPath.ToString ());
						// With a depth limit, the path buffer is seeded. If it already holds text,
						// the parent name is appended as "/name"; otherwise the full current path
						// is used.
						if (HasDepthLimit ()) {
							if (PathBuffer.Length > 0) {
								this.PushPath ("/" + reader.GetNameAt (reader.GetNameStackDepth () - 2));
							} else {
								this.PushPath (currentPath.ToString ());
							}
						}
					}
				} else {
					// Inside a scope, PathBuffer grows only if an earlier start event seeded it.
					if (PathBuffer.Length > 0) {
						if (isArrayStart || isObjectStart) {
							// Steps back over enclosing array levels, so the index checked against
							// MaxDepth belongs to the nearest element that is not itself inside a
							// parent array.
							int i = reader.GetNameStackDepth () - 2;
							while (JsonStreamHelper.IsInParentArray (reader, i)) {
								i--;
							}
							if (IsWithinDepth (reader.GetIndexAt (i))) {
								// An array element adds "[index]". Any other container pushes an
								// empty segment, so the later PopPath stays matched with a push.
								if (reader.GetNameAt (i).Equals ("[")) {
									this.PushPath ("[" + reader.GetIndexAt (i) + "]");
								} else {
									this.PushPath ("");
								}
								// Only the outermost scope levels (depth below 2) open a new scope
								// for the path buffer.
								if (NameStack.GetDepth () < 2) {
									if (isObjectStart && !EmitArrayPaths) {
										NameStack.BeginScope (PathBuffer.ToString ());
									} else if (isArrayStart && HasDepthLimit ()) {
										NameStack.BeginScope (PathBuffer.ToString ());
									}
								}
							} else {
								// Past the depth limit the whole path is dropped. Values further
								// in then produce no path columns until the buffer is seeded
								// again.
								pathDepth = -1;
								PathBuffer.SetLength (0);
							}
						} else {
							// A token that is not a bracket is a property name, added as "/name".
							this.PushPath ("/" + value);
						}
					}
				}
				// Runs after the root handling above, so a scope opened by this same token already
				// receives the new array or object under its parent's name.
				if (!NameStack.IsRoot()) {
					if (isArrayStart) {
						NameStack.AddArrayItemToAll (reader.GetNameAt (reader.GetNameStackDepth () - 2));
					} else if (isObjectStart) {
						NameStack.BeginObjectAll (reader.GetNameAt (reader.GetNameStackDepth () - 2));
					}
				}
			}
			catch (Exception e) {
				LastError = e;
			}
		}

		public override void OnEndToken(string value) {
			try {
				// An empty end token is handled as an unnamed item and written with its index. A
				// non-empty one is a bracket or a property name.
				bool flag = StringUtil.IsNullOrEmpty (value);
				if (!NameStack.IsRoot ()) {
					if (value.Equals ("]")) {
						NameStack.EndArrayAll ();
						// The finished scope is rendered, stored under its name and closed.
						if (NameStack.IsCurrentEmpty ()) {
							WriteValue (NameStack.GetCurrentName(), NameStack.RenderCurrent());
							NameStack.EndScope();
						}
					} else if (value.Equals ("}")) {
						NameStack.EndObjectAll();
						if (NameStack.IsCurrentEmpty ()) {
							WriteValue (NameStack.GetCurrentName(), NameStack.RenderCurrent());
							NameStack.EndScope();
						}
					} else if (flag || reader.GetValueType () != 0 && reader.GetValueType () != 1) {
						// Besides the scope, the outermost level also writes the scalar under the
						// path. For example, a PathBuffer of "/json/items" and index 2 give the
						// column "/json/items[2]".
						if (NameStack.GetDepth () < 2 && PathBuffer.Length > 0) {
							if (flag) {
								int idx = reader.GetIndexAt (reader.GetNameStackDepth () - 1);
								if (IsWithinDepth (idx)) {
									WriteValue (PathBuffer + "[" + idx + "]", valueIsNull ? null : this.valueBuffer.ToString ());
								}
							} else {
								WriteValue (PathBuffer.ToString (), valueIsNull ? null : this.valueBuffer.ToString ());
							}
						}
						if (!NameStack.IsCurrentEmpty ()) {
							NameStack.AddPropertyAll (value, NameBuffer.ToString ());
						}
					}
				} else if (flag && currentPath.Length == table.GetCurrentPath ().Length) {
					int idx = reader.GetIndexAt (reader.GetNameStackDepth () - 1);
					if (IsWithinDepth (idx)) {
						WriteValue (currentPath.ToString () + "[" + idx + "]", valueIsNull ? null : this.valueBuffer.ToString ());
					}
				}
				// Only non-empty end tokens pop. PopPath ignores the call when the out-of-depth
				// branch has reset the stack.
				if (!flag) {
					PopPath ();
				}
				base.OnEndToken (value);
			}
			catch (Exception e) {
				LastError = e;
			} finally {
				// Runs even after an error, so the next value never starts with leftover text.
				NameBuffer.SetLength(0);
			}
		}

		protected internal override void OnEmitValue(string value) {
			// Values inside an open scope are collected by NameStack, so only root-level nested
			// values become columns here.
			if (table.IsInNestedNode () && NameStack.IsRoot ()) {
				table.AddColumn (currentPath.ToString (), valueIsNull ? null : this.valueBuffer.ToString ());
			}
		}

		/// <summary>
		/// Every column write from the callbacks goes through this virtual method, so a subclass
		/// can redirect output.
		/// </summary>
		protected internal virtual void WriteValue (string name, string value) {
			table.AddColumn (name, value);
		}

		private bool HasDepthLimit() {
			return this.MaxDepth != 0;
		}

		private bool IsWithinDepth (int idx) {
			// Example: with MaxDepth 3, indexes 0, 1 and 2 pass and 3 does not. With MaxDepth -1
			// every index passes.
			return this.MaxDepth < 0 || idx < this.MaxDepth;
		}

		/// <summary>
		/// Example: with a buffer of "/a", pushing "/b" stores offset 2 and leaves "/a/b". PopPath
		/// then restores "/a".
		/// </summary>
		private void PushPath (string val) {
			pathDepth++;
			pathOffsets[pathDepth] = PathBuffer.Length;
			PathBuffer.Append (val);
		}

		private void PopPath() {
			if (pathDepth < 0) {
				return;
			}
			PathBuffer.SetLength (pathOffsets[pathDepth]);
			pathDepth--;
		}
	}

	/// <summary>
	/// Writes nested values as columns keyed by their path. Paths found in the column map are
	/// written under their mapped names with AddColumnWithPrefix.
	/// </summary>
	internal class JsonAggregateStream : JsonStreamBase {
		/// <summary>
		/// Set when any column map key has '[' after its first character. Once set, it is never
		/// cleared.
		/// </summary>
		protected internal bool HasIndexedKeys;
		/// <summary>
		/// Set when any column map key ends in "]". OnEmitValue then also tries "key[index]" for
		/// unnamed items.
		/// </summary>
		protected internal bool HasArrayKeys;
		protected internal TextBuilder KeyBuffer = new TextBuilder();
		private int[] keyOffsets = new int[64];
		private int keyDepth = -1;

		public JsonAggregateStream (RequestContext3 context) : base (context) {
		}

		/// <summary>
		/// Scans the map's keys once, after the base records them, to set the two flags used by
		/// OnEmitValue.
		/// </summary>
		public override void RecordArrayKeys (PropertyMap value) {
			base.RecordArrayKeys (value);
			if (hasColumnMap) {
				IReadable enumerator = columnMap.GetKeys();
				while (enumerator.HasValue()) {
					string str = (string)enumerator.GetValueObject();
					if (!this.HasArrayKeys && str.EndsWith("]")) {
						this.HasArrayKeys = true;
					}
					if (!this.HasIndexedKeys && str.IndexOf('[') > 0) {
						this.HasIndexedKeys = true;
					}
				}
			}
		}

		public override void OnStartToken (string value) {
			if (LastError != null) {
				return;
			}
			base.OnStartToken (value);
			if (!table.IsInNestedNode ()) {
				return;
			}
			try {
				// When KeyBuffer already extends below the table's path, the key grows by one
				// segment: "[index]" for an element of an array, an empty segment for other
				// containers, or "/name".
				if (KeyBuffer.Length > table.GetCurrentPath ().Length) {
					if (isArrayStart || isObjectStart) {
						int index = reader.GetNameStackDepth () - 2;
						if (reader.GetNameAt (index).Equals ("[")) {
							this.PushKey ("[" + reader.GetIndexAt (index) + "]");
						} else {
							this.PushKey ("");
						}
					} else {
						this.PushKey ("/" + value);
					}
				} else if (isArrayStart && JsonStreamHelper.IsInArray (reader, reader.GetNameStackDepth() - 1)) {
					int index = reader.GetNameStackDepth () - 2;
					if (reader.GetNameAt (index).Equals ("[")) {
						this.PushKey ("[" + reader.GetIndexAt (index) + "]");
					} else {
						this.PushKey ("");
					}
				} else {
					// Any other start begins a fresh key from the current path. For example, a
					// table path of "/json" and a current path of "/json/items" reset KeyBuffer to
					// "/json/items".
					keyDepth = -1;
					KeyBuffer.SetLength(0);
					this.PushKey (currentPath.ToString ());
				}
			}
			catch (Exception e) {
				LastError = e;
			}
		}

		public override void OnEndToken (string value) {
			if (LastError != null) {
				return;
			}
			try {
				// The base runs before the pop, so it still sees the full key. Empty end tokens
				// have no pop.
				base.OnEndToken (value);
				if (!StringUtil.IsNullOrEmpty (value)) {
					PopKey ();
				}
			} catch (Exception e) {
				LastError = e;
			}
		}

		protected internal override void OnEmitValue (string value) {
			string xpath;
			// An unnamed item is looked up as "key[index]", for example "/json/tags[0]", and
			// written under its mapped name if present.
			if (HasArrayKeys && StringUtil.IsNullOrEmpty (value)) {
				int id = reader.GetNameStackDepth () - 1;
				xpath = KeyBuffer.ToString () + "[" + reader.GetIndexAt (id) + "]";
				if (columnMap.ContainsKey (xpath)) {
					table.AddColumnWithPrefix (xpath, (string) columnMap.Get (xpath), valueIsNull ? null : valueBuffer.ToString());
				}
			}
			// An exact key match in the map is written under the mapped name, and the method
			// returns. The base emit runs too when the key has an index and differs in length from
			// currentPath.
			if (HasIndexedKeys) {
				xpath = KeyBuffer.ToString ();
				if (columnMap.ContainsKey (xpath)) {
					table.AddColumnWithPrefix (xpath, (string) columnMap.Get (xpath), valueIsNull ? null : valueBuffer.ToString ());
					if (xpath.IndexOf ("[") > 0 && xpath.Length != currentPath.Length) {
						base.EmitValue (value, true);
					}
					return;
				}
			}
			// Keys not in the map are written under the key itself, but only when array paths are
			// emitted inside the nested node.
			if (emitArrayPaths && table.IsInNestedNode ()) {
				xpath = KeyBuffer.ToString ();
				if (!hasColumnMap || !columnMap.ContainsKey (xpath)) {
					table.AddColumn (xpath, valueIsNull ? null : valueBuffer.ToString());
				}
			}
			base.EmitValue (value, true);
		}

		/// <summary>
		/// Same offset-stack scheme as PushPath in JsonFlattenStream.
		/// </summary>
		private void PushKey (string val) {
			keyDepth++;
			keyOffsets[keyDepth] = KeyBuffer.Length;
			KeyBuffer.Append (val);
		}

		private void PopKey() {
			if (keyDepth < 0) {
				return;
			}
			KeyBuffer.SetLength(keyOffsets[keyDepth]);
			keyDepth--;
		}
	}

	/// <summary>
	/// Reads JSON in which one repeat element lists the column names and entries under RowPath hold
	/// the row values. The values are matched to the names by position, by ColumnMap, or written
	/// whole when nested.
	/// </summary>
	internal class JsonRowStream : JsonStreamHelper, IJsonHandler {
		/// <summary>
		/// Path whose items supply the column names. Initialize copies it into ColumnNameElement
		/// when that is empty.
		/// </summary>
		protected internal String ColumnRepeatElement;

		protected internal String ColumnNameElement;

		/// <summary>
		/// Path of each data row. Initialize defaults it to "/json".
		/// </summary>
		protected internal String RowPath;

		protected internal PropertyMap ColumnMap;

		/// <summary>
		/// Optional renaming of discovered column names, applied in TryCaptureColumn before any
		/// prefix.
		/// </summary>
		protected internal PropertyMap ColumnLookup;

		private String columnPrefix;

		protected internal bool HasColumnMap;
		protected internal bool HasColumnLookup;

		/**
		 * Whether columns have been identified (either by a tag/@attribute that matches the table map or by the columnRepeatElement).  
		 */
		internal bool HasColumns;

		protected internal RequestContext3 Context;

		protected internal JsonReader Reader;

		protected internal RowHandler RowListener;

		protected internal bool InObject;
		protected internal bool InArray;

		/// <summary>
		/// Column names in discovery order. RepeatIndex picks from this list.
		/// </summary>
		protected internal ItemList2<String> ColumnNames = new ItemList2<String> ();

		/// <summary>
		/// Copied from the static default when the instance is created, so a later change to the
		/// default affects only new instances.
		/// </summary>
		private String columnNameKey = DefaultColumnNameKey;
		protected internal TableBuilder ObjectStack = new TableBuilder ();
		protected internal TableBuilder ColumnStack = new TableBuilder ();

		protected internal TextBuilder ValueBuffer = new TextBuilder ();
		private JsonWriter3 nameStack = new JsonWriter3 ();
		private TextBuilder nameBuffer = new TextBuilder ();
		/// <summary>
		/// Inverted meaning: true means no text has been collected, and TryMapValue then passes
		/// null.
		/// </summary>
		protected internal bool ValueAvailable = true;

		protected internal TextBuilder PathBuffer = new TextBuilder (1024);
		private int[] pathOffsets= new int[64];
		private int pathDepth = -1;
		/// <summary>
		/// Position in ColumnNames for the current unnamed row value. It is set back to -1 when a
		/// row ends.
		/// </summary>
		internal int RepeatIndex = -1;

		public JsonRowStream (RequestContext3 context) {
			if (context == null)
				throw new MirorelException ("JsonStreamRow", "The context must be specified for JsonStreamRow to create items.");
			Context = context;
		}

		/// <summary>
		/// Initialize must run first because it creates Reader. FlushColumns then rethrows any
		/// error stored during parsing.
		/// </summary>
		public void ReadRow (String par0) {
			Initialize ();
			this.ParseText (par0);
			this.FlushColumns ();
		}

		public void Initialize() {
			Reader = new JsonReader (this);
			Reader.SetBuildDom(false);
			Reader.Config ("CacheContent=False");
			Reader.Config ("TrackNameStackIndexes=True");
			Reader.Config ("FireEndElementBeforeStackUpdate=True");
			Reader.Config ("Charset=" + charset);
			// Either a repeat element or a preset list of column names is required. Otherwise no
			// column could be named.
			if (StringUtil.IsNullOrEmpty (ColumnRepeatElement)) {
				if (ColumnNames.Size () == 0) {
					throw new MirorelException ("JsonStreamRow", "Either a ColumnRepeatElement or the Column Name Vector must be specified.");
				}
			} else if (StringUtil.IsNullOrEmpty (ColumnNameElement)) {
				ColumnNameElement = ColumnRepeatElement;
			}
			if (StringUtil.IsNullOrEmpty (RowPath)) {
				RowPath = "/json";
			}
			ObjectStack.Reset();
			ColumnStack.Reset();
			// Preset names mean the discovery phase is skipped.
			if (ColumnNames.Size () > 0) {
				HasColumns = true;
			}
			// Bracket events are needed because OnStartToken and OnEndToken branch on "{", "[",
			// "}" and "]".
			Reader.Config ("FireEventsOnBrackets=True");
			// Recomputed from the current map, because SetColumnMap may have run before
			// Initialize.
			HasColumnMap = this.ColumnMap != null && this.ColumnMap.Size() > 0;
		}

		public void ParseText (String xmlStr) {
			// A stored error is raised before any new input is read.
			base.ThrowIfError ();
			Reader.SetInputText (xmlStr);
			try {
				Reader.ParseInput ();
			} catch (Exception e) {
				// Parser messages containing "Invalid JSON" become a response error with a fixed
				// explanation. Any other failure becomes a MirorelException with code "500".
				if (StringUtil.GetExceptionMessage(e).Contains("Invalid JSON")) {
					throw ResponseErrorMessages.CreateException("500", "{0} Expected json, but could not parse the response.", new Object[] {StringUtil.GetExceptionMessage(e)});
				} else {
					throw new MirorelException("500", StringUtil.GetExceptionMessage(e));
				}
			}
		}

		/// <summary>
		/// Feeds a chunk to the same reader for incremental parsing, with the same error mapping as
		/// ParseText. Initialize must have run.
		/// </summary>
		public void ParseChars (char[] x, int off, int len) {
			base.ThrowIfError ();
			try {
				Reader.Write (x, off, len);
			} catch (Exception e) {
				if (StringUtil.GetExceptionMessage(e).Contains("Invalid JSON")) {
					throw ResponseErrorMessages.CreateException("500", "{0} Expected json, but could not parse the response.", new Object[] { StringUtil.GetExceptionMessage(e) });
				} else {
					throw new MirorelException("500", StringUtil.GetExceptionMessage(e));
				}
			}
		}

		public void FlushColumns () {
			// The column stack is reset before the stored error is rethrown, so a failure still
			// leaves it empty.
			ColumnStack.Reset();
			base.ThrowIfError ();
		}

		public void SetRowListener (RowHandler column) {
			RowListener = column;
		}

		public void SetColumnRepeatElement (String value) {
			ColumnRepeatElement = JsonStreamHelper.NormalizePath(value);
		}

		public void SetColumnNameElement (String val) {
			ColumnNameElement = JsonStreamHelper.NormalizePath(val);
		}

		public void SetColumnNameKey (String val) {
			columnNameKey = val;
		}

		public void SetColumnPrefix (String val) {
			columnPrefix = val;
		}

		public void SetColumnLookup (PropertyMap map) {
			ColumnLookup = map;
			HasColumnLookup = ColumnLookup != null && ColumnLookup.Size() > 0;
		}

		public void SetColumnNames (ItemList2<String> val) {
			ColumnNames = val;
			if (ColumnNames != null && ColumnNames.Size () > 0) {
				HasColumns = true;
			}
		}

		public void SetRowPath (String val) {
			RowPath = JsonStreamHelper.NormalizePath(val);
		}

		/// <summary>
		/// The normalized map is stored, but the flag is tested on the value passed in.
		/// </summary>
		public virtual void SetColumnMap (PropertyMap value) {
			this.ColumnMap = NormalizeColumnMap (value, this.lowerCaseColumnNames);
			HasColumnMap = value != null && value.Size() > 0;
		}

		/// <summary>
		/// These setters only forward values to ColumnStack or nameStack, and their effect lies in
		/// those builders.
		/// </summary>
		public void SetTrackColumns (bool isAttr) {
			ColumnStack.SetLowerCaseNames(isAttr);
		}

		public void SetColumnIndex (int idx) {
			ColumnStack.SetNullHandling(idx);
		}

		public void AppendColumnChar (char character) {
			ColumnStack.SetPathSeparator(character);
		}

		public void AppendColumnString (String colNameItem) {
			ColumnStack.SetValueSeparator(colNameItem);
		}

		public void SetPendingFlag (bool isAttr) {
			nameStack.SetPrettyPrint(isAttr);
		}

		public virtual void OnValue (String name) {
			if (LastError != null) {
				return;
			}
			try {
				if (Reader.GetValueType() == 5) { // null
					ValueAvailable = true; // Ensure we add the key.
				} else {
					// Non-null text is unescaped and passed through SetColumnPrefix before it is
					// buffered. The raw name still goes to nameBuffer while a scope is open.
					ValueBuffer.Append(JsonStreamHelper.SetColumnPrefix(StringUtil.UnescapeJson(name)));
					ValueAvailable = false;
				}
				if (!nameStack.IsRoot()) {
					nameBuffer.Append (name);
				}
			} catch (Exception e) {
				LastError = e;
			}
		}

		public virtual void OnStartToken (String value) {
			if (LastError != null) {
				return;
			}
			try {
				// The offset array is doubled before it fills up, because PushPathSegment itself
				// never grows it.
				if (this.pathDepth == pathOffsets.Length - 1) {
					GrowPathStack();
				}
				InObject = false;
				InArray = false;
				if (value.Equals ("{")) {
					InObject = true;
				} else if (value.Equals ("[")) {
					InArray = true;
				} else {
					// Only property names add a "/name" segment. Bracket tokens leave the path
					// unchanged.
					PushPathSegment ("/" + value);
				}

				if (InObject || InArray) {
					// Discovery phase: ObjectStack is open or no columns are known yet. Pending
					// header rows are flushed before a new top-level container is read.
					if (ObjectStack.IsInNestedNode () || !HasColumns) {
						if (!ObjectStack.IsInNestedNode ()) {
							FlushPendingRows ();
						}
						String colName = PathBuffer.ToString();
						if (ColumnRepeatElement.Equals (colName)) {
							ObjectStack.EnterNode (colName);
						} else if (RowPath.Equals (colName)) {
							// A row that starts before any columns exist cannot be mapped, so
							// parsing stops.
							throw new MirorelException("JsonStreamRow", "Columns were not identified for the row data.");
						}
					} else {
						// Data phase: finished rows are flushed before a new row starts, when no
						// row is open.
						if (!ColumnStack.IsInNestedNode()) {
							this.FlushDataRows ();
						}
						String colName = PathBuffer.ToString ();
						if (RowPath.Equals (colName)) {
							ColumnStack.EnterNode (colName);
							// A row that is an array item and has no open scope opens one and
							// advances RepeatIndex.
							if (nameStack.IsRoot () && JsonStreamHelper.IsInArray(Reader, Reader.GetNameStackDepth () - 1)) {
								nameStack.BeginScope (colName);
								RepeatIndex++;
							}
						}
						if (!nameStack.IsRoot()) {
							if (InArray) {
								nameStack.AddArrayItemToAll (Reader.GetNameAt (Reader.GetNameStackDepth () - 2));
							} else if (InObject) {
								nameStack.BeginObjectAll (Reader.GetNameAt (Reader.GetNameStackDepth () - 2));
							}
						}
					}
				}
				ValueAvailable = true;
			} catch(Exception e) {
				LastError = e;
			}
		}

		public virtual void OnEndToken (String value) {
			if (LastError != null) {
				return;
			}
			bool isValue = false;
			int index = Reader.GetNameStackDepth () - 1;
			try {
				// Same scope handling as JsonFlattenStream. Once a scope has been written as a
				// column, the method returns before any path or row bookkeeping.
				if (!nameStack.IsRoot ()) {
					if (value.Equals ("]")) {
						nameStack.EndArrayAll ();
						if (nameStack.IsCurrentEmpty ()) {
							TryCaptureColumn (nameStack.GetCurrentName (), nameStack.RenderCurrent ());
							nameStack.EndScope ();
							return;
						}
					} else if (value.Equals ("}")) {
						nameStack.EndObjectAll ();
						if (nameStack.IsCurrentEmpty ()) {
							TryCaptureColumn (nameStack.GetCurrentName (), nameStack.RenderCurrent ());
							nameStack.EndScope ();
							return;
						}
					} else if (StringUtil.IsNullOrEmpty (value) || Reader.GetValueType () != 0 && Reader.GetValueType () != 1) {
						if (!nameStack.IsCurrentEmpty ()) {
							nameStack.AddPropertyAll (value, nameBuffer.ToString ());
						}
					}
				}
			} catch (Exception e) {
				LastError = e;
			} finally {
				nameBuffer.SetLength(0);
			}

			// Closing brackets, and any end at the top level, close the current row.
			if (value.Equals ("}") || value.Equals ("]") || index == 0) {
				// We have reached the end of the row.
				if (ObjectStack.IsInNestedNode () && PathBuffer.ToString ().Equals (ObjectStack.GetCurrentPath ())) {
					// This should not happen (but just in case it does...)
					try {
						ObjectStack.ExitNode ();
						FlushPendingRows ();
						// Columns count as identified once the repeat element closes, if the name
						// element is the repeat element itself or is empty.
						if (StringUtil.IsNullOrEmpty (ColumnNameElement) || ColumnNameElement.Equals(ColumnRepeatElement)) {
							HasColumns = true;
						}
					} catch (Exception e) {
						LastError = e;
					}
				} else if (ColumnStack.IsInNestedNode () && PathBuffer.ToString ().Equals (ColumnStack.GetCurrentPath ())) {
					try {
						ColumnStack.ExitNode ();
						RepeatIndex = -1; // Reset this ready for the next Row element.
					} catch (Exception e) {
						LastError = e;
					}
				} else if (ObjectStack.HasRootRows ()) {
					// Translate the first row to columns.
					try {
						FlushPendingRows ();
					} catch (Exception e) {
						LastError = e;
					}
				}
				if (index == 0) {
					// This is a Sub Summary (XPath is just / only)
					try {
						this.FlushDataRows ();
						PopPathSegment (); // Pop the bracket (i.e. /)
					} catch (Exception e) {
						LastError = e;
					}
				}
				return;
			} else if (StringUtil.IsNullOrEmpty(value)) {
				isValue = true;
				// Identify columns, based on the first row being sent.
				if (ObjectStack.IsInNestedNode () && PathBuffer.ToString().Equals (ObjectStack.GetCurrentPath())) {
					try {
						ObjectStack.ExitNode ();
						FlushPendingRows ();
						ObjectStack.EnterNode (PathBuffer.ToString ());
					} catch (Exception e) {
						LastError = e;
					}
				} else if (ColumnStack.IsInNestedNode ()) {
					// Inside a data row each unnamed item moves to the next column name.
					RepeatIndex++;
				}
			}
			// A named end at the repeat element path also marks the columns as identified.
			if (!HasColumns && !isValue && PathBuffer.ToString ().Equals (ColumnRepeatElement)) {
				HasColumns = true;
			}

			if (!isValue) {
				// Named ends with value type 0 or 1 map no value and only pop their segment.
				if (Reader.GetValueType () == 1 || Reader.GetValueType() == 0) {
					PopPathSegment();
					return;
				}
			}
			try {
				// A scope is closed only if the value was actually captured.
				if (TryMapValue() && !nameStack.IsRoot()) {
					nameStack.EndScope();
				}
			} catch (Exception e) {
				LastError = e;
			}

			ValueBuffer.SetLength(0);
			ValueAvailable = true;
			// Unnamed items whose parent name is "[" keep the path segment. Every other end pops
			// one.
			if (!isValue || !Reader.GetNameAt (index).Equals ("[")) {
				PopPathSegment ();
			}
		}

		/// <summary>
		/// The remaining handler callbacks do nothing, so indexes, comments, warnings and document
		/// boundaries do not affect output.
		/// </summary>
		public void HandleIndex (int line, String col) {
		}

		public void HandleComment (String name) {
		}

		public void HandleWarning (String name) {
		}

		public void OnStartDocument () {
		}

		public void OnEndDocument () {
		}

		protected internal virtual bool TryMapValue () {
			return TryCaptureColumn (PathBuffer.ToString (), ValueAvailable ? null : ValueBuffer.ToString ());
		}

		/// <summary>
		/// Three cases, tried in order: discovery of a column name, an explicit ColumnMap entry,
		/// and positional mapping inside a row. It returns false when none applies, and OnEndToken
		/// then keeps the scope open.
		/// </summary>
		protected internal virtual bool TryCaptureColumn(String path, String val) {
			if (ObjectStack.IsInNestedNode ()) {
				if (ColumnNameElement.Equals(path)) {
					// The name comes from ValueBuffer, not from val. For example, a prefix of "ns"
					// and the text "Total" give "ns:Total" unless ColumnLookup renames it.
					String nodeName = ValueBuffer.ToString();
					if (HasColumnLookup && ColumnLookup.ContainsKey((Object) nodeName)) {
						nodeName = (String) ColumnLookup.Get(nodeName);
					} else if (!StringUtil.IsNullOrEmpty(columnPrefix)) {
						nodeName = columnPrefix + ":" + nodeName;
					}
					ColumnNames.Add((Object) nodeName);
					ObjectStack.AddColumnWithPrefix (path, columnNameKey, nodeName);
					return true;
				} else {
					// Other values inside the repeat element are kept as plain columns of the
					// pending row.
					ObjectStack.AddColumn (path, val);
					return true;
				}
			} else if (HasColumnMap && this.ColumnMap.ContainsKey((Object) path)) {
				ColumnStack.AddColumnWithPrefix (path, (String) this.ColumnMap.Get (path), val);
				return true;
			} else if (ColumnStack.IsInNestedNode ()) {
				if (nameStack.IsRoot () || nameStack.IsCurrentEmpty ()) {
					// Example: with RepeatIndex 1 and ColumnNames ["id","name"], the value is
					// stored as path + "[1]" under "name". An index outside the list throws.
					if (RepeatIndex < 0 || RepeatIndex >= ColumnNames.Size ()) {
						throw new MirorelException ("JsonStreamRow", "Invalid column index (" + RepeatIndex + ") for the identified columns (size = " + ColumnNames.Size () + ").");
					}
					ColumnStack.AddColumnWithPrefix (path + "[" + RepeatIndex + "]", ColumnNames.Get (RepeatIndex), val);
					return true;
				}
			}
			return false;
		}

		protected internal void PushPathSegment(String name) {
			this.pathDepth++;
			pathOffsets[this.pathDepth] = PathBuffer.Length;
			PathBuffer.Append(name);
		}

		/// <summary>
		/// Truncates to the top offset and drops it. A matching push must have happened earlier.
		/// </summary>
		protected internal void PopPathSegment() {
			PathBuffer.SetLength(pathOffsets[this.pathDepth]);
			this.pathDepth--;
		}

		/// <summary>
		/// Each queued header row becomes a work item that gets the row values and the column
		/// table. It goes to the listener's OnStart, or to PushResults when no listener is set.
		/// </summary>
		private void FlushPendingRows() {
			while (ObjectStack.HasRootRows ()) {
				DataRow2 column = Context.GetWorkItem ();
				column.SetItemCaseSensitive (true);
				column.SetArrayList (ObjectStack.DequeueRootRow ());
				column.SetHashtable (ObjectStack.GetColumns ());
				if (RowListener == null) {
					Context.PushResults ();
				} else {
					RowListener.OnStart (Context);
				}
			}
		}

		/// <summary>
		/// Same as FlushPendingRows but for ColumnStack data rows, which go to the listener's
		/// OnFinish.
		/// </summary>
		private void FlushDataRows() {
			while (ColumnStack.HasRootRows()) {
				DataRow2 column = Context.GetWorkItem ();
				column.SetItemCaseSensitive (true);
				column.SetArrayList (ColumnStack.DequeueRootRow ());
				column.SetHashtable (ColumnStack.GetColumns ());
				if (RowListener == null) {
					Context.PushResults ();
				} else {
					RowListener.OnFinish (Context);
				}
			}
		}

		/// <summary>
		/// Doubles the capacity and copies only the live entries, 0 to pathDepth.
		/// </summary>
		private void GrowPathStack() {
			int[] expand = new int[pathOffsets.Length * 2];
			for (int i = 0; i <= this.pathDepth; i++) {
				expand[i] = pathOffsets[i];
			}
			pathOffsets = expand;
		}

		public static string DefaultColumnNameKey = "columnname";
	}

	/// <summary>
	/// Builds a tree of XPathNode objects from paths such as "/a/b[2]/c", reusing nodes that share
	/// a name and index, and writes the tree out as JSON.
	/// </summary>
	internal class XPathJsonWriter {
		private ObjectList3 rootNodes;
		/// <summary>
		/// Walk cursor for the path now being added. AddXPath's finally block resets it to null, so
		/// every path starts at the roots.
		/// </summary>
		private XPathNode currentNode;
		protected internal bool EncodeValues;
		protected internal bool BuildArrays;
		protected internal bool PrettyPrint = true;

		public XPathJsonWriter() {
			rootNodes = new ObjectList3();
		}

		/// <summary>
		/// Pairs names with values by position. Mismatched sizes leave the writer empty, and a pair
		/// that throws is skipped without notice.
		/// </summary>
		public XPathJsonWriter(ObjectList3 names, ObjectList3 values) {
			rootNodes = new ObjectList3();
			if (names.Size() != values.Size())
				return;
			for (int i = 0; i < names.Size(); i++) {
				try {
					AddPathValue(StringUtil.DefaultIfEmpty((String) names.Get(i), ""), StringUtil.DefaultIfEmpty((String) values.Get(i), ""));
				} catch (Exception e) {
				}
			}
		}

		public void SetEncodeValues(bool param) {
			EncodeValues = param;
		}

		public void SetBuildArrays(bool param) {
			BuildArrays = param;
		}

		public void SetPrettyPrint (bool param) {
			PrettyPrint = param;
		}

		public void AddPath(String xpath) {
			AddTypedPathValue(xpath, "", XPathNode.TypeRaw);
		}

		public void AddPathValue(String xpath, String value) {
			AddTypedPathValue (xpath, value, XPathNode.TypeRaw);
		}

		public void AddTypedPathValue(String xpath, String value, int flag) {
			AddXPath (xpath, value, flag, true);
		}

		/// <summary>
		/// Empty steps from the '/' split are skipped, so leading or doubled slashes do not matter.
		/// Raw values go through EncodeValue and object values are trimmed. The enc argument is
		/// read only when a new array-typed leaf is added with BuildArrays off.
		/// </summary>
		public void AddXPath(String xpath, String value, int flag, bool enc) {
			try {
				String[] nameSteps = StringUtil.Split (xpath, false, '/');
				String valueToUse = value;
				if (!StringUtil.IsNullOrEmpty(valueToUse)) {
					if (flag == XPathNode.TypeRaw) {
						valueToUse = EncodeValue (value);
					} else if (flag == XPathNode.TypeObject) {
						valueToUse = valueToUse.Trim ();
					}
				}

				for (int i = 0; i < nameSteps.Length; i++) {
					String name = nameSteps[i];
					if (name.Equals ("")) {
						continue;
					}
					bool lastNamestep = i == nameSteps.Length - 1;
					String stripped = StripPredicate(name);
					int max = 0;
					// The index comes only from a predicate after the first character. For
					// example, "item[2]" gives the name "item" and index 2, and "item" gives index
					// 0.
					if (name.IndexOf ('[') > 0) {
						max = this.GetIndex (name);
					}

					// The first step is matched against the existing roots by name, ignoring the
					// index.
					if (currentNode == null) {
						// Find the matching node, if it exists.
						foreach (XPathNode potentialMatch in rootNodes) {
							if (potentialMatch.GetName().Equals (stripped)) {
								currentNode = potentialMatch;
								break;
							}
						}
						if (currentNode == null) {
							currentNode = new XPathNode (stripped, "");
							if (lastNamestep) {
								// An array-typed leaf holds its value in an unnamed child. Any
								// other leaf stores it directly.
								if (flag == XPathNode.TypeArray && valueToUse != null) {
									XPathNode valueNode = new XPathNode ("", valueToUse);
									currentNode.AddChild(valueNode);
								} else {
									currentNode.SetValue (valueToUse);
								}
								currentNode.SetNodeType (flag);
							} else if (BuildArrays && flag <= XPathNode.TypeRaw) {
								if (StripPredicate (nameSteps[i + 1]).Equals ("Row")) {
									currentNode.SetNodeType (XPathNode.TypeArray);
								} else {
									currentNode.SetNodeType (XPathNode.TypeObject);
								}
							}
							rootNodes.Add ((Object) currentNode);
						} else if (flag == XPathNode.TypeArray && max > 0) {
							XPathNode valueNode = new XPathNode ("", valueToUse);
							if (currentNode.GetChildren ().Size () > 0 && currentNode.GetChild (0).GetName ().Equals ("Row")) {
								XPathNode cell = new XPathNode ("Row", "", XPathNode.TypeArray);
								cell.AddChild (valueNode);
								currentNode.AddChild (cell); // Add a Row for each value.
							} else {
								currentNode.AddChild (valueNode);
							}
						} else if (lastNamestep && flag > XPathNode.TypeRaw) {
							currentNode.SetNodeType (flag);
						}
					} else {
						// Check to see if the element already exists.
						bool matchesPath = false;
						// The order we want to visit for adding things is the inner-most filter because we want to add
						// to the last one that matches, so we need to keep track of the highest bucket.
						int highestBucket = -1;
						int lasMatchingSameNameElementIndex = -1;
						// Counts same-name children until the count reaches the index. For
						// example, with index 2 and three "item" children, the loop stops at the
						// third, with highestBucket 2 and that child's position recorded.
						for (int j = 0; highestBucket < max && j < currentNode.GetChildren ().Size (); j++) {
							if (currentNode.GetChild (j).GetName ().Equals (stripped)) {
								matchesPath = true;
								lasMatchingSameNameElementIndex = j;
								if (lastNamestep) {
									// For an array-typed last step, the matched child's own
									// children count as buckets, so the value can land inside the
									// array.
									if (flag == XPathNode.TypeArray && !stripped.Equals ("Row") || (BuildArrays && currentNode.GetChild (j).GetNodeType () == XPathNode.TypeArray)) {
										// Allow a match on the previous entry if the last entry was an attribute, because
										// we are looking for a child element, not attribute.
										// But only if we are not an attribute
										highestBucket = currentNode.GetChild (j).GetChildren ().Size () - 1;
										continue;
									}
								}
								highestBucket++;
							}
						}
						// With BuildArrays: no match adds a new child, a match at the index reuses
						// that child, and a lower match reshapes the last same-name sibling.
						if (BuildArrays) {
							if (!matchesPath) {
								// Insert a new entry.
								XPathNode addMe = new XPathNode (stripped, !lastNamestep ? "" : valueToUse, flag);
								if (currentNode.GetName ().Equals ("Row")) {
									currentNode.SetNodeType (XPathNode.TypeObject);
								}
								currentNode.AddChild (addMe);
								currentNode = addMe;
							} else if (highestBucket == max) {
								if (lastNamestep) {
									currentNode = currentNode.GetChild (lasMatchingSameNameElementIndex);
									currentNode.SetValue (valueToUse);
								} else {
									currentNode = currentNode.GetChild (lasMatchingSameNameElementIndex);
								}
							} else if (lasMatchingSameNameElementIndex >= 0 && lasMatchingSameNameElementIndex < currentNode.GetChildren ().Size ()) {
								XPathNode secondToHighestBucket = currentNode.GetChild (lasMatchingSameNameElementIndex);
								if (lastNamestep) {
									// A scalar leaf is turned into an array that holds its old
									// value as an unnamed first child, so the new value can sit
									// beside it.
									if (secondToHighestBucket.GetChildren ().Size () == 0 && secondToHighestBucket.GetNodeType () != XPathNode.TypeArray) {
										// Have the attribute be $ in the cell so the XPath is correct.
										// The Stored procedure adapter will remove the $.
										XPathNode valueNode = new XPathNode ("", secondToHighestBucket.GetValue (), secondToHighestBucket.GetNodeType ());
										secondToHighestBucket.SetValue ("");
										secondToHighestBucket.SetNodeType (XPathNode.TypeArray);
										secondToHighestBucket.AddChild (valueNode);
									}
									// check for another row
									if (!secondToHighestBucket.GetChild (0).GetName ().Equals ("Row")) {
										// Need to create the row as well.
										XPathNode valueNode = new XPathNode ("", valueToUse, flag);
										secondToHighestBucket.AddChild (valueNode);
									}
								} else if (stripped.Equals ("Row")) {
									XPathNode rowNode = new XPathNode ("Row", "", flag < XPathNode.TypeObject ? XPathNode.TypeObject : flag);
									if (lastNamestep) {
										rowNode.AddChild (new XPathNode ("", valueToUse, flag));
									}
									currentNode.AddChild (rowNode);
									currentNode = rowNode;
								} else if (!secondToHighestBucket.GetChild (0).GetName ().Equals ("Row")) {
									// If the first entry is not a Row, add it.
									// Take the entries and wrap it in a Row.  
									XPathNode rowNode = new XPathNode ("Row", XPathNode.TypeObject, new ObjectList3 (secondToHighestBucket.GetChildren ()));
									secondToHighestBucket.ClearChildren ();
									secondToHighestBucket.SetNodeType (XPathNode.TypeArray);
									secondToHighestBucket.AddChild (rowNode);
									// Need another Row element for this new entry
									rowNode = new XPathNode ("Row", "", XPathNode.TypeObject);
									secondToHighestBucket.AddChild (rowNode);
									currentNode = rowNode;
								} else if (max == secondToHighestBucket.GetChildren ().Size ()) {
									// This is a new entry, so we need to add another row element rather than update the existing one.
									XPathNode rowNode = new XPathNode ("Row", "", XPathNode.TypeArray);
									secondToHighestBucket.AddChild (rowNode);
									currentNode = rowNode;
								} else {
									currentNode = secondToHighestBucket.GetChild (secondToHighestBucket.GetChildren ().Size () - 1);
								}
							} else {
								throw new MirorelException ("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
							}
						} else {
							if (!matchesPath) {
								XPathNode addMe;
								// Without BuildArrays, an array value at the last step turns the
								// parent into an object. The value sits in an unnamed child when
								// enc is set or the value is empty.
								if (lastNamestep && flag == XPathNode.TypeArray && valueToUse != null) {
									currentNode.SetNodeType (XPathNode.TypeObject);
									// Add the attribute value as $ which the Stored procedure adapter will strip off.
									if (enc || StringUtil.IsNullOrEmpty (valueToUse)) {
										addMe = new XPathNode (stripped, "", flag);
										XPathNode valueNode = new XPathNode ("", valueToUse);
										addMe.AddChild (valueNode);
									} else {
										addMe = new XPathNode (stripped, valueToUse, flag);
									}
								} else if (stripped.Equals ("Row")) {
									// Indexed has an element for each column inside the first element.  
									// For placement we need to remove all the entries in this one and 
									// place them in a new Row.
									for (int j = 0; j < currentNode.GetChildren ().Size (); j++) {
										if (!currentNode.GetChild (j).GetName ().Equals ("Row")) {
											addMe = currentNode.GetChild (j);
											XPathNode valueNode = new XPathNode (addMe.GetName (), addMe.GetValue (), addMe.GetNodeType ());
											addMe.SetName ("Row");
											addMe.SetValue ("");
											addMe.SetNodeType (XPathNode.TypeArray);
											addMe.AddChild (valueNode);
										}
									}
									if (currentNode.GetNodeType () == XPathNode.TypeObject) {
										currentNode.SetNodeType (XPathNode.TypeArray);
									}
									addMe = new XPathNode (stripped, !lastNamestep ? "" : valueToUse, flag < XPathNode.TypeObject ? XPathNode.TypeObject : flag);
								} else if (!lastNamestep) {
									if (currentNode.GetName ().Equals ("Row")) {
										currentNode.SetNodeType (XPathNode.TypeObject);
									}
									// Could add an empty node
									addMe = new XPathNode (stripped, "", XPathNode.TypeObject);
								} else {
									if (flag == XPathNode.TypeArray) {
										currentNode.SetNodeType (XPathNode.TypeObject);
									}
									addMe = new XPathNode (stripped, valueToUse, flag);
								}
								currentNode.AddChild (addMe);
								currentNode = addMe;
							} else if (highestBucket == max) {
								if (lastNamestep) {
									currentNode = currentNode.GetChild (lasMatchingSameNameElementIndex);
									currentNode.SetValue (valueToUse);
								} else {
									currentNode = currentNode.GetChild (lasMatchingSameNameElementIndex);
								}
							} else if (highestBucket == max - 1) {
								XPathNode secondToHighestBucket = currentNode.GetChild (lasMatchingSameNameElementIndex);
								XPathNode addMe;
								if (stripped.Equals ("Row")) {
									// Wrap this in a row and add it.
									addMe = new XPathNode ("Row", "", flag < XPathNode.TypeObject ? XPathNode.TypeObject : flag);
									if (lastNamestep) {
										addMe.AddChild (new XPathNode ("", valueToUse, flag));
									}
									currentNode.AddChild (addMe);
									currentNode = addMe;
								} else if (lastNamestep && flag == XPathNode.TypeArray) {
									// Add the attribute value as $ which the Stored procedure adapter will strip off.
									addMe = currentNode.GetChild (lasMatchingSameNameElementIndex);
									// The new value is wrapped in a Row when the matched node
									// already holds Rows, so it keeps the same shape.
									if (addMe.GetChildren ().Size () > 0 && addMe.GetChild (0).GetName ().Equals("Row")) {
										addMe = new XPathNode("Row", "", XPathNode.TypeArray);
										addMe.AddChild (new XPathNode("", valueToUse));
									} else {
										addMe = new XPathNode("", valueToUse);
									}
									currentNode.GetChild (lasMatchingSameNameElementIndex).AddChild (addMe);
								} else if (lastNamestep && secondToHighestBucket.GetChildren ().Size () == 0 && secondToHighestBucket.GetNodeType () != XPathNode.TypeArray) {
									// Have the attribute be $ in the cell so the XPath is correct.
									// The Stored procedure adapter will remove the $.
									XPathNode valueNode = new XPathNode ("", secondToHighestBucket.GetValue (), secondToHighestBucket.GetNodeType ());
									secondToHighestBucket.SetValue ("");
									secondToHighestBucket.SetNodeType (XPathNode.TypeArray);
									secondToHighestBucket.AddChild (valueNode);
									addMe = new XPathNode ("", valueToUse, flag);
									secondToHighestBucket.AddChild (addMe);
								} else {
									addMe = new XPathNode (stripped, valueToUse, flag);
									currentNode.AddChild (addMe);
									currentNode = addMe;
								}
							} else if (lastNamestep) { // We must have matched on the last name step, so the flag must be updated.
								currentNode = currentNode.GetChild (lasMatchingSameNameElementIndex);
								currentNode.SetNodeType (flag);
							} else {
								// Example: "item[3]" when only one "item" exists, on a step that
								// is not the last, has skipped indexes, so it throws.
								throw new MirorelException ("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
							}
						}
					}
				}
			} catch (MirorelException e) {
				// MirorelException is wrapped with its full message. Other exceptions pass through
				// unchanged.
				throw new WrappedException2 ("Error adding XPath: " + e.GetFullMessage ());
			} finally {
				currentNode = null;
			}
		}

		/// <summary>
		/// The text between the first '[' and the first ']' is parsed as the index, so "row[12]"
		/// gives 12. A step without both brackets gives 0, and a non-numeric predicate throws.
		/// </summary>
		private int GetIndex(String nameStep) {
			// Determine the index to use by purely removing the predicate.
			// [1] will be 1, [2] = 2, etc.  
			int indexStart = nameStep.IndexOf ('[');
			int indexEnd = nameStep.IndexOf (']');
			String indexStr = "0";
			if (indexStart >= 0 && indexEnd >= 0) {
				indexStr = StringHelper.Substring (nameStep, indexStart + 1, indexEnd);
			}
			try {
				return StringUtil.ParseInt (indexStr);
			} catch (Exception e) {
				throw new MirorelException ("JsonWriter Error", "Illegal XPath, predicate only supports indicies. XPath=" + nameStep);
			}
		}

		/// <summary>
		/// Null is returned as null. Values are quoted as JSON strings only when EncodeValues is
		/// set.
		/// </summary>
		private String EncodeValue(String val) {
			if (val == null)
				return val;
			if (EncodeValues) {
				return StringUtil.QuoteJson(val);
			} else {
				return val;
			}
		}

		/// <summary>
		/// Returns the step up to its first '[', so "item[2]" becomes "item".
		/// </summary>
		private String StripPredicate(String nameStep) {
			int subScriptIndex = nameStep.IndexOf ('[');
			if (subScriptIndex >= 0)
				return StringHelper.Substring (nameStep, 0, subScriptIndex);
			return nameStep;
		}

		/// <summary>
		/// Roots are written in order into one buffer. A result of exactly "[]" or "{}" is returned
		/// as an empty string.
		/// </summary>
		public override string ToString() {
			TextBuilder ret = new TextBuilder();
			for (int i = 0; i < rootNodes.Size(); i++) {
				((XPathNode) rootNodes.Get(i)).WriteTo("", ret, PrettyPrint);
			}
			if (ret.ToString().Equals("[]") || ret.ToString().Equals("{}")) {
				return "";
			} else {
				return ret.ToString();
			}
		}
	}
}
