/*
 * Turns trees of ValueNode objects into a flat list of columns, one per leaf, each named by the
 * path from its root. Subclasses say how many root trees a table has and supply each root node.
 * GetColumns collects the leaf columns of every root in order and then renumbers them from 0.
 * ApplySetting decides whether key and array nodes are descended into, how many array elements are
 * expanded, and how path parts are joined into names.
 */
using EvdeFen.Sql;
using EvdeFen.Util;
using System;

namespace App.Messaging
{

    internal abstract class FlattenSchemaBuilder
    {
        private FlattenSettings m_settings;

        public FlattenSchemaBuilder()
        {
            m_settings = new FlattenSettings();
        }

        /// <summary>
        /// Receives a null table when called through GetSchema.
        /// </summary>
        protected internal abstract int CountTopLevel(EvdeFen.Sql.SqlTable p0);
        protected internal abstract ValueNode GetNode(EvdeFen.Sql.SqlTable p0, int p1);

        /// <summary>
        /// Property names are matched without regard to case, and unknown names are ignored. An
        /// empty separator or name syntax falls back to "." or "Period". FlattenArrays goes through
        /// ParseFlattenArrays, where a null result turns array flattening off.
        /// </summary>
        public void ApplySetting(string propName, string propValue)
        {
            if (StringUtil.EqualsIgnoreCase("PeriodsSeparator", propName))
            {
                m_settings.Separator = StringUtil.DefaultIfEmpty(propValue, ".");
            }
            else if (StringUtil.EqualsIgnoreCase("FlattenObjects", propName))
            {
                m_settings.FlattenObjects = StringUtil.ParseBool(propValue, false);
            }
            else if (StringUtil.EqualsIgnoreCase("FlattenArrays", propName))
            {
                m_settings.FlattenArrays = ParseFlattenArrays(propValue);
            }
            else if (StringUtil.EqualsIgnoreCase("FullNameSyntax", propName))
            {
                m_settings.PeriodName = StringUtil.DefaultIfEmpty(propValue, "Period");
            }
        }

        /// <summary>
        /// Passes a null table to CountTopLevel and GetNode.
        /// </summary>
        public ColumnInfo[] GetSchema()
        {
            return GetColumns(null);
        }

        public ColumnInfo[] GetColumns(EvdeFen.Sql.SqlTable table)
        {
            int rootBranches = this.CountTopLevel(table);
            ItemList<ColumnInfo> treeNodes = new ItemList<ColumnInfo>();
            for (int i = 0; i < rootBranches; i++)
            {
                AddAll(treeNodes, GetBranchColumns(table, i));
            }
            // Leaves carry ordinal -1 while they are collected; this pass numbers them 0 to n-1
            // across all roots.
            for (int j = 0; j < treeNodes.Size(); j++)
            {
                treeNodes.Set(j, new ColumnInfo(j, treeNodes.Get(j)));
            }
            return treeNodes.ToArray();
        }

        private ColumnInfo[] GetBranchColumns(EvdeFen.Sql.SqlTable table, int index)
        {
            var root = GetNode(table, index);
            return CollectColumns(new object[0], root);
        }

        /// <summary>
        /// Each node extends the path with its own value, so a leaf "city" under key "address" is
        /// named "address.city" with the default separator. Key nodes are descended only when
        /// FlattenObjects is on, and array nodes only when FlattenArrays is non-null. Every other
        /// node, Object-kind nodes included, becomes one column copied from its ColumnInfo under
        /// the path name.
        /// </summary>
        private ColumnInfo[] CollectColumns(object[] parentPath, ValueNode pathNode)
        {
            ItemList<ColumnInfo> columns = new ItemList<ColumnInfo>();
            object[] path = AppendPath(parentPath, pathNode.GetValue());


            if (m_settings.FlattenObjects && pathNode.IsKey())
            {
                for (int propCount = pathNode.GetChildCount(),
                        i = 0; i < propCount; i++)
                {
                    ValueNode child = pathNode.GetChild(i);
                    AddAll(columns, CollectColumns(path, child));
                }
            }
            else if (m_settings.FlattenArrays != null && pathNode.IsArray())
            {
                // The element count can come from a per-path limit rather than from the node; see
                // GetArrayLength.
                for (int j = GetArrayLength(path, pathNode), i = 0; i < j; i++)
                {
                    ValueNode child = pathNode.GetChild(i);
                    AddAll(columns, CollectColumns(path, child));
                }
            }
            else {
                ColumnInfo key = pathNode.GetColumn();
                ColumnInfo pathColumn = new ColumnInfo(-1, key.GetCatalogName(),
                        key.GetSchemaName(), key.GetTableName(), BuildColumnName(path),
                        key.GetDataType(), key.GetBinaryDataType(), key.GetColumnSize(),
                        key.GetPrecision(), key.GetScale(), key.GetIsDbGenerated(),
                        key.GetIsOwnedByDB(), key.GetIsHidden(), key.GetIsNullable(),
                        key.GetIsReadonly(), key.GetIsKey(),
                        key.GetIsAutoIncrement(), key.GetDescription(),
                        key.GetReference(), InfoUtilities.CloneExtraInfo(key));
                columns.Add(pathColumn);
            }
            return columns.ToArray();
        }

