/*
 * Collects name/value pairs from parsed XML into one hashtable. When an element opens, its first
 * attribute gives the key, but only if that attribute's name matches the looked-up name. When the
 * element closes, its text is stored under that key. The table lasts as long as the handler, so
 * GetAttributes returns every pair gathered across all elements parsed so far.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	// A simple xml parser to read paramters.
	// To be used only for internal purposes.
	internal sealed class AttributeMapHandler:SAXParser
	{
		private TupleNode.TupleContext context;
		public AttributeMapHandler():base()
		{
			// The table is attached to the context once here, and GetAttributes later returns this
			// same instance.
			this.context = new TupleNode.TupleContext();           
			this.Ⴍ = null;
			MelmeTro.core.j2cs.JavaHashtable table = new JavaHashtable();
			this.context.table = table;
		}

		public override void  FireStartElement(System.String uri, System.String localName, System.String qName, bool attributesReversed)
		{
			// Cleared before anything else, so an element without the matching attribute cannot
			// reuse the previous element's key.
			Ⴍ = null;
			base.FireStartElement(uri, localName, qName, attributesReversed);
            if (this._expectValue && this._parser.GetXAttributes_Count() > 0)
            {
                string attributeName = this._parser.GetXAttributes_Name(0);
                // Only attribute index 0 is checked, and the name comparison ignores case.
                if (attributeName != null && Converter.GetEqualsIgnoreCase(attributeName, ResponseParser.DecodeStringFromTable(1, 851954563, '\u0017')))
                {
                    this.Ⴍ = this._parser.GetXAttributes_Value(0);
                }
            }
        }

		public override void  FireEndElement(System.String uri, System.String localName, System.String qName, bool attributesReversed)
		{
			// The first value for a key wins. A repeated key, an empty key or a null text leaves
			// the table unchanged, and the table is updated before the base end handler runs.
			if (this._expectValue && Ⴍ != null && !Utilities.IsNullOrEmpty(Ⴍ) && this._currentValue != null && !((context.table.ContainsKey(Ⴍ))))
			{
				context.table.Put(Ⴍ, this._currentValue);
			}
			base.FireEndElement(uri, localName, qName, attributesReversed);
		}
		public MelmeTro.core.j2cs.JavaHashtable GetAttributes()
		{
			return (MelmeTro.core.j2cs.JavaHashtable) context.table;
		}
	}
}
