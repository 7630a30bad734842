using System;

namespace App.Messaging
{
	/// <summary>
	/// Flattens nested nodes and their values into table rows. Every distinct path becomes a column;
	/// repeated values of a column are joined into text or collected in a list.
	/// </summary>
	internal class TableBuilder
	{
		/// <summary>
		/// Values of nullHandling. NullAsText joins repeated values as text with "[null]" standing
		/// for nulls; any other value collects them in a list.
		/// </summary>
		protected internal static int NullAsEmpty = 0;
		protected internal static int NullAsText = 1;

		/// <summary>
		/// The ways in which paths are turned into column names </summary>
		protected internal static int DefaultOutputMode = 0;
		protected internal static int AttributeOutputMode = 1;

		/// <summary>
		/// How paths are turned into column names </summary>
		private int outputMode = DefaultOutputMode;

		/// <summary>
		/// How repeated values are held: joined with the value separator as text, or in a list </summary>
		private int nullHandling = NullAsEmpty;

		/// <summary>
		/// The separator used in column names built from paths </summary>
		private char pathSeparator = '.';
		private string valueSeparator = ",";

		/// <summary>
		/// Whether column names are turned to lower case </summary>
		private bool lowerCaseNames = true;

		/// <summary>
		/// Indicies that had null values, need not be very accurate, but is only an estimate </summary>
		internal ItemList2<int> nullColumnIndexes = new ItemList2<int>();

		/// <summary>
		/// Boolean flag that indicates that there are null indicies left to check, <em>might</em> return true even if all nulls have
		/// been filled </summary>
		internal bool hasPendingNulls = false;
		private bool recordSourceMap = false;
		private bool sharedColumns = false;
		private PropertyMap columns;
		private PathNode currentNode;
		private ItemList2<ObjectList3> rootRows;
		private KeyValueMap<string, int> columnIndexes;
		private KeyValueMap<string, ItemList2<int>> nodeColumns;
		private ItemList2<int> currentColumns;
		private KeyValueMap<string, string> pathByColumn;

		public TableBuilder() : base()
		{
			columns = new PropertyMap();
			currentNode = new PathNode();
			rootRows = new ItemList2<ObjectList3>();
			columnIndexes = new KeyValueMap<string, int>();
			nodeColumns = new KeyValueMap<string, ItemList2<int>>();
			currentColumns = new ItemList2<int>();
			pathByColumn = new KeyValueMap<string, string>();
		}

		/// <summary>
		/// Configures how paths are converted into column names </summary>
		public void SetOutputMode(int mode)
		{
			outputMode = mode;
		}

		/// <summary>
		/// Configures how multiple value columns are handled (represented in string output) </summary>
		public void SetNullHandling(int handling)
		{
			this.nullHandling = handling;
		}

		/// <summary>
		/// Configures whether column names are normalized to lower-case </summary>
		public void SetLowerCaseNames(bool lowerCase)
		{
			this.lowerCaseNames = lowerCase;
		}

		/// <summary>
		/// Configures the separator used in column names built from paths </summary>
		public void SetPathSeparator(char separator)
		{
			pathSeparator = separator;
		}

		/// <summary>
		/// Configures how multiple values are separated when represented as strings in columns </summary>
		public void SetValueSeparator(string separator)
		{
			valueSeparator = separator;
		}

		/// <summary>
		/// Whether to record the source path of each column </summary>
		public void SetRecordSourceMap(bool record)
		{
			recordSourceMap = record;
		}

		/// <summary>
		/// Uses a column map that is shared with other builders. </summary>
		public void SetColumns(PropertyMap sharedColumnMap)
		{
			columns = sharedColumnMap;
			sharedColumns = true;
		}

		/// <summary>
		/// Uses the given map from paths to column indexes. </summary>
		public void SetColumnIndex(KeyValueMap<string, int> indexMap)
		{
			columnIndexes = indexMap;
		}

		public char GetPathSeparator()
		{
			return pathSeparator;
		}

		public string GetCurrentPath()
		{
			return currentNode.GetName();
		}

		public PropertyMap GetColumns()
		{
			return columns;
		}

		public KeyValueMap<string, string> GetPathByColumn()
		{
			return pathByColumn;
		}

		/// <summary>
		/// Returns true if there are finished rows waiting to be taken </summary>
		public bool HasRootRows()
		{
			return rootRows.Size() > 0;
		}

		/// <summary>
		/// Removes and returns the next finished row </summary>
		public ObjectList3 DequeueRootRow()
		{
			ObjectList3 row = rootRows.Get(0);
			rootRows.RemoveAt(0);
			return row;
		}

