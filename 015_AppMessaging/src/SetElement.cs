using System;

namespace App.Messaging
{
	/// <summary>
	/// The SetElement implements the mirorel:set
	/// &lt;mirorel:set&gt; with all the values in it
	/// </summary>
	internal class SetElement : IScriptBuilder
	{
		internal static KeywordMatcher Descriptor = new KeywordMatcher("set", "mirorel:set", "api:set", new string[0]);
		private string name;
		private FormatString attrFormat = null; //attribute
		private FormatString copyFromFormat = null; //copyfrom
		private FormatString itemFormat = null; //item
		private FormatString nsFormat = null; //ns
		protected internal ElementNode element = null;
		/// <summary>
		/// Contains the output of the code block.
		/// If body is null, we're lazy evaluating the input.
		/// </summary>
		protected internal string literalValue = null;

		public SetElement(ElementNode e)
		{
			element = e;
			name = Descriptor.GetNodeName(e);
			string i = null; //item
			string l = null; //attr
			string n = null; //value
			string o = null; // ns
			string r = null; //copyfrom
			int w = 0;
			IReadable x = element.AttributeList.Iterator();
			while (x.HasValue())
			{
				AttributeNode ae = (AttributeNode)x.GetValueObject();
				string y = ae.GetName();
				string z = ae.GetValue();
				if (y.Equals("item"))
				{
					i = z;
				}
				else if (y.Equals("attr"))
				{
					l = z;
				}
				else if (y.Equals("value"))
				{
					n = z;
				}
				else if (y.Equals("ns"))
				{
					o = z;
				}
				else if (y.Equals("copyfrom"))
				{
					r = z;
				}
				else
				{
					throw new ScriptException(ToText(), "Unknown attribute \"" + y + "\".", element);
				}
				w++;
			}
			Initialize(i, l, n, o, r);
		}

		public SetElement(string e, string i, string l, string n, string o, string r)
		{
			name = e;
			Initialize(i, l, n, o, r);
		}

		private void Initialize(string e, string i, string l, string n, string o)
		{
			if (e != null)
			{
				this.itemFormat = new FormatString(e, element);
			}
			if (i != null)
			{
				attrFormat = new FormatString(i, element);
			}

			//the set content from mirorel:setc
			if (l != null)
			{
				literalValue = l;
			}

			if (n != null)
			{
				this.nsFormat = new FormatString(n, element);
			}
			if (o != null)
			{
				copyFromFormat = new FormatString(o, element);
			}
			if ((attrFormat == null) && (this.itemFormat == null))
			{
				throw new ScriptException(ToText(), "The 'attr' or the 'item' parameter  must be specified.", element);

			}

			if ((copyFromFormat != null) && (attrFormat != null))
			{
				throw new ScriptException(ToText(), "You cannot copy an item into an attribute.", element);
			}
		}

		public void Append(RequestContext e)
		{
			e.NotifyObserver();
			e.SetStatusCode(element.StartLine);
			Apply(this, e);
		}

		public static void Apply(SetElement e, RequestContext i)
		{
			//get the item context - default is current
			DataRecord l = null;
			if (e.itemFormat != null)
			{
				l = i.CreateNamedItem(e.itemFormat.Evaluate(i));
			}
			else
			{
				l = i.PeekOutput();
			}
			//set the attribute
			string n = null;
			if (e.attrFormat != null)
			{
				n = e.attrFormat.Evaluate(i);
			}
			if (n != null)
			{
				string o = e.ResolveValue(i);

				// First test to see if the attr contains an item reference.
				int r = n.IndexOf('.');
				if (e.itemFormat != null && r != -1)
				{
					throw new ScriptException(e.ToText(), "You can either specify an item name using the item parameter or as part of the attr not both. Item parameter specified is " + e.itemFormat.Evaluate(i) + " and attr parameter specified is " + n + ".", e.element);
				}
				if (r != -1)
				{
					//set the item with .
					i.CreateNamedItem(StringHelper.Substring(n, 0, r)).WriteAttr(StringHelper.Substring(n, r + 1), o);
				}
				else
				{
					l.WriteAttr(n, o);
				}

			}

			//set the namespace
			if (e.nsFormat != null)
			{
				XmlNamespaceDecl w1 = new XmlNamespaceDecl(e.nsFormat.Evaluate(i));
				if (w1 != null)
				{
					l.ResetAttr(w1.Prefix, w1.Uri);
				}
				else
				{
					throw new ScriptException(e.ToText(), "Invalid namespace: " + e.nsFormat.Evaluate(i), e.element);
				}
			}
			//copy an item
			if (e.copyFromFormat != null)
			{
				DataRecord yTq = i.GetItemByKey(e.copyFromFormat.Evaluate(i));
				if (yTq == null)
				{
					throw new ScriptException(e.ToText(), "The item " + e.copyFromFormat.Evaluate(i) + " does not exist.", e.element);
				}
				else
				{
					l.CopyFrom(yTq, true);
				}
			}
		}