        /// <summary>
        /// Looks up the lower-case name of the array's path in the FlattenArrays map. A missing
        /// entry or -1 means the node's own child count, and any other negative value becomes 0.
        /// With items=2, the array at path items yields two element columns however many children
        /// the node reports.
        /// </summary>
        private int GetArrayLength(object[] path, ValueNode node)
        {
            string file = BuildColumnName(path).ToLower();
            int u = -1;
            if (m_settings.FlattenArrays != null && m_settings.FlattenArrays.ContainsKey(file))
            {
                u = m_settings.FlattenArrays.Get(file);
            }
            if (u == -1)
            {
                u = node.GetChildCount();
            }
            if (u < 0)
            {
                u = 0;
            }
            return u;
        }

        private string BuildColumnName(object[] path)
        {
            // Only JSONPATH, in any case, selects bracketed indexes. The default "PERIOD" and the
            // "Period" fallback both give plain joining.
            string naming = m_settings.PeriodName;
            if (naming != null && StringHelper.EqualsIgnoreCase(naming, "JSONPATH"))
            {
                return JoinJsonPath(path, m_settings.Separator);
            }
            return JoinPath(path, m_settings.Separator);
        }

        /// <summary>
        /// Integer path parts, which generated array elements carry, are wrapped in brackets and
        /// still preceded by the delimiter. The path items, 0, id gives "items.[0].id", where
        /// JoinPath gives "items.0.id".
        /// </summary>
        private static string JoinJsonPath(object[] path, string delimeter)
        {

            TextBuilder builder = new TextBuilder();
            foreach (var item in path)
            {
                if (builder.Length > 0)
                {
                    builder.Append(delimeter);
                }
                if (item is int)
                {
                    builder.Append("[").Append(item).Append("]");
                }
                else
                {
                    builder.Append(item);
                }
            }
            return builder.ToString();
        }

        private static string JoinPath(object[] path, string delimeter)
        {

            TextBuilder builder = new TextBuilder();
            foreach (var item in path)
            {            
                if (builder.Length > 0) {
                    builder.Append(delimeter);
                }
                builder.Append(item);
            }
            return builder.ToString();
        }

        private static object[] AppendPath(object[] path, object pathKey)
        {
            object[] array = new object[path.Length + 1];
            Array.Copy(path, 0, array, 0, path.Length);
            array[array.Length - 1] = pathKey;
            return array;
        }

        private static void AddAll(ItemList<ColumnInfo> columns, ColumnInfo[] newColumns)
        {

            foreach(var column in newColumns)
            {
                columns.Add(column);
            }
        }

        /// <summary>
        /// Returns an empty map for empty input, for text ParseInt reads as anything other than -1,
        /// and for a true boolean. An empty map means every array is expanded to its own length. A
        /// false boolean returns null, which turns array flattening off. Any other text has to be a
        /// comma list of path=limit pairs such as "items=2,tags=0", stored with trimmed lower-case
        /// paths.
        /// </summary>
        public static KeyValueMap<string, int> ParseFlattenArrays(string flattenArrayOption)
        {


            KeyValueMap<string, int> o = new KeyValueMap<string, int>();
            if (StringUtil.IsNullOrEmpty(flattenArrayOption))
            {
                return o;
            }
            try
            {
                if (StringUtil.ParseInt(flattenArrayOption, -1) != -1)
                {
                    return o;
                }
            }
            catch (Exception)
            {
            }
            // Errors from the integer check are ignored, so a non-numeric value goes on to the
            // boolean checks.
            try
            {
                if (StringUtil.ParseBool(flattenArrayOption, false))
                {
                    return o;
                }
                if (!StringUtil.ParseBool(flattenArrayOption, true))
                {
                    return null;
                }
            }
            catch (Exception)
            {
            }
            string[] items = StringUtil.Split(flattenArrayOption, ",");
            if (items.Length == 0)
            {
                throw ErrorFactory2.Create("FlattenSchemaBuilder", "The value of the Flatten Array connection property is invalid");
            }
            foreach (string item in items)
            {
                string[] property = StringHelper.Split(item, "=");
                // Every pair has to split into exactly two parts on "=", otherwise the whole
                // option is rejected.
                if (property.Length != 2)
                {
                    throw ErrorFactory2.Create("FlattenSchemaBuilder", "The value of the Flatten Array connection property is invalid");
                }
                try
                {
                    string path = property[0].Trim().ToLower();
                    string limitTxt = property[1].Trim();
                    o.Put(path, StringUtil.ParseInt(limitTxt, 0));
                }
                catch (Exception)
                {
                    throw ErrorFactory2.Create("FlattenSchemaBuilder", "The value of the Flatten Array connection property is invalid");
                }
            }

            return o;
        }

        /// <summary>
        /// By default names use PERIOD joining with "." and neither objects nor arrays are
        /// flattened.
        /// </summary>
        private sealed class FlattenSettings
        {
            public string PeriodName;
            public string Separator;
            public bool FlattenObjects;
            public KeyValueMap<string, int> FlattenArrays;
            public FlattenSettings()
            {
                PeriodName = "PERIOD";
                Separator = ".";
                FlattenObjects = false;
                FlattenArrays = null;
            }
        }
    }
}