		public bool IsInNestedNode()
		{
			return currentNode.GetParent() != null;
		}

		public void EnterNode(string path)
		{
			if (nodeColumns.ContainsKey(path))
			{
				currentColumns = nodeColumns.Get(path);
				// Entering the path that is already current only switches the column list and
				// builds no new node.
				if (currentNode.GetName().Equals(path))
				{
					return; // current
				}
			}
			else
			{
				// At the top level, the columns of the row just finished are kept under "" before
				// the new path gets its own list.
				if (!IsInNestedNode() && currentColumns.Size() > 0)
				{
					nodeColumns.Put("", currentColumns); // remember the columns of the previous row
				}
				currentColumns = new ItemList2<int>();
				nodeColumns.Put(path, currentColumns);
			}
			PathNode node = new PathNode();
			node.SetName(path);
			node.SetParent(currentNode);
			currentNode.AddChild(node);
			currentNode = node;
		}

		/// <summary>
		/// Leaves the current node and moves back to its parent. </summary>
		public void ExitNode()
		{
			LeaveNode(currentNode.GetName());
		}

		/// <summary>
		/// Moves back to the enclosing node if this is not the root node (since there is no parent). When the root is
		/// reached, the collected rows are flushed. </summary>
		public void LeaveNode(string path)
		{
			// The root has no parent, so leaving it does nothing.
			if (!IsInNestedNode())
			{
				return;
			}
			currentNode = currentNode.GetParent();
			if (this.hasPendingNulls)
			{
				// Columns governed by the node being left no longer count as pending nulls.
				foreach (int column in currentColumns)
				{
					nullColumnIndexes.Remove(column);
				}
				if (nullColumnIndexes.Size() == 0)
				{
					this.hasPendingNulls = false; // no more null indices left to assign
				}
			}
			if (!IsInNestedNode())
			{
				// Back at the root, the finished tree is turned into rows, which are queued for
				// DequeueRootRow.
				FlushRows(currentNode);
				currentColumns = new ItemList2<int>();
			}
			else
			{
				currentColumns = nodeColumns.Get(currentNode.GetName());
			}
		}

		public void AddColumn(string path, string value)
		{
			AddColumnWithPrefix(path, (string) null, value);
		}

		/// <summary>
		/// Creates the new nodes and attributes. </summary>
		public void AddColumnWithPrefix(string path, string prefix, string value)
		{
			EnsureColumn(path, (string) null, prefix, value);
		}

		public void EnsureColumn(string path, string prefix, string columnName, string value)
		{
			int column = -1;
			if (!columnIndexes.ContainsKey(path))
			{
				if (StringUtil.IsNullOrEmpty(columnName))
				{
					columnName = StringUtil.UnescapeJson(ResolveColumnName(path));
				}
				if (!StringUtil.IsNullOrEmpty(prefix))
				{
					columnName = prefix + columnName;
				}
				if (this.lowerCaseNames)
				{
					columnName = columnName.ToLower();
				}
				// accounts for the case where an existing column with the same path exists
				// and for unusual orderings, e.g. a subcategory selected before its category
				string parentPath = GetCurrentPath();
				string candidate = columnName;
				// On a name clash, parent path steps are put in front one by one; for example,
				// "name" under "/a/b" becomes "b.name".
				while (parentPath.IndexOf('/') > -1 && columns.ContainsKey(candidate))
				{
					int slash = parentPath.LastIndexOf('/');
					parentPath = StringHelper.Substring(parentPath, 0, slash);
					// This uses GetCurrentPath again rather than parentPath, so the prefix is cut
					// at slash from the full current path.
					candidate = NormalizePath(GetCurrentPath().Substring(slash + 1), pathSeparator) + pathSeparator + columnName;
					if (this.lowerCaseNames)
					{
						candidate = candidate.ToLower();
					}
				}
				columnName = candidate;
				column = columns.Size();
				PutColumnIndex(path, column); // for performance in case of many columns
				PutColumn(columnName, column);
				// The column count is capped at 250000, and the check comes after the column has
				// already been registered.
				if (columns.Size() > 250000)
				{
					throw new MirorelException("OutputNode", "Too many columns have been identified.  Please ensure your path is set correctly based on the file structure.");
				}
				currentColumns.Add(column); // new column governed by this routine
				if (recordSourceMap)
				{
					pathByColumn.Put(this.lowerCaseNames ? columnName.ToLower() : columnName, path);
				}
			}
			else
			{
				column = columnIndexes.Get(path);
			}
			SetNodeValue(currentNode, column, value);
		}