		/// <summary>
		/// Get the body content from the current processing instruction.
		/// </summary>
		/// <remarks>
		/// If the body has not been parsed, the body will be parsed into 
		/// a memory buffer.
		/// </remarks>
		/// <param name="e"></param>
		/// the processing context.
		/// <returns>
		/// the body content.
		/// </returns>
		protected internal virtual string ResolveValue(RequestContext e)
		{
			string i = "";
			if ((literalValue == null) && (element != null))
			{
				//parse the header
				ByteStream2 l = null;
				try
				{
					MemoryStreamBuffer n = new MemoryStreamBuffer();
					l = e.GetOutputStream();
					e.SetOutputStream(n);

					IReadable o = element.GetChildren().Iterator();
					while (o.HasValue())
					{
						IScriptBuilder r = (IScriptBuilder)((ElementNode)o.GetValueObject()).ScriptBuilder;
						if (r != null)
						{
							r.Append(e);
						}
					}
					i = StringUtilities.ToText(n.GetBytes());
				}
				finally
				{
					e.SetOutputStream(l);
				}
			}
			else if (literalValue != null)
			{
				i = new FormatString(literalValue, element).Evaluate(e);

			}
			return i;
		}

		public virtual string ToText()
		{
			return name;
		}

		/// <summary>
		/// Generate Velocity Code for the SetElement
		/// </summary>
		/// <param name="e">
		///            the code generator </param>
		public virtual void AppendClause(CodeBuilder e)
		{
			if (e is DefaultCodeBuilder)
			{
				EmitKeywordCode((DefaultCodeBuilder)e, "MIRORELSetKeyWord");
			}
			else
			{
				e.ThrowUnsupported(ToText());
			}
		}

		protected internal void EmitKeywordCode(DefaultCodeBuilder e, string i)
		{
			//set the Velocity context to the one from my tag
			//since I have my own context
			if (element != null)
			{
				e.CommentFormatted(element).NewLine();
			}

			//if the body is not specified as an attribute, generate
			//code to parse the contents of the tag
			if ((literalValue == null) && (element != null))
			{
				string l = e.NewVariableName("");
				e.Write("OutputStream " + l + " = null").EndStatement();

				//define variable for the output stream, using a ByteArrayOutputStream
				e.Write("try {").NewLine().IndentIn();
				e.Write("ByteArrayOutputStream memStream = new ByteArrayOutputStream()").EndStatement();

				e.Write(l + " = ");
				e.WriteCurrentVariable().Write(".getTemplateStream()").EndStatement();

				//override the output stream first
				e.WriteCurrentVariable().Write(".setTemplateStream(memStream)").EndStatement();
				IReadable o = element.GetChildren().Iterator();
				while (o.HasValue())
				{
					IScriptBuilder r = (IScriptBuilder)((ElementNode)o.GetValueObject()).ScriptBuilder;
					if (r != null)
					{
						r.AppendClause(e);
					}

				}

				TextBuffer n = new TextBuffer();
				n.Value = "streamVal";
				//let the runtime get the body of the tag
				e.Write("String streamVal = Utilities.getString(memStream.toByteArray())").EndStatement();

				//let the runtime know we are executing a setc rt
				//method
				e.Write("MIRORELSetcKeyWord").Write(".Exec(");

				e.WriteConstructorCall("MIRORELSetcKeyWord", new Object[] {ToText(), this.itemFormat, attrFormat, n, this.nsFormat, copyFromFormat}).Write(", ");

				//pass the context - this could be local if we implement 
				//a local context
				e.WriteCurrentVariable().Write(")").EndStatement().IndentOut();

				//reset the Writer
				e.Write("} finally {").NewLine().IndentIn();
				e.WriteCurrentVariable().Write(".setTemplateStream(" + l + ")").EndStatement().IndentOut();
				e.Write("}").NewLine();
			}
			else if (literalValue != null)
			{
				//NB: there are two exec methods one for the setc rt and one for
				//when the body of the tag is specified externally as an attribute
				e.Write(i).Write(".Exec(");
				e.WriteConstructorCall(i, new Object[] {ToText(), this.itemFormat, attrFormat, literalValue, this.nsFormat, copyFromFormat}).Write(", ");
				//velocity code of the context
				e.WriteCurrentVariable().Write(")").EndStatement();
			}
		}
	}
}
