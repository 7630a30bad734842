/*
 * Builds a flat list of name/value pairs from parsed XML. A matching first attribute on an element
 * supplies the name, and the element's text is added after it on close. Pairs keep document order,
 * so elements named a and b holding x and y give [a, x, b, y].
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    // A simple xml parser to read paramters.
    // To be used only for internal purposes.
    internal sealed class ListElementHandler:SAXParser
	{
		public MelmeTro.core.j2cs.JavaArrayList<string> GetValues()
		{
			return ya;
		}
		private FeedSession.StringHolder currentName;        
		public ListElementHandler():base()
		{
			this.currentName = new FeedSession.StringHolder();
			currentName.Text = null;
			this.ya = new JavaArrayList<string>();
		}

		public override void  FireStartElement(System.String uri, System.String localName, System.String qName, bool attributesReversed)
		{
			// Reset for each element, so a name never carries over to a following element that
			// lacks the attribute.
			currentName.Text = null;
			base.FireStartElement(uri, localName, qName, attributesReversed);
            if (this._expectValue && this._parser.GetXAttributes_Count() > 0)
            {
                string attributeName = this._parser.GetXAttributes_Name(0);
                if (attributeName != null && Converter.GetEqualsIgnoreCase(attributeName, ResponseParser.DecodeStringFromTable(1, 851954563, '\u000C')))
                {
                    currentName.Text = this._parser.GetXAttributes_Value(0);
                }
            }
		}

		public override void  FireEndElement(System.String uri, System.String localName, System.String qName, bool attributesReversed)
		{
			// A pair is skipped when the name is empty, the text is null or the name is already in
			// the list.
			if (this._expectValue && currentName.Text != null && !Utilities.IsNullOrEmpty(currentName.Text) && this._currentValue != null && ya.IndexOf(currentName.Text) < 0)
			{
				ya.Add(currentName.Text);
				ya.Add((this._currentValue));
			}

			base.FireEndElement(uri, localName, qName, attributesReversed);
		}
	}
}