		private void PutColumn(string columnName, int column)
		{
			// a shared column map may be used by other builders
			if (sharedColumns)
			{
				// The shared maps are locked only while writing; the reads elsewhere take no lock.
				lock (columns)
				{
					columns.Put(this.lowerCaseNames ? columnName.ToLower() : columnName, column);
				}
			}
			else
			{
				columns.Put(this.lowerCaseNames ? columnName.ToLower() : columnName, column);
			}
		}


		private void PutColumnIndex(string path, int column)
		{
			// a shared column map may be used by other builders
			if (sharedColumns)
			{
				lock (columnIndexes)
				{
					columnIndexes.Put(path, column);
				}
			}
			else
			{
				columnIndexes.Put(path, column);
			}
		}



		/// <summary>
		/// Removes a value added for the column of the given path, often used after an entire group of fields is added.
		/// </summary>
		public void ClearColumnValue(string path)
		{
			if (columnIndexes.ContainsKey(path))
			{
				int column = columnIndexes.Get(path);
				if (column < currentNode.GetValues().Size())
				{
					currentNode.GetValues().SetAt(null, column);
				}
				if (!IsInNestedNode())
				{
					for (int index = 0; index < rootRows.Size(); index++)
					{
						if (column < rootRows.Get(index).Size())
						{
							rootRows.Get(index).SetAt(null, column);
						}
					}
				}
			}
		}

		private void SetNodeValue(PathNode node, int column, string value)
		{
			SetRowValue(node.GetValues(), column, value, true);
			// At the root level the value is also written into every finished row that has not
			// been taken yet.
			if (!IsInNestedNode())
			{
				for (int index = 0; index < rootRows.Size(); index++)
				{
					SetRowValue(rootRows.Get(index), column, value, false);
				}
			}
		}

		private void SetRowValue(ObjectList3 row, int column, string value, bool trackNulls)
		{
			if (column >= row.Size())
			{
				row.SetSize(column + 1);
			}
			object existing = row.Get(column);
			if (existing == null)
			{
				int nullIndex = -1;
				if (trackNulls)
				{
					// A null recorded earlier for this column is joined with the new value, so the
					// null still holds its place.
					nullIndex = this.hasPendingNulls ? nullColumnIndexes.IndexOf(column) : -1;
				}
				if (nullIndex >= 0)
				{
					if (this.nullHandling == NullAsText)
					{
						if (value == null)
						{
							value = "[null]";
						}
						row.SetAt("[null]" + valueSeparator + value, column);
					}
					else
					{
						ObjectList3 values = new ObjectList3();
						values.Add(null);
						values.Add(value);
						row.SetAt(values, column);
					}
					if (trackNulls)
					{
						nullColumnIndexes.RemoveAt(nullIndex);
						if (nullColumnIndexes.Size() == 0)
						{
							this.hasPendingNulls = false;
							return;
						}
					}
				}
				else
				{
					row.SetAt(value, column);
					// Nulls are tracked only for the node's own row, not for queued rows.
					if (trackNulls && value == null)
					{
						nullColumnIndexes.Add(column);
						this.hasPendingNulls = true;
					}
				}
			}
			else
			{
				// A second value for the same column is joined to the first, as text or as a list,
				// depending on nullHandling.
				if (existing is ObjectList3)
				{
					((ObjectList3) existing).Add(value);
				}
				else
				{
					if (this.nullHandling == NullAsText)
					{
						if (value == null)
						{
							value = "[null]";
						}
						row.SetAt(existing + valueSeparator + value, column);
					}
					else
					{
						ObjectList3 values = new ObjectList3();
						values.Add((string) existing);
						values.Add(value);
						row.SetAt(values, column);
					}
				}
			}
		}

		private void FlushRows(PathNode node)
		{
			this.CollectRows(node, rootRows, null);
		}

