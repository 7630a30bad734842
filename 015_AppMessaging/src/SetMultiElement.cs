/*
 * Turns the element's body text into one set operation per "name = value" line and runs them in
 * order, or emits their generated code. The item and ns attributes are shared by every line; each
 * line's left side becomes the attribute name and its right side the literal value, which
 * SetElement evaluates as a format string when applied. Lines are re-parsed on every run and every
 * code emission.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// The SetMultiElement implements the &lt;mirorel:setm&gt;
	/// </summary>

	internal sealed class SetMultiElement : IScriptBuilder
	{
		internal static KeywordMatcher SetMultiDescriptor = new KeywordMatcher("setm", "mirorel:setm", "api:setm", new string[0]);
		private string name;
		private string itemName;
		private string nsName;
		private string code;
		private ElementNode element;

		public SetMultiElement(ElementNode e)
		{
			element = e;
			name = SetMultiDescriptor.GetNodeName(e);
			string g = null; //item
			string i = element.GetText();
			string l = null;
			int n = 0;
			IReadable o = element.AttributeList.Iterator();
			while (o.HasValue())
			{
				AttributeNode v = (AttributeNode)o.GetValueObject();
				string p = v.GetName();
				string u = v.GetValue();
				if (p.Equals("item"))
				{
					g = u;
				}
				else if (p.Equals("ns"))
				{
					l = u;
				}
				else
				{
					// Only item and ns are accepted; the setters come from the body text, not from
					// attributes.
					throw new ScriptException(ToText(), "Unknown attribute \"" + p + "\".", element);
				}
				n++;
			}
			Initialize(g, i, l);
		}

		private void Initialize(string e, string g, string i)
		{
			itemName = e;
			code = g;
			nsName = i;
		}

		public void Append(RequestContext e)
		{
			e.NotifyObserver();
			e.SetStatusCode(element.StartLine);
			ExecuteAll(this, e);
		}

		public static void ExecuteAll(SetMultiElement e, RequestContext g)
		{
			// Parse errors such as a line without '=' are thrown here, before any setter runs, so
			// they are not wrapped below.
			ObjectList3 i = ParseSetters(e);
			try
			{
				for (int l = 0; l < i.Size(); l++)
				{
					SetElement yTq = (SetElement)i.Get(l);
					SetElement.Apply(yTq, g);
				}
			}
			catch (MirorelException x)
			{
				throw new ScriptException(e.ToText(), "Failed to execute set code: \"" + e.code + "\". Error: " + StringUtil.GetExceptionMessage(x), e.element);
			}
		}

		private static ObjectList3 ParseSetters(SetMultiElement e)
		{
			ObjectList3 g = new ObjectList3();
			string i = "\n";
			string[] l = StringUtil.Split(e.code, i);
			if (l != null)
			{
				for (int n = 0; n < l.Length; n++)
				{

					string o = l[n];
					if (!StringUtil.IsNullOrEmpty(o))
					{
						int iEq = o.IndexOf('=');
						// An '=' at index 0 leaves an empty name, so it is rejected like a missing
						// '='.
						if (iEq <= 0)
						{
							throw new ScriptException(e.ToText(), "Invalid set code: \"" + o + "\".", e.element);
						}

						string item = StringHelper.Substring(o, 0, iEq).Trim();
						string val = StringHelper.Substring(o, iEq + 1).Trim();

						//look at the val and check to see if it should be contained 
						//in a group of lines or simply left along


						if (val.StartsWith("'''"))
						{
							val = StringHelper.Substring(val, 3);
							// Continuation lines are appended untrimmed and consumed by advancing
							// n, so the outer loop skips them; "a = '''x" then "y'''" gives
							// "x\ny". If no line ends with ''', the value runs to the last line
							// and keeps no closing marker.
							while (!val.EndsWith("'''") && n < l.Length - 1)
							{
								val = val + i + l[n = n + 1];
							}
							if (val.EndsWith("'''"))
							{
								val = StringHelper.Substring(val, 0, val.Length - 3);
							}
						}
						else if (val.StartsWith("\""))
						{
							// A missing closing quote is tolerated; only the leading quote is
							// removed.
							val = StringHelper.Substring(val, 1);
							if (val.EndsWith("\""))
							{
								val = StringHelper.Substring(val, 0, val.Length - 1);
							}
						}

						g.Add(new SetElement(e.ToText(), e.itemName, item, val, e.nsName, null));
					}
				}
			}
			return g;
		}

		public string ToText()
		{
			return name;
		}

		public void AppendClause(CodeBuilder e)
		{
			// Setters are parsed again here, so malformed lines fail at code generation as well as
			// at run time.
			e.CommentFormatted(element).NewLine();
			ObjectList3 l = ParseSetters(this);
			for (int n = 0; n < l.Size(); n++)
			{
				((SetElement)l.Get(n)).AppendClause(e);
			}
		}
	}
}
