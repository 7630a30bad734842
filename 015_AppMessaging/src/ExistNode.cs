/*
 * Existence condition element. operatorName is fixed to notnull, so the condition holds when the
 * record exists and, if attr is set, the attribute has at least one value.
 */
using System;

namespace App.Messaging
{
	internal sealed class ExistNode : ConditionalNode
	{
		internal static KeywordMatcher ExistDefinition = new KeywordMatcher("exist", "mirorel:exist", "api:exist", new string[] { "exists", "notnull" });
		
		private string keywordName;
		
		/// <summary>
		/// Accepts only attr, action and item, and needs at least one of attr or item. Any other
		/// attribute name throws.
		/// </summary>
		public ExistNode(ElementNode i)
		{
			sourceNode = i;
			keywordName = ExistDefinition.GetNodeName(i);
			elseNode = null;
			IReadable l = sourceNode.AttributeList.Iterator();
			while (l.HasValue())
			{
				AttributeNode p = (AttributeNode)l.GetValueObject();
				string n = p.GetName();
				string o = p.GetValue();
				if (StringHelper.EqualsIgnoreCase(n, "attr"))
				{
					attributeRef = new FormatString(o, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(n, "action"))
				{
					action = o;
				}
				else if (StringHelper.EqualsIgnoreCase(n, "item"))
				{
					itemRef = new FormatString(o, sourceNode);
				}
				else{
					throw new ScriptException(keywordName, "Unknown attribute " + n + ".", sourceNode);
				}
			}
			operatorName = "notnull";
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
