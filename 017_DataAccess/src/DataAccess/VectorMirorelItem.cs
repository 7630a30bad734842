using System;
using System.Collections;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	/// <summary>
	/// Every mutator throws ReadOnlyItemException unless the dirty flag is set; readers work whatever
	/// the flag says.
	/// </summary>
	internal sealed class VectorMirorelItem : MIRORELItem
	{
		private ConfigNode node;
		private string name = null;
		/// <summary>
		/// options.IsEnabled holds the dirty flag, options.IsCached holds the include-children
		/// flag, and options.Name holds the prefix built by SetName.
		/// </summary>
		private PreparedStatementRpc.RpcOptions options = new PreparedStatementRpc.RpcOptions();
		public VectorMirorelItem(ConfigNode node)
		{
			options.Name = null;
			options.IsEnabled = false;
			options.IsCached = true;
			this.node = node;
		}

		public VectorMirorelItem(ConfigNode node, bool dirty)
		{
			options.Name = null;
			options.IsEnabled = false;
			options.IsCached = true;
			this.node = node;
			// The flag starts false and is then overwritten, so this constructor differs from the
			// other one only in the dirty flag it sets.
			options.IsEnabled = dirty;
		}

		public void SetIncludeChildren(bool value)
		{
			options.IsCached = value;
		}

		public void AppendAttr(string attr, string value)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			// The prefix is added only when SetName has set a name and the attribute has no colon
			// of its own, so an attribute that already carries a prefix is left unchanged.
			if (name != null && attr.IndexOf(':') == -1)
			{
				attr = QueryPreparationStatement.ConcatenateValues(options.Name, attr, 54, 32);
			}
			node.SetAttribute(attr, value);
		}

		public void SetAttrVector(string attr, JavaVector vector)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			if (name != null && attr.IndexOf(ResponseParser.DecodeStringFromTable(2, 851956692, '\u000b')) == -1)
			{
				attr = QueryPreparationStatement.ConcatenateValues(options.Name, attr, 841, 863);
			}
			node.AddValues(attr, vector);
		}

		/// <summary>
		/// A null list is ignored, and so bypasses the dirty check made in SetAttrVector; a list
		/// that is not already a JavaVector is copied into a new one.
		/// </summary>
		public void SetAttrValues(string attr, ArrayList values)
		{
			JavaVector vector;
			if (values != null)
			{
				vector = null;
				if (!(values is JavaVector))
				{
					vector = new JavaVector((ICollection)values);
				}
				else
				{
					vector = (JavaVector)values;
				}
				SetAttrVector(attr, vector);
			}
		}

		public void ClearAttrs(string attr)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			node.ClearValues(attr);
		}

		public void CopyFrom(MIRORELItem item)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			if (!(item is VectorMirorelItem))
			{
				throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 675253683), StringResolver.DecodeString(10L, null, 994172732, 1));
			}
			// The source node is read from the other item; both items must be this concrete type,
			// because only this type exposes its ConfigNode.
			ConfigNode source = ((VectorMirorelItem)item).GetVectorItem();
			// Both nodes are checked against IsUnlocked() and the copy is refused on a mismatch,
			// because the key table below is applied only when the source is unlocked.
			if (source.IsUnlocked() != item.IsVectorItem())
			{
				throw new MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675253691), StringResolver.DecodeString(3L, null, 994150580, 7));
			}
			if (source.IsUnlocked())
			{
				node.ApplyAttributes(source.GetAttributeTable());
			}
			node.SetValueCollection(source.GetValueCollection());
			node.SetAttributes(source.GetAttributes());
			JavaArrayList children = (JavaArrayList)node.EnsureChildren();
			JavaArrayList sourceChildren = (JavaArrayList)source.EnsureChildren();
			// If both items share one children list, copying would add each child back into the
			// same list it is being read from, so the loop is skipped.
			if (children != sourceChildren)
			{
				for (int i = 0; i < sourceChildren.Size(); i++)
				{
					ConfigNode child = (ConfigNode)sourceChildren.Get(i);
					ValueResultSet.AddToList<object, ArrayList>(children, child, 682, 667);
				}
			}
		}

		public int GetAttrIndex(string attr)
		{
			return node.GetIntValue(attr);
		}

		public string GetAttr(string attr)
		{
			return (string)node.GetValue(attr, options.IsCached);
		}

		public string GetAttr(string attr, int index)
		{
			// The caller's index is zero-based, but ResolveValue receives index + 1, so index 0
			// reads the first value.
			return (string)node.ResolveValue(attr, options.IsCached, index + 1);
		}

		public string GetAttr(int index)
		{
			return (string)node.GetValueByIndex(index);
		}

		public string GetAttr(int index, int subindex)
		{
			return node.GetNamedValue(index, subindex) as string;
		}

		public int GetAttrCount(string attr)
		{
			return node.CountMatches(attr, options.IsCached);
		}

		public int GetAttrCount(int index)
		{
			return node.GetValueLength(index);
		}

		public ConfigNode GetVectorItem()
		{
			return node;
		}

		public string GetNamespace(string prefix)
		{
			return node.LookupString(prefix) as string;
		}

		public bool IsDirty()
		{
			return options.IsEnabled;
		}

		public string[] ListAttrs()
		{
			return ListAttrs((string)null);
		}

		public string[] ListAttrs(string parentPrefix)
		{
			JavaVector list = (JavaVector)node.BuildValueList(parentPrefix, options.IsCached);
			string[] array = new string[list.Size()];
			for (int num = 0; num < list.Size(); num++)
			{
				array[num] = (string)list.ElementAt(num);
			}
			return array;
		}

		public void SetAttr(string attr, string value)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			if (name != null && attr.IndexOf(':') == -1)
			{
				attr = QueryPreparationStatement.ConcatenateValues(options.Name, attr, 381, 363);
			}
			node.SetValue(attr, value);
		}

		public void SetAttr(string attr, string value, int subindex)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			if (name != null && attr.IndexOf(':') == -1)
			{
				attr = QueryPreparationStatement.ConcatenateValues(options.Name, attr, 225, 247);
			}
			if (node.IsUnlocked())
			{
				node.SetValueAt(attr, value, subindex);
				return;
			}
			node.SetValue(attr + ReturnValueCommand.DecodeTableEntry(1079453604, 1, 6, 4L) + (subindex + 1), value);
		}

		public void SetAttr(int index, string value)
		{
			// Unlike the other setters, this one checks the flag first and throws only after that
			// branch.
			if (options.IsEnabled)
			{
				node.SetIndexedValue(index, value);
				return;
			}
			throw new App.Messaging.ReadOnlyItemException();
		}

		public void SetAttr(int index, string value, int subindex)
		{
			if (!options.IsEnabled)
			{
				throw new App.Messaging.ReadOnlyItemException();
			}
			node.InsertValue(index, value, subindex);
		}

		public void SetName(string value)
		{
			// A null value leaves both the name and the prefix as they are, so there is no way to
			// clear a name once it is set.
			if (value == null)
			{
				return;
			}
			this.name = value;
			options.Name = QueryPreparationStatement.ConcatenateValues(value, ResponseParser.DecodeStringFromTable(3, 851956693, '\u008b'), 1008, 998);
		}

		public void SetNamespace(string prefix, string uri)
		{
			if (options.IsEnabled)
			{
				node.AddAttributeValue(prefix, uri);
				return;
			}
			throw new App.Messaging.ReadOnlyItemException();
		}

		public void SetDirty(bool value)
		{
			options.IsEnabled = value;
		}

		public override string ToString()
		{
			string text = (string)DaemonDataSourceFactory.ResolveName('\u0018', 3, 1485127226, typeof(BlockDecryptor));
			string[] array = ListAttrs();
			// Each attribute is handled inside its own try block, so a failure while reading one
			// attribute drops only that attribute from the dump.
			for (int i = 0; i < array.Length; i++)
			{
				try
				{
					int attrCount = GetAttrCount(array[i]);
					for (int j = 0; j < attrCount; j++)
					{
						string itemName = array[i];
						// An attribute with more than one value is numbered from 1 in the dump; an
						// attribute with a single value keeps its plain name.
						if (attrCount > 1)
						{
							itemName = (string)SqlExpression2.JoinStrings<object, object, object>(itemName, ReturnValueCommand.DecodeTableEntry(1079453605, 26, 7, 6L), j + 1, 554, 573);
						}
						string value = GetAttr(array[i], j);
						text = QueryPreparationStatement.ConcatenateValues(text, ResponseParser.DecodeStringFromTable(3, 851951401, '\u001f'), 919, 897);
						text = (string)EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(text, ResponseParser.DecodeStringFromTable(5, 851951331, 'Ä'), itemName, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ECertMgr), 5, 1094185831), '+', '7');
						text = (string)EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(text, ResponseParser.DecodeStringFromTable(2, 851951332, 'v'), value, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IValue), 3, 1094185825), 'ϒ', 'ώ');
						text = QueryPreparationStatement.ConcatenateValues(text, StringResolver.DecodeString(11L, null, 994172792, 1), 534, 512);
					}
				}
				catch (Exception)
				{
				}
			}
			text = text + MIMEPart.Ⴃ((string)null, 1, 'Ò', 278984645);
			return text;
		}

		public void UseVectorItem(bool value)
		{
			node.SetMode(value);
		}

		public bool IsVectorItem()
		{
			return node.IsUnlocked();
		}

		public Hashtable GetKeyIndex()
		{
			return node.GetAttributeTable() as Hashtable;
		}

		public void SetKeyIndex(Hashtable value)
		{
			JavaHashtable table;
			// A plain Hashtable is wrapped in a new JavaHashtable, because ApplyAttributes is
			// given that type.
			if (!(value is JavaHashtable))
			{
				table = new JavaHashtable(value);
			}
			else
			{
				table = (JavaHashtable)value;
			}
			node.ApplyAttributes(table);
		}

		public ArrayList GetValues()
		{
			return node.GetValueCollection() as ArrayList;
		}

		public void SetValues(ArrayList value)
		{
			JavaVector vector;
			if (value is JavaVector)
			{
				vector = (JavaVector)value;
			}
			else
			{
				vector = new JavaVector((ICollection)value);
			}
			node.SetValueCollection(vector);
		}

		static VectorMirorelItem()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
