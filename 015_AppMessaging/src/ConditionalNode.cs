/*
 * Implements a conditional script element. The constructor reads the element's attributes into
 * protected fields. Append tests the condition against a RequestContext and runs either the child
 * elements or the attached else block, while AppendClause writes equivalent code through a
 * DefaultCodeBuilder instead. The condition is either an expression string, whose results are
 * cached in a static LruCache, or an item and attribute lookup compared with a value through
 * operatorName. WriteExpression must detach any else child before Append or AppendClause runs,
 * because both loop over the remaining children.
 */
using System;

namespace App.Messaging
{
	internal class ConditionalNode : IScriptBuilder
		, IExpressionWriter
	{
		/// <summary>
		/// Static, so one cached result serves every node and request whose expression evaluates to
		/// the same text; the key is the evaluated string, not the attribute text.
		/// </summary>
		private static LruCache<string,bool> expressionCache = new LruCache<string, bool>();

		private string keywordName;

		/// <summary>
		/// Equality operators compare the strings directly. For lessthan and greaterthan, both
		/// sides are parsed as doubles, so "10" greaterthan "9" is true. If either parse throws,
		/// string CompareTo order is used instead, so "abc" lessthan "abd" is true. Any other
		/// operator returns false.
		/// </summary>
		private bool Compare(string i, string l)
		{
			bool n = false;
			if (operatorName.Equals("equals"))
			{
				return i.Equals(l);
			}
			if (operatorName.Equals("equalsignorecase"))
			{
				return StringHelper.EqualsIgnoreCase(i, l);
			}
			if (operatorName.Equals("notequals"))
			{
				return !i.Equals(l);
			}
			if (operatorName.Equals("notequalsignorecase"))
			{
				return !StringHelper.EqualsIgnoreCase(i, l);
			}
			try
			{
				double o = double.Parse(i);
				double p = double.Parse(l);
				if (operatorName.Equals("lessthan"))
				{
					if (o < p)
					{
						return true;
					}
				}
				else if (operatorName.Equals("greaterthan"))
				{
					if (o > p)
					{
						return true;
					}
				}
			}
			catch (Exception)
			{
				if (operatorName.Equals("lessthan"))
				{
					if (i.CompareTo(l) < 0)
					{
						n = true;
					}
				}
				else if (operatorName.Equals("greaterthan"))
				{
					if (i.CompareTo(l) > 0)
					{
						n = true;
					}
				}
			}
			return n;
		}

		/// <summary>
		/// The keyword name comes from IfDefinition with an empty argument. Subclass constructors
		/// run this implicitly before setting the fields themselves.
		/// </summary>
		public ConditionalNode()
		{
			keywordName = IfDefinition.GetPrefixedName("");
		}

		/// <summary>
		/// Attribute names match case-insensitively, and any unknown name throws. The operator is
		/// lowered so that the later Equals checks accept "LessThan". Either attr or exp is
		/// required; when exp is set, evaluation ignores the other attributes.
		/// </summary>
		public ConditionalNode(ElementNode i)
		{
			sourceNode = i;
			keywordName = IfDefinition.GetNodeName(i);
			elseNode = null;
			int l = 0;
			IReadable n = sourceNode.AttributeList.Iterator();
			while (n.HasValue())
			{
				AttributeNode u = (AttributeNode)n.GetValueObject();
				string o = u.GetName();
				string p = u.GetValue();
				if (StringHelper.EqualsIgnoreCase(o, "attr"))
				{
					attributeRef = new FormatString(p, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(o, "value"))
				{
					valueRef = new FormatString(p, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(o, "action"))
				{
					action = p;
				}
				else if (StringHelper.EqualsIgnoreCase(o, "item"))
				{
					itemRef = new FormatString(p, sourceNode);
				}
				else if (StringHelper.EqualsIgnoreCase(o, "operator"))
				{
					operatorName = StringUtil.ToLower(p);
				}
				else if (StringHelper.EqualsIgnoreCase(o, "exp"))
				{
					expressionRef = new FormatString(p, sourceNode);
				}
				else
				{
					throw new ScriptException(keywordName, "Unknown attribute " + o + ".", sourceNode);
				}
				l++;
			}
			if ((attributeRef == null) && (expressionRef == null))
			{
				throw new ScriptException(keywordName, "Attribute 'attr' or 'exp' must be specified for " + keywordName + ".", sourceNode);
			}
		}

		/// <summary>
		/// Children run in order only when the condition holds. After them, an action of "break"
		/// throws BreakMisuseException and "continue" throws BreakException. When the condition
		/// fails, only the detached else block runs.
		/// </summary>
		public virtual void Append(RequestContext i)
		{
			i.NotifyObserver();
			i.SetStatusCode(sourceNode.StartLine);
			if (EvaluateCondition(i))
			{
				IReadable l = sourceNode.GetChildren().Iterator();
				while (l.HasValue())
				{
					IScriptBuilder n = (IScriptBuilder)((ElementNode)l.GetValueObject()).ScriptBuilder;
					if (n != null)
					{
						n.Append(i);
					}
				}
				if (action != null)
				{
					if (StringHelper.EqualsIgnoreCase(action, "break"))
					{
						throw new BreakMisuseException(sourceNode);
					}
					else if (StringHelper.EqualsIgnoreCase(action, "continue"))
					{
						throw new BreakException(sourceNode);
					}
				}
			}
			else if (elseNode != null)
			{
				elseNode.Append(i);
			}
			return;
		}

		protected internal virtual bool EvaluateCondition(RequestContext i)
		{
			return Evaluate(this, i);
		}

		/// <summary>
		/// A non-empty evaluated expression is looked up in the cache, or else compiled, calculated
		/// and parsed as a boolean; a result that fails boolean parsing counts as true when it is
		/// non-empty. An empty evaluated expression gives false.
		/// </summary>
		public static bool Evaluate(ConditionalNode i, RequestContext l)
		{
			bool n = false;
			if (i.expressionRef != null)
			{
				string o = i.expressionRef.Evaluate(l);
				if (!(StringUtil.IsNullOrEmpty(o)))
				{
					if (expressionCache.Contains(o))
					{
						n = expressionCache.Get(o);
					}
					else
					{
						Expression p = null;
						// Compile and calculation failures become ScriptExceptions naming this
						// element, and nothing is cached for them.
						try
						{
							p = Expression.Compile(o, 1);
						}
						catch (ExpressionException u)
						{
							throw new ScriptException(i.ToText(), "Cannot parse expression: " + o + ". Error: " + StringUtil.GetExceptionMessage(u), i.sourceNode);
						}
						if (p != null)
						{
							string w = null;
							try
							{
								// Calculate receives null, so the result depends only on the
								// expression text, which keeps the text-keyed cache consistent.
								w = p.Calculate(null);
							}
							catch (ExpressionException y)
							{
								throw new ScriptException(i.ToText(), "Failed to eval expression: " + o + ". Error: " + StringUtil.GetExceptionMessage(y), i.sourceNode);
							}
							try
							{
								n = StringUtil.ParseBool(w, false);
							}
							catch (WrappedException2)
							{
								n = !(StringUtil.IsNullOrEmpty(w));
							}
							expressionCache.Put(o, n);
						}
					}
				}
			}
			else
			{
				// An attr containing a dot names both the record and the attribute: "order.total"
				// gives IndexOf 5, so item "order" and attribute "total" are used, overriding any
				// item attribute. Without a dot, the record comes from the item attribute or, when
				// no item is given, from PeekInput.
				DataRecord z = null;
				string ae = null;
				if (i.itemRef != null)
				{
					z = l.LookupItem(i.itemRef.Evaluate(l));
				}
				if (i.attributeRef != null)
				{
					int ag;
					if ((ag = i.attributeRef.Evaluate(l).IndexOf('.')) != -1)
					{
						z = l.LookupItem(i.attributeRef.Evaluate(l).Substring(0, ag));
						ae = i.attributeRef.Evaluate(l).Substring(ag + 1);
					}
					else
					{
						ae = i.attributeRef.Evaluate(l);
						if (i.itemRef == null)
						{
							z = l.PeekInput();
						}
					}
				}
				// With no record found, null gives true, hasvalue and notnull give false, and
				// every other operator throws.
				if (z == null)
				{
					if (i.operatorName.Equals("null"))
					{
						n = true;
					}
					else if (i.operatorName.Equals("hasvalue"))
					{
						n = false;
					}
					else if (!(i.operatorName.Equals("notnull")))
					{
						string ak = "";
						if (i.itemRef != null)
						{
							ak = "Item " + i.itemRef.Evaluate(l);
						}
						else if (i.attributeRef != null)
						{
							ak = "Attribute " + i.attributeRef.Evaluate(l);
						}
						throw new ScriptException(i.ToText(), ak + " does not exist, only null and notnull operators can be evaluated.", i.sourceNode);
					}
				}
				else if (ae != null)
				{
					// When values are stored and a value to compare with is given, only the first
					// value from Get is passed to Compare, whatever the operator. Otherwise null
					// and notnull test the value count, and hasvalue needs a non-empty first
					// value.
					string al = null;
					int an = z.GetValueCount(ae);
					string ao = ((i.valueRef != null) ? i.valueRef.Evaluate(l) : null);
					if ((an > 0) && (ao != null))
					{
						al = z.Get(ae);
						n = i.Compare(al, ao);
					}
					else if (i.operatorName.Equals("null"))
					{
						if (an == 0)
						{
							n = true;
						}
					}
					else if (i.operatorName.Equals("notnull"))
					{
						if (an > 0)
						{
							n = true;
						}
					}
					else if (i.operatorName.Equals("hasvalue"))
					{
						al = z.Get(ae);
						if ((al != null) && !al.Equals(""))
							n = true;
					}
					else{
						// Reached by a comparison operator that lacks either stored values or a
						// value attribute. A multi-valued attribute is reported first.
						if (an > 1)
						{
							throw new ScriptException(i.ToText(), "The attribute '" + ae + "' has more than one value. It cannot be compared with a single value.", i.sourceNode);
						}
						else if (al == null)
						{
							throw new ScriptException(i.ToText(), "The attribute '" + ae + "' does not exist.", i.sourceNode);
						}
						else{
							throw new ScriptException(i.ToText(), "The value '" + i.valueRef
								+ "' against which the attribute '" + ae + "' was being compared evaluates to null."
								, i.sourceNode);
						}
					}
				}
				else if (i.operatorName.Equals("notnull"))
				{
					// Only an item was given and it exists, so notnull is true, null stays false,
					// and other operators throw.
					n = true;
				}
				else if (!(i.operatorName.Equals("null")))
				{
					throw new ScriptException(i.ToText(), "Only null and notnull operators can be evaluated on items, attribute must be specifed for other operators.", i.sourceNode);
				}
			}
			return n;
		}

		/// <summary>
		/// An else child is removed from the children and kept as elseNode. The child loops
		/// therefore skip it, and it runs only when the condition fails.
		/// </summary>
		public void WriteExpression(ElementNode i)
		{
			if (i.ScriptBuilder is ElseBlock)
			{
				sourceNode.RemoveChild(i);
				elseNode = (ElseBlock)i.ScriptBuilder;
			}
			return;
		}

		public virtual string ToText()
		{
			return keywordName;
		}

		/// <summary>
		/// FormatStrings built here have no source node. The parameter order matches the argument
		/// list that EmitHeader writes. Null arguments leave the field defaults in place.
		/// </summary>
		public ConditionalNode(string i, string l, string n, string o, string p, string u, string w)
		{
			keywordName = i;
			if (l != null)
			{
				itemRef = new FormatString(l, null);
			}
			if (n != null)
			{
				attributeRef = new FormatString(n, null);
			}
			if (o != null)
			{
				operatorName = o;
			}
			if (p != null)
			{
				valueRef = new FormatString(p, null);
			}
			if (u != null)
			{
				expressionRef = new FormatString(u, null);
			}
			if (w != null)
			{
				action = w;
			}
		}

		public void AppendClause(CodeBuilder i)
		{
			if (i is DefaultCodeBuilder)
			{
				AppendDefault((DefaultCodeBuilder)i);
				return;
			}
			i.ThrowUnsupported(ToText());
		}

		/// <summary>
		/// The IndentOut before "} else {" and before the final brace balances the IndentIn done by
		/// EmitHeader.
		/// </summary>
		private void AppendDefault(DefaultCodeBuilder i)
		{
			if (sourceNode != null)
			{
				i.CommentFormatted(sourceNode).NewLine();
			}
			EmitHeader(i);
			IReadable l = sourceNode.GetChildren().Iterator();
			while (l.HasValue())
			{
				IScriptBuilder n = (IScriptBuilder)((ElementNode)l.GetValueObject()).ScriptBuilder;
				if (n != null)
				{
					n.AppendClause(i);
				}
			}
			if (action != null)
			{
				if (StringHelper.EqualsIgnoreCase(action, "break"))
				{
					i.Write("throw new MIRORELBreakException(null)").EndStatement();
				}
				else if (StringHelper.EqualsIgnoreCase(action, "continue"))
				{
					i.Write("throw new MIRORELContinueException(null)").EndStatement();
				}
			}
			if (elseNode != null)
			{
				i.IndentOut().Write("} else {").NewLine().IndentIn();
				elseNode.AppendClause(i);
			}
			i.IndentOut().Write("}").NewLine();
		}

		/// <summary>
		/// Opens the generated if with a constructor call carrying this node's settings and the
		/// current context variable, then indents the block.
		/// </summary>
		protected internal virtual void EmitHeader(DefaultCodeBuilder i)
		{
			i.Write("if (MIRORELIfKeyWord.Exec(");
			i.WriteConstructorCall("MIRORELIfKeyWord"
				, new object[]
				{
					ToText(),
					itemRef,
					attributeRef,
					operatorName,
					((valueRef != null) ? valueRef : null),
					((expressionRef != null) ? expressionRef : null),
					((action != null) ? action : null)
				}
				).Write(", ");
			i.WriteCurrentVariable().Write(")) {").NewLine().IndentIn();
		}
		
		protected internal FormatString attributeRef;
		
		protected internal string action;
		
		protected internal IScriptBuilder elseNode;
		
		protected internal FormatString itemRef;
		
		protected internal FormatString valueRef;
		
		protected internal FormatString expressionRef;
		
		protected internal ElementNode sourceNode;
		
		protected internal string operatorName = "notnull";
		
		internal static KeywordMatcher IfDefinition = new KeywordMatcher("if", "mirorel:if", "api:if", new string[] { });
	}
}
