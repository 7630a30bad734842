using System;

namespace App.Messaging
{
	/// <summary>
	/// The SelectKeyWordElement class is tied to the mirorel:select.
	/// 
	/// the select keyword takes either the value attribute or the attr
	/// attribute; attr names an item attribute, relative to the current
	/// item when it holds no item name. The matching case clauses are run,
	/// or the default clause if none matches.
	/// </summary>
	internal sealed class SelectKeyWordElement : IScriptBuilder, IExpressionWriter
	{
		internal static KeywordMatcher SelectDescriptor = new KeywordMatcher("select", "mirorel:select", "api:select", new string[] { "switch" });
		private string name;
		private FormatString valueFormat = null;
		private FormatString attrFormat = null;
		DefaultElement defaultElement = null;

		private ElementNode element;

		public SelectKeyWordElement(ElementNode e)
		{
			element = e;
			name = SelectDescriptor.GetNodeName(e);
			int g = 0;
			IReadable i = element.AttributeList.Iterator();
			while (i.HasValue())
			{
				AttributeNode o = (AttributeNode)i.GetValueObject();
				string k = o.GetName();
				string l = o.GetValue();
				if (StringHelper.EqualsIgnoreCase(k, "value"))
				{
					valueFormat = new FormatString(l, element);
				}
				else if (StringHelper.EqualsIgnoreCase(k, "attr"))
				{
					attrFormat = new FormatString(l, element);
				}
				else
				{
					throw new ScriptException(ToText(), "Unknown attribute " + k + ".", element);

				}
				g++;
			}

			if ((valueFormat == null) && (attrFormat == null))
			{
				throw new ScriptException(ToText(), "The parameter value OR attr must be specified for " + ToText() + ".", element);

			}
			if ((valueFormat != null) && (attrFormat != null))
			{
				throw new ScriptException(ToText(), "Both value OR attr cannot be specified for " + ToText() + ".", element);

			}
		}

		public void Append(RequestContext e)
		{
			bool found = false;
			e.NotifyObserver();
			e.SetStatusCode(element.StartLine);
			//Get the keyword if exists look for the switch keyword and check the clauses
			//set vars and return if found

			string wm = ResolveMatch(this, e);

			try
			{

				if (wm != null)
				{
					IReadable i = element.GetChildren().Iterator();
					while (i.HasValue())
					{
						ElementNode k = (ElementNode)i.GetValueObject();
						if (k.ScriptBuilder is CaseClause)
						{
							CaseClause l = (CaseClause)k.ScriptBuilder;
							if (l.Matches(wm, e))
							{
								try
								{
									l.Append(e);
								}
								catch (BreakException x)
								{
								}
								finally
								{
									found = true;
								}
							}
						}
					}
				}

				if (!found)
				{
					if (defaultElement != null)
					{
						defaultElement.Append(e);
					}
				}
			}
			catch (BreakMisuseException x)
			{
			}
		}

		public static string ResolveMatch(SelectKeyWordElement e, RequestContext g)
		{
			string wm = null;
			if (e.valueFormat != null)
			{
				wm = e.valueFormat.Evaluate(g);
			}
			else
			{
				//get a element relative to the current element
				string fq = e.attrFormat.Evaluate(g);
				int yp = fq.IndexOf('.');
				if (yp != -1)
				{
					wm = g.CreateNamedItem(StringHelper.Substring(fq, 0, yp)).Get(StringHelper.Substring(fq, yp + 1));
				}
				else
				{
					wm = g.PeekInput().Get(StringHelper.Substring(fq, yp + 1));
				}
			}
			return wm;

		}


		public void WriteExpression(ElementNode e)
		{
			if (e.ScriptBuilder is DefaultElement)
			{
				element.RemoveChild(e);
				defaultElement = (DefaultElement)e.ScriptBuilder;
			}
		}

		public string ToText()
		{
			return name;
		}

		public SelectKeyWordElement(string e, string g, string i)
		{
			name = e;
			if (g != null)
			{

				valueFormat = new FormatString(g, null);
			}

			if (i != null)
			{
				attrFormat = new FormatString(i, null);
			}
		}

		/// <summary>
		/// Generate the Velocity code for the operation.
		/// The Velocity code generator will define all code to be written
		/// to the current PrintWriter = $mirorel_output.
		/// </summary>
		/// <param name="e">the Velocity code generator </param>
		public void AppendClause(CodeBuilder e)
		{
			if (e is DefaultCodeBuilder)
			{
				WriteCode((DefaultCodeBuilder)e);
			}
			else
			{
				e.ThrowUnsupported(ToText());
			}
		}

		private void WriteCode(DefaultCodeBuilder e)
		{
			//set the output writer if any
			if (element != null)
			{
				e.CommentFormatted(element).NewLine();
			}

			//set the foundMatch var if there is a default clause
			string n2 = null;
			if (defaultElement != null)
			{
				n2 = e.NewVariableName("foundMatch");
				e.WriteFormat("boolean {0} = false", new string[] { n2 }).EndStatement();
			}
			string mch = e.NewVariableName("matchStr");
			e.Write("String ").Write(mch).Write(" = MIRORELSelectKeyWord.Exec(");
			e.WriteConstructorCall("MIRORELSelectKeyWord", new Object[] { ToText(), valueFormat, attrFormat }).Write(", ");
			//velocity code the current context
			e.WriteCurrentVariable().Write(")").EndStatement();

			//now add the switch addtional code 
			e.WriteFormat("if ({0} != null) ", new string[] { mch }).Write("{").NewLine().IndentIn();
			IReadable i = element.GetChildren().Iterator();
			while (i.HasValue())
			{
				ElementNode u = (ElementNode)i.GetValueObject();
				if (u.ScriptBuilder is CaseClause)
				{

					//clause
					((CaseClause)u.ScriptBuilder).EmitCase(e, mch, n2);
				}
			}
			e.IndentOut().Write("}").NewLine();
			if (defaultElement != null)
			{
				e.WriteFormat("if (!{0}) ", new string[] { n2 }).Write("{").NewLine().IndentIn();

				//default clause
				defaultElement.AppendClause(e);

				e.IndentOut().Write("}").NewLine();
			}

		}
	}
}
