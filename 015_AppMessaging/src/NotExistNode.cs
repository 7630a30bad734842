/*
 * Non-existence condition element. operatorName is fixed to null, so the condition holds when the
 * record is missing or, with attr set, when the attribute has no values. A record that is found
 * with no attr gives false.
 */
using System;

namespace App.Messaging
{
	internal sealed class NotExistNode : ConditionalNode
	{
		internal static KeywordMatcher NotExistDefinition = new KeywordMatcher("notexist", "mirorel:notexist", "api:notexist", new string[] { "notexists", "null" });
		
		private string keywordName;

		/// <summary>
		/// Accepts only attr, action and item, and needs at least one of attr or item.
		/// </summary>
		public NotExistNode(ElementNode i)
		{
			sourceNode = i;
			keywordName = NotExistDefinition.GetNodeName(i);
			elseNode = null;
			IReadable l = sourceNode.AttributeList.Iterator();
			while (l.HasValue())
			{
				AttributeNode w = (AttributeNode)l.GetValueObject();
				string p = w.GetName();
				string u = w.GetValue();
				if (StringHelper.EqualsIgnoreCase(p, "attr"))
				{
					attributeRef = new FormatString(u, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(p, "action"))
				{
					action = u;
				}
				else if (StringHelper.EqualsIgnoreCase(p, "item"))
				{
					itemRef = new FormatString(u, sourceNode);
				}
				else{
					throw new ScriptException(keywordName, "Unknown attribute " + p + ".", sourceNode);
				}
			}
			operatorName = "null";
			if ((attributeRef == null) && (itemRef == null))
			{
				throw new ScriptException(keywordName, "Attribute 'attr' must be specified for " + keywordName + ".", sourceNode);
			}
		}

		public override string ToText()
		{
			return keywordName;
		}
	}
}