		/// <summary>
		/// Column Groups (multiple paths) cause the output to grow longer so that existing rows are padded to column size.
		/// However since multiple paths are possible each path will have a record of expanding to the longer size. </summary>
		private void CollectRows(PathNode node, ItemList2<ObjectList3> rows, ItemList2<ObjectList3> siblingRows)
		{
			int childCount = node.GetChildren().Size();
			if (childCount > 0)
			{
				// When children have different names, each run of same-named children forms a
				// group, and a later group is paired with the rows of the group before it.
				if (node.IsGroupSiblings())
				{
					ItemList2<ObjectList3> groupRows = new ItemList2<ObjectList3>();
					string groupName = node.GetChildren().Get(0).GetName();
					int groupCount;
					for (int childIndex = 0; childIndex < childCount; childIndex++)
					{
						PathNode child = node.GetChildren().Get(childIndex);
						if (!groupName.Equals(child.GetName()))
						{
							siblingRows = groupRows;
							groupRows = new ItemList2<ObjectList3>();
							groupName = child.GetName();
						}
						int firstNew = groupRows.Size();
						this.CollectRows(child, groupRows, siblingRows);
						for (int rowIndex = firstNew; rowIndex < groupRows.Size(); rowIndex++)
						{
							this.FillHoles(groupRows.Get(rowIndex), node.GetValues(), node.GetName());
						}
					}
					groupCount = groupRows.Size();
					for (int index = 0; index < groupCount; index++)
					{
						rows.Add(groupRows.Get(index));
					}
					groupRows.Clear();
				}
				else
				{
					for (int childIndex = 0; childIndex < childCount; childIndex++)
					{
						int firstNew = rows.Size();
						this.CollectRows(node.GetChildren().Get(childIndex), rows, siblingRows);
						for (int rowIndex = firstNew; rowIndex < rows.Size(); rowIndex++)
						{
							this.FillHoles(rows.Get(rowIndex), node.GetValues(), node.GetName());
						}
					}
				}
			}
			else if (siblingRows != null)
			{
				// A leaf with no children of its own gets one copy of each row from the previous
				// group, with its own values filling its columns.
				for (int count = siblingRows.Size(), index = 0; index < count; index++)
				{
					rows.Add(FillHolesCopy(siblingRows.Get(index), node.GetValues(), node.GetName()));
				}
			}
			else if (outputMode == AttributeOutputMode) // nested structure, do not add a row if empty
			{
				if (node.GetValues().Size() > 0)
				{
					rows.Add(node.GetValues());
				}
			}
			else if (node.GetValues().Size() > 0 || (node.GetParent() != null && !StringUtil.IsNullOrEmpty(node.GetParent().GetName()) && node.GetParent().GetValues().Size() > 0))
			{
				rows.Add(node.GetValues());
			}
			// Children and the parent link are cleared after collecting, so the tree is collected
			// only once.
			node.Reset();
		}

