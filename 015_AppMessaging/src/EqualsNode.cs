/*
 * Equality condition element. It accepts only attr, item, value, action and case, and it requires
 * both attr and value. It fixes operatorName to equals, or to equalsignorecase when case is ignore
 * or insensitive. Evaluation and code output come from ConditionalNode.
 */
using System;

namespace App.Messaging
{
	internal sealed class EqualsNode : ConditionalNode
	{
		internal static KeywordMatcher EqualsDefinition = new KeywordMatcher("equals", "mirorel:equals", "api:equals", new string[] { "equal" });
		
		private string keywordName;
		
		/// <summary>
		/// The base parameterless constructor runs first. This class's own keywordName hides the
		/// base field and is what ToText returns. Any other case value keeps the case-sensitive
		/// operator.
		/// </summary>
		public EqualsNode(ElementNode i)
		{
			sourceNode = i;
			keywordName = EqualsDefinition.GetNodeName(i);
			elseNode = null;
			int l = 0;
			string n = null;
			IReadable o = sourceNode.AttributeList.Iterator();
			while (o.HasValue())
			{
				AttributeNode w = (AttributeNode)o.GetValueObject();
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
				else if (StringHelper.EqualsIgnoreCase(p, "value"))
				{
					valueRef = new FormatString(u, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(p, "case"))
				{
					n = u;
				}
				else
				{
					throw new ScriptException(keywordName, "Unknown attribute " + p + ".", sourceNode);
				}
				l++;
			}
			operatorName = "equals";
			if (n != null)
			{
				if (StringHelper.EqualsIgnoreCase(n, "ignore") || StringHelper.EqualsIgnoreCase(n, "insensitive"))
				{
					operatorName = "equalsignorecase";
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
