/*
 * Inequality condition element. It accepts only attr, value, item, action and case, and it
 * requires attr and value. It sets operatorName to notequals, or to notequalsignorecase when case
 * is ignore or insensitive. Because ConditionalNode does the evaluation, an attribute with no
 * values throws instead of counting as unequal.
 */
using System;

namespace App.Messaging
{
	internal sealed class NotEqualsNode : ConditionalNode
	{
		internal static KeywordMatcher NotEqualsDefinition = new KeywordMatcher("notequals", "mirorel:notequals", "api:notequals", new string[] { "notequal" });
		
		private string keywordName;

		/// <summary>
		/// The base parameterless constructor runs first. This class's own keywordName is what
		/// ToText and its exceptions use.
		/// </summary>
		public NotEqualsNode(ElementNode i)
		{
			sourceNode = i;
			keywordName = NotEqualsDefinition.GetNodeName(i);
			elseNode = null;
			int l = 0;
			string o = null;
			IReadable p = sourceNode.AttributeList.Iterator();
			while (p.HasValue())
			{
				AttributeNode y = (AttributeNode)p.GetValueObject();
				string u = y.GetName();
				string w = y.GetValue();
				if (StringHelper.EqualsIgnoreCase(u, "attr"))
				{
					attributeRef = new FormatString(w, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(u, "value"))
				{
					valueRef = new FormatString(w, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(u, "item"))
				{
					itemRef = new FormatString(w, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(u, "action"))
				{
					action = w;
				}
				else if (StringHelper.EqualsIgnoreCase(u, "case"))
				{
					o = w;
				}
				else
				{
					throw new ScriptException(keywordName, "Unknown attribute " + u + ".", sourceNode);
				}
				l++;
			}
			operatorName = "notequals";
			if (o != null)
			{
				if (StringHelper.EqualsIgnoreCase(o, "ignore") || StringHelper.EqualsIgnoreCase(o, "insensitive"))
				{
					operatorName = "notequalsignorecase";
				}
			}
			if ((attributeRef == null) || (valueRef == null))
			{
				throw new ScriptException(keywordName, "Attribute 'attr' and 'value' must be specified for " + keywordName + ".", sourceNode);
			}
		}

		public override string ToText()
		{
			return keywordName;
		}
	}
}
