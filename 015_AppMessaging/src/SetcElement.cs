namespace App.Messaging
{
	/// <summary>
	/// The set keyword allows for the manual setting of a
	/// Atom item in MIROREL style XML to be created.
	/// 
	/// &lt;mirorel:setc item="parent.child" ns="item_ns_prefix" attr="itemattr"&gt;
	/// content
	/// &lt;/mirorel:setc"&gt;
	/// 
	/// </summary>
	internal sealed class SetcElement : SetElement
	{
		internal static KeywordMatcher SetcDescriptor = new KeywordMatcher("setc", "mirorel:setc", "api:setc", new string[0]);
		private string name;

		public SetcElement(ElementNode e) : base(e)
		{
			name = SetcDescriptor.GetNodeName(e);

		}

		public SetcElement(string e, string i, string l, string n, string o, string r) : base(e, i, l, n, o, r)
		{
			name = e;
		}

		public override string ToText()
		{
			return name;
		}

		/// <summary>
		/// Get the content from the current processing instruction.
		/// </summary>
		/// <param name="e"> the processing context.
		/// </param>
		/// <returns> the body content.
		/// </returns>
		protected internal override string ResolveValue(RequestContext e)
		{
			string i = "";
			if ((literalValue == null) && (element != null))
			{
				//parse the header
				i = element.GetText();
			}
			else if (literalValue != null)
			{
				i = literalValue;
			}
			return i;
		}

		/// <summary>
		/// Generate the Runtime Code for the SetKeyWord tag
		/// </summary>
		/// <param name="e">
		///            The Code Generator </param>
		public override void AppendClause(CodeBuilder e)
		{
			if (e is DefaultCodeBuilder)
			{
				EmitKeywordCode((DefaultCodeBuilder)e, "MIRORELSetcKeyWord");
			}
			else
			{
				e.ThrowUnsupported(ToText());
			}
		}
	}
}
