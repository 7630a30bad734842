/*
 * Implements a check element that decides whether its body runs. The test is either a value
 * expression checked for truthiness or a hasvalue test on an attribute of an item, which
 * ConditionalNode performs. The node constructor parses and validates the attributes.
 * EvaluateCondition serves interpretation, and EmitHeader writes the matching if statement for
 * generated code.
 */
using System;

namespace App.Messaging
{
	internal sealed class CheckElement : ConditionalNode
	{
		/// <summary>
		/// Attribute names match case-insensitively, and any other name throws. Exactly one of attr
		/// and value must be given.
		/// </summary>
		public CheckElement(ElementNode node)
		{
			this.sourceNode = node;
			this.tagName = CheckElement.Definition.GetNodeName(node);
			this.elseNode = null;
			int num = 0;
			IReadable reader = this.sourceNode.AttributeList.Iterator();
			while (reader.HasValue())
			{
				AttributeNode attribute = (AttributeNode)reader.GetValueObject();
				string text = attribute.GetName();
				string text2 = attribute.GetValue();
				bool flag = StringHelper.EqualsIgnoreCase(text, "attr");
				if (flag)
				{
					base.attributeRef = new FormatString(text2, this.sourceNode);
				}
				else
				{
					bool flag2 = StringHelper.EqualsIgnoreCase(text, "item");
					if (flag2)
					{
						this.itemRef = new FormatString(text2, this.sourceNode);
					}
					else
					{
						bool flag3 = StringHelper.EqualsIgnoreCase(text, "action");
						if (flag3)
						{
							this.action = text2;
						}
						else
						{
							bool flag4 = StringHelper.EqualsIgnoreCase(text, "value");
							if (!flag4)
							{
								throw new ScriptException(this.tagName, "Unknown attribute " + text + ".", this.sourceNode);
							}
							this.valueExpression = new FormatString(text2, this.sourceNode);
						}
					}
				}
				num++;
			}
			this.operatorName = "hasvalue";
			bool flag5 = base.attributeRef == null && this.valueExpression == null;
			if (flag5)
			{
				throw new ScriptException(this.tagName, "Attribute 'attr' or 'value' must be specified for " + this.tagName + ".", this.sourceNode);
			}
			bool flag6 = this.valueExpression != null && base.attributeRef != null;
			if (flag6)
			{
				throw new ScriptException(this.tagName, "If 'value' is specified 'attr' may not be specfied in " + this.tagName + ".", this.sourceNode);
			}
		}

		protected internal override bool EvaluateCondition(RequestContext context)
		{
			return CheckElement.EvaluateCondition(this, context);
		}

		/// <summary>
		/// Without a value expression the ConditionalNode test decides. Otherwise the evaluated
		/// text counts as true unless it is null, empty or "false" in any letter case, so "0" and
		/// "no" are true while "FALSE" is false.
		/// </summary>
		public static bool EvaluateCondition(CheckElement check, RequestContext context)
		{
			bool flag = check.valueExpression == null;
			bool result;
			if (flag)
			{
				result = ConditionalNode.Evaluate(check, context);
			}
			else
			{
				string text = check.valueExpression.Evaluate(context);
				result = (text != null && !text.Equals("") && !StringHelper.EqualsIgnoreCase(text, "false"));
			}
			return result;
		}

		public override string ToText()
		{
			return this.tagName;
		}

		/// <summary>
		/// Builds a check from explicit arguments without a node. codeExpr, when given, becomes the
		/// value expression.
		/// </summary>
		public CheckElement(string custTagName, string attrAttr, string itemAttr, string actionAttr, string valueAttr, string attrExistsOutput, string attrDoesNotExistOutput, string codeExpr) : base(custTagName, attrAttr, itemAttr, actionAttr, valueAttr, attrExistsOutput, attrDoesNotExistOutput)
		{
			this.tagName = custTagName;
			bool flag = codeExpr != null;
			if (flag)
			{
				this.valueExpression = new FormatString(codeExpr, null);
			}
		}

		public void GenerateCode(CodeBuilder pemInt)
		{
			bool flag = pemInt is DefaultCodeBuilder;
			if (flag)
			{
				this.AppendClause((DefaultCodeBuilder)pemInt);
			}
			else
			{
				pemInt.ThrowUnsupported(this.ToText());
			}
		}

		/// <summary>
		/// Opens the if statement and indents. The arguments go to the MIRORELCheckKeyWord
		/// constructor in this fixed order, followed by the current context variable.
		/// </summary>
		protected internal override void EmitHeader(DefaultCodeBuilder builder)
		{
			builder.Write("if (MIRORELCheckKeyWord.Exec(");
			builder.WriteConstructorCall("MIRORELCheckKeyWord", new object[]
			{
				this.ToText(),
				this.itemRef,
				base.attributeRef,
				this.operatorName,
				this.valueRef,
				this.expressionRef,
				this.action,
				this.valueExpression
			}).Write(", ");
			builder.WriteCurrentVariable().Write(")) {").NewLine().IndentIn();
		}

		internal static KeywordMatcher Definition = new KeywordMatcher("check", "mirorel:check", "api:check", Array.Empty<string>());

		private string tagName;

		private FormatString valueExpression;
	}
}
