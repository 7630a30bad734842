/*
 * Assembles attribute items and name checks for a relational info context. BuildItem starts from
 * an empty item and fills it in two stages. First it copies the session page's four fields and its
 * property table. Then it walks the current tree node, looking at page-tagged children and their
 * settings-tagged children, and pairs two named settings into one attribute. The other two helpers
 * are stateless predicates on a name.
 */
namespace MelmeTro.core
{
	using System.Collections;
	using EvdeFen.Sql;
	using DataAccess;
	using nsoftware.IPWorks;
	using MelmeTro.core.j2cs;
	using MelmeTro.Formatters;
	using TDS.Core;

	internal partial class MIRORELInfoContext : MIRORELContextBase, IRelationalDataAccess
	{

		/// <summary>
		/// Linear scan over KnownNames that stops at the first case-insensitive match; an empty
		/// KnownNames array gives false.
		/// </summary>
		private static bool MatchesKnownName(string name)
		{
			for (int index = 0; index < KnownNames.Length; index++)
			{
				if (Utilities.EqualIgnoreCase(KnownNames[index], name))
				{
					return true;
				}
			}
			return false;
		}

		private static MIRORELItem BuildItem(XmlEventHandler handler)
		{
			MIRORELItem item = MelmeTroUtil.GetEmptyItem();
			object command = handler.Session.GetPage();
			// A null page leaves builder null and skips the page attributes, while a non-null page
			// of another type makes this cast throw.
			QueryBuilder builder = (QueryBuilder)command;
			if (builder != null)
			{
				item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079471513, 2, 1, 2L), builder.Suffix);
				item.SetAttr(ResponseParser.DecodeStringFromTable(6, 851935955, '\u000C'), builder.BasePath);
				item.SetAttr(ECertMgr.DecodeString(14, 8, 675275000), builder.separator);
				item.SetAttr(toitalic.DecodeString(991528122, '\u008A', 4), builder.Category);
				if (builder.Properties != null && builder.Properties.Size() > 0)
				{
					JavaEnumeration keys = (JavaEnumeration)builder.Properties.Keys();
					while (keys.HasMoreElements())
					{
						// Each property key becomes its own attribute name built from a fixed
						// prefix, so keys that differ only in case produce distinct names.
						string key = (string)keys.NextElement();
						item.SetAttr(QueryPreparationStatement.ConcatenateValues<string, string>(ECertMgr.DecodeString(6, 4, 675258318), key, 226, 244), (string)builder.Properties.Get(key));
					}
				}
			}
			// Without a current node, the item holds only the page attributes.
			if (handler.CurrentNode == null)
			{
				return item;
			}
			for (int pageIndex = 0; pageIndex < handler.CurrentNode.GetNodeCount(); pageIndex++)
			{
				object pageChild = handler.CurrentNode.GetNodeAt(pageIndex);
				TreeNode pageNode = pageChild as TreeNode;
				if (pageNode == null || !(pageNode.tag is PageNode))
				{
					continue;
				}
				for (int settingsIndex = 0; settingsIndex < pageNode.GetNodeCount(); settingsIndex++)
				{
					object settingsChild = pageNode.GetNodeAt(settingsIndex);
					TreeNode settingsNode = settingsChild as TreeNode;
					if (settingsNode == null || !(settingsNode.tag is ConnectionSettings2))
					{
						continue;
					}
					// Name and value reset for each settings node, and a later matching setting in
					// the same list overwrites an earlier one.
					string settingName = null;
					string settingValue = null;
					foreach (object entry in (ArrayList)settingsNode.values)
					{
						ConnectionSetting setting = entry as ConnectionSetting;
						if (setting == null)
						{
							continue;
						}
						if (Utilities.EqualIgnoreCase(StringResolver.DecodeString(15L, null, 994156096, 0), setting.GetName()))
						{
							settingName = setting.GetDescription();
						}
						else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(9, 1116022940, 8), setting.GetName()))
						{
							settingValue = setting.GetDescription();
						}
					}
					// The name must be non-empty, but an empty value still counts, so name "X"
					// with value "" adds an attribute while a missing value adds none.
					if (!Utilities.IsNullOrEmpty(settingName) && settingValue != null)
					{
						item.SetAttr(QueryPreparationStatement.ConcatenateValues<string, string>(TDS_Token.DecodeCachedString(typeof(FormulaColumnRewriter5), 6, 1094176200), settingName, 649, 671), settingValue);
					}
				}
			}
			return item;
		}

		/// <summary>
		/// Despite its name, this returns true only for a name that ends in one of two script
		/// suffixes, compared case-insensitively, and that MetadataUtil does not report as a system
		/// table name (015's SchemaCacheConnection.IsScriptFile).
		/// </summary>
		private static bool IsSystemScriptName(string name)
		{
			bool hasScriptSuffix = Utilities.EndsWith(name, StringResolver.DecodeString(2L, null, 994155818, 3), true)
				|| Utilities.EndsWith(name, ConnectionOption.DecodeString(1, 1116032859, 4), true);
			if (!hasScriptSuffix)
			{
				return false;
			}
			// Checking the suffix first means MetadataUtil is consulted only for script-like
			// names.
			return !MetadataUtil.IsSystemTable(name);
		}
	}
}
