/*
 * Adapts one item object to the ConfigNode interface, so attribute reads and writes on the node go
 * to the wrapped item's GetAttr, SetAttr and ListAttrs. The constructor sets the backing item that
 * most overrides use. Reads return the attribute as a string or as a vector holding at most one
 * value. Several write methods swallow the item's exception, while TrySetValue reports it as
 * false. Copying children and SetAttribute always throw, with the item name in the message.
 */
using System;
using System.Linq;
using MelmeTro;

namespace DataAccess
{
	internal sealed class RssItemAttributes : ConfigNode
	{
		internal MelmeTro.MIRORELBasicItem backingItem = null;

		/// <summary>
		/// The name of the wrapped item.
		/// </summary>
		public string itemName = nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675269828);

		/// <summary>
		/// Creates a new instance for the provided item.
		/// </summary>
		public RssItemAttributes(MelmeTro.MIRORELBasicItem item)
		{
			backingItem = item;
			// Replaces the field's default so that exception messages raised later name this item.
			itemName = item.GetName();
		}

		static RssItemAttributes()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override void CopyChildrenFrom(ConfigNode parent, bool reverse)
		{
			throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675253691), QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(12, 1116037641, 8), itemName, 60, 42));
		}

		public override string ResolveValue(string attr, bool show, int type)
		{
			// Only type 1 is served; every other type throws with both the attribute and the item
			// name in the message.
			switch (type)
			{
				case 1:
					return backingItem.GetAttr(attr) as string;
				default:
					throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(type, 6, 675253685), EvdeFen.Functions.MINUTE.FormatMessage<string, string, string, string>(ResponseParser.DecodeStringAlternate(5, 333534859, 'T'), attr, MelmeTro.Formatters.toitalic.DecodeString(991537510, '\u008F', 4), itemName, '0', ','));
			}
		}

		public override int CountMatches(string name, bool show)
		{
			// An attribute is either present or absent here, so the count is never above 1.
			return backingItem.GetAttr(name) != null ? 1 : 0;
		}

		public override string GetValue(string attr, bool show)
		{
			object value = null;
			value = backingItem.GetAttr(attr);
			// The cast throws if the stored value is not a string; a null value passes through as
			// null.
			return (string)value;
		}

		public override MelmeTro.core.j2cs.JavaVector FindNodes(string column, bool attrTypeList)
		{
			MelmeTro.core.j2cs.JavaVector results = new MelmeTro.core.j2cs.JavaVector();
			object value = null;
			// A read failure is treated as a missing attribute, so the caller gets an empty vector
			// instead of an exception.
			try
			{
				value = backingItem.GetAttr(column);
			}
			catch (MelmeTro.MIRORELException e)
			{
				/* ignore */
			}
			if ((string)value != null)
			{
				MelmeTro.core.ValueResultSet.AddValue<object, System.Collections.ArrayList>(results, (string)value, 524, 573);
			}
			return results;
		}

		public override void AppendValues(string attr, MelmeTro.core.j2cs.JavaVector values)
		{
			// A null or empty vector returns without writing anything.
			if ((values == null) || (values.Size() <= 0))
			{
				return;
			}
			try
			{
				// Only the first element is written; for example, a vector holding "a" and "b"
				// sets the attribute to "a".
				backingItem.SetAttr(attr, (string)values.ElementAt(0));
			}
			catch (MelmeTro.MIRORELException e)
			{
				System.Exception exc = e;
				/* ignore */		
			}
		}

		public override void AppendValue(string attr, string value)
		{
			try
			{
				backingItem.SetAttr(attr, value);
			}
			catch (MelmeTro.MIRORELException e)
			{
				System.Exception exc = e;
				/* ignore */
			}
		}

		public override MelmeTro.core.j2cs.JavaVector BuildValueList(string column, bool attrTypeList)
		{
			if (column == null)
			{
				// A null column is replaced with a fixed pattern before matching.
				column = ResponseParser.DecodeStringFromTable(7, 851956687, 'b');
			}
			string[] attrs = backingItem.ListAttrs();
			MelmeTro.core.j2cs.JavaVector results = new MelmeTro.core.j2cs.JavaVector();
			for (int i = 0; i < attrs.Length; i++)
			{
				string name = attrs[i];
				// Names that fail ConfigParser.MatchesIgnoreCase against column are skipped, and
				// the rest keep the order ListAttrs gave them.
				if (!ConfigParser.MatchesIgnoreCase(name, column))
				{
					continue;
				}
				MelmeTro.core.ValueResultSet.AddValue<object, System.Collections.ArrayList>(results, name, 449, 496);
			}
			return results;
		}

		public override void AddAttributeValue(string attr, string value)
		{
		}

		public override void RemoveAttribute(string attr, string value)
		{
		}

		public override bool TrySetValue(string attr, string value)
		{
			// Unlike SetValue, a failure from the item becomes a false result instead of
			// propagating.
			bool worked = false;
			try
			{
				backingItem.SetAttr(attr, value);
				worked = true;
			}
			catch (MelmeTro.MIRORELException e)
			{
				/* ignore */
				worked = false;
			}
			return worked;
		}

		public override void SetValue(string attr, string value)
		{
			backingItem.SetAttr(attr, value);
		}

		public override void SetAttribute(string where, string orderBy)
		{
			throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.DecodeString(2, 1, 675253682), QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(5, 333536495, '%'), itemName, 522, 540));
		}

		public override string LookupString(string attr)
		{
			return null;
		}

		public override void ClearValues(string attr)
		{
			// Clearing is done by storing null for the attribute.
			backingItem.SetAttr(attr, null);
		}

		public override MelmeTro.core.j2cs.JavaHashtable EnsureAttributes()
		{
			// Each call returns a new, empty table that is not linked to the item.
			return new MelmeTro.core.j2cs.JavaHashtable();
		}

		internal static byte[] ComputeHash<T0>(T0 algorithm, short key1, short key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			// Returns the hash only when key1 XOR key2 equals 96, for example key1 0 with key2 96;
			// any other pair yields null.
			if ((key2 ^ key1) - 96 != 0)
			{
				return null;
			}
			return algorithm.Hash;
		}

		internal static string GetSerialNumber<T0>(T0 certificate, int key1, char key2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
		{
			// Returns the serial number only when key1 XOR key2 equals 8, for example key1 0 with
			// key2 '\b'; any other pair yields null.
			if ((key2 ^ key1) - 8 != 0)
			{
				return null;
			}
			return certificate.SerialNumber;
		}
	}
}