		/// <summary>
		/// Copies a row and fills the holes listed for the given path with the values of the template row.
		/// 
		/// <p>This function is used when "holes" are detected in a row when a table is added that causes the row
		/// to be inserted into another row at those offsets. The hole indexes are used to preserve the order of
		/// the existing elements by moving the old elements around the holes.
		/// </summary>
		/// <param name="source"> the source row </param>
		/// <param name="template"> a template row that contains enough elements that any required space for holes is available in the returned row </param>
		/// <param name="path"> the node path whose column list gives the holes </param>
		/// <returns> the hole-filled row
		/// </returns>
		private ObjectList3 FillHolesCopy(ObjectList3 source, ObjectList3 template, string path)
		{
			ObjectList3 result = new ObjectList3();
			result.AddAll(source);
			int templateSize = template.Size(); // a length candidate based on the size of the template and the hole-positions
			if (templateSize > result.Size()) // the new row will grow to accommodate the holes
			{
				result.SetSize(templateSize);
			}
			ItemList2<int> holes = nodeColumns.Get(path);
			if (holes != null)
			{
				int holeCount = holes.Size();
				// The list grows up to the highest hole, because holes can lie beyond both the row
				// and the template.
				if (holeCount > 0 && holes.Get(holeCount - 1) >= result.Size()) // another size candidate; the last holes might extend beyond the table or template sizes
				{
					result.SetSize(holes.Get(holeCount - 1) + 1);
				}
				foreach (int hole in holes)
				{
					if (hole >= templateSize) // past the end of the template
					{
						result.SetAt(null, hole);
					}
					else // in-range : all positions could be holes not just those past the end of the template row
					{
						result.SetAt(template.Get(hole), hole);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// This method is used to fill in holes for columns already known, prior to insertion of rows 
		/// containing a hole list. This method modifies its arguments in place. </summary>
		/// <param name="destination"> the destination row that will eventually be inserted into another </param>
		/// <param name="template"> the template from which values will be drawn for known holes </param>
		/// <param name="path"> the node path whose column list gives the holes </param>
		private void FillHoles(ObjectList3 destination, ObjectList3 template, string path)
		{
			int templateSize = template.Size();
			if (templateSize > destination.Size())
			{
				destination.SetSize(templateSize);
			}
			ItemList2<int> holes = nodeColumns.Get(path);
			if (holes != null)
			{
				int holeCount = holes.Size();
				if (holeCount > 0 && holes.Get(holeCount - 1) >= destination.Size())
				{
					destination.SetSize(holes.Get(holeCount - 1) + 1);
				}
				foreach (int hole in holes)
				{
					if (templateSize <= hole) // the destination has grown past the hole-index
					{
						destination.SetAt(null, hole);
					}
					else
					{
						destination.SetAt(template.Get(hole), hole);
					}
				}
			}
		}

		/// <summary>
		/// reset a node and it's rows to the default state without leaving the entire file
		/// </summary>
		public void Reset()
		{
			if (!sharedColumns)
			{
				columns = new PropertyMap();
				columnIndexes.Clear();
			}
			rootRows.Clear();
			nodeColumns.Clear();
			currentColumns.Clear();
			nullColumnIndexes.Clear();
			hasPendingNulls = false;
			currentNode.Reset();
			currentNode = new PathNode();

		}


		/// <summary>
		/// Converts a path into a column name relative to the current node
		/// </summary>
		public string ResolveColumnName(string path)
		{
			string result = "/";
			if (IsInNestedNode())
			{
				int currentSlash = currentNode.GetName().LastIndexOf('/'); // last index of current path
				int slash = path.LastIndexOf('/');
				// last index of the new conversion
				if (currentSlash == slash)
				{
					if (outputMode == AttributeOutputMode)
					{
						if (slash == 0)
						{
							result = StringHelper.Substring(path, 1);
						}
						else
						{
							// LastIndexOf gives -1 when there is no '@', so attributeStart is 0
							// and the test fails.
							int attributeStart = path.LastIndexOf('@') + 1; // -1 + 1 = 0 (none)
							if (attributeStart > slash)
							{
								result = StringHelper.Substring(path, attributeStart);
								return NormalizePath(result, pathSeparator); // special case multi-level hierarchy
							}
						}
					}
					else if (path.EndsWith("/*"))
					{ //check to see if the path ends in /*
						result = StringHelper.Substring(path, 0, slash); //remove the ending /*
						slash = result.LastIndexOf('/'); //find the new bound for the end of the path
						result = StringHelper.Substring(result, slash + 1); //remove the other path information
					}
					else
					{
						result = StringHelper.Substring(path, slash + 1); //take all the info from the end of the string
					}
				}
				// For a deeper path, the part after the current node is kept and its first step is
				// dropped; for example, current "/a" and path "/a/b/c" give "c".
				if (slash > currentSlash && slash != path.Length - 1)
				{ // new path extends beyond the existing current path, cut off repeated elements of the child path
					result = StringHelper.Substring(path, currentSlash + 1);
					if (outputMode != AttributeOutputMode || currentNode.GetName().Length > 1)
					{
						result = StringHelper.Substring(result, result.IndexOf('/') + 1);
					}
				}
			}
			else
			{
				result = path;
			}
			if (outputMode == AttributeOutputMode && result.IndexOf('@') > 0)
			{
				result = StringUtil.Replace(result, "@", pathSeparator + "");
			}
			return NormalizePath(result, pathSeparator);
		}

		/// <summary>
		/// Replaces path separators and index brackets by the given separator, keeping escaped slashes. </summary>
		public static string NormalizePath(string path, char separator)
		{
			char[] chars = new char[path.Length];
			int length = 0;
			bool escaped = false;
			for (int index = 0; index < path.Length; index++)
			{
				char ch = path[index];
				if (ch == '/' || ch == '\\')
				{
					// A backslash followed by a slash is kept as one escaped slash and is not
					// turned into the separator; for example, "a\/b" stays "a/b".
					if ((length == 0 || !(chars[length - 1] == '\\')) | escaped)
					{
						chars[length] = ch == '\\' ? '\\' : separator;
						length++;
					}
					else
					{
						length--;
						chars[length] = ch;
						length++;
						escaped = true;
						continue;
					}
				}
				else
				{
					// Brackets become the separator, so "x[2]" with '.' gives "x.2".
					if (ch == '[')
					{
						chars[length] = separator;
						length++;
					}
					else if (ch != ']')
					{
						chars[length] = ch;
						length++;
					}
				}
				escaped = false;
			}
			return new string(chars, 0, length);
		}
	}

}
