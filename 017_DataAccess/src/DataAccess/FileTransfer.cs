/*
 * Classifies characters for a parser and sets up each instance's parse state. A static constructor
 * fills one shared 65536-entry flag table, indexed by UTF-16 code unit, once before any instance
 * is built. Each constructor points its parse state at that table and resets its state fields. It
 * keeps the listener as an event sink when it implements IXmlpEvents and calls InitSections last.
 * OnDisposing drops the node, buffer and session references before the base class disposes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
namespace DataAccess
{
  	internal partial class FileTransfer : DataChannelBase
	{
     private static PatternMatcher3 sharedConfig;
     /*Flag (bytes) characters*/
     public static byte[] ByteTable;
     private int Level;
     private App.Messaging.StringTable commandQueue;
     private string Label;
     protected internal System.Text.StringBuilder buffer;
     protected internal ItemList ParentNode;
     private NodeList attributeState;
     protected internal ItemList FirstChild;
     private bool isReadOnly;
     private bool hasValue;
     protected internal ItemList Context;
     protected internal CacheNode PrimarySession;
     protected internal CacheNode SecondarySession;
     private string label;
     private int flagBits;
     private bool isBusy;
     private bool isDisposed;
     private int consumed;
     private int columnNumber;
     private int charCount;
     private TextBuffer attributeList;
     private nsoftware.core.IXmlpEvents events;
     private string fieldValue;
     private IdleTask.ParseState context;
     static FileTransfer()
		{
			int i;
			QueryNormalizer2.RegisterResourceResolver();
			sharedConfig = new PatternMatcher3(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0003', 278925569));
			// Bit 0x0002 marks characters that may start a name, bit 0x0004 marks characters
			// allowed anywhere in a name, and bit 0x0001 marks whitespace. Entries are OR-ed, so
			// letters carry both name bits. The ranges follow the XML 1.0 NameStartChar and
			// NameChar productions, and any code unit not listed, such as 55296 to 63743, 65534 or
			// 65535, stays 0.
			ByteTable = new byte[65536];
			for (i = 65; i <= 90; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 97; i <= 122; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 192; i <= 214; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 216; i <= 246; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 248; i <= 767; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 880; i <= 893; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 895; i <= 8191; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 8204; i <= 8205; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 8304; i <= 8591; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 11264; i <= 12271; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 12289; i <= 55295; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 63744; i <= 64975; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			for (i = 65008; i <= 65533; i++)
			{
				ByteTable[i] |= 0x0002 | 0x0004;
			}
			// ':' and '_' can start a name, just like letters.
			ByteTable[58] |= 0x0002 | 0x0004;
			ByteTable[95] |= 0x0002 | 0x0004;
			// Digits, combining marks 768 to 879, 8255 to 8256, '-', '.' and 183 get only 0x0004,
			// so they may appear inside a name but never first.
			for (i = 48; i <= 57; i++)
			{
				ByteTable[i] |= 0x0004;
			}
			for (i = 768; i <= 879; i++)
			{
				ByteTable[i] |= 0x0004;
			}
			for (i = 8255; i <= 8256; i++)
			{
				ByteTable[i] |= 0x0004;
			}
			ByteTable[45] |= 0x0004;
			ByteTable[46] |= 0x0004;
			ByteTable[183] |= 0x0004;
			// Space, tab, LF, CR and form feed get only 0x0001, never a name bit.
			ByteTable[32] |= 0x0001;
			ByteTable[9] |= 0x0001;
			ByteTable[10] |= 0x0001;
			ByteTable[13] |= 0x0001;
			ByteTable[12] |= 0x0001;
		}
		public FileTransfer(object listener, object owner) : base(owner)
		{
			context = new IdleTask.ParseState();
			// This assigns the static array by reference, so writing through context.Buffer would
			// change the table for every instance.
			context.Buffer = ByteTable;
			Level = 0;
			commandQueue = null;
			Label = null;
			context.Text = null;
			buffer = null;
			context.IsQuoted = false;
			context.IsEscaped = false;
			context.IsComplete = true;
			context.HasValue = false;
			ParentNode = null;
			FirstChild = null;
			isReadOnly = true;
			context.Name = ResponseParser.DecodeStringAlternate(7, 333513045, 'Î');
			hasValue = true;
			Context = null;
			PrimarySession = null;
			SecondarySession = null;
			flagBits = 3;
			isBusy = true;
			context.IsNullable = false;
			isDisposed = false;
			IsAttached = false;
			context.Position = 0;
			attributeList = new TextBuffer();
			IsBlocked = false;
			events = null;
			context.IsUnsigned = true;
			context.IsKey = false;
			IsPending = false;
			context.IsIdentity = true;
			context.IsDefault = false;
			IsConnected = false;
			StateCode = 0;
			fieldValue = ResponseParser.DecodeStringAlternate(1, 333513043, '«');
			context.Pending = new Stack<PageData>();
			// A listener of any other type, or null, leaves events null.
			if (listener is nsoftware.core.IXmlpEvents)
			{
				events = (nsoftware.core.IXmlpEvents)listener;
			}
			// This call comes after every default above is assigned.
			InitSections();
		}
		public override void OnDisposing(bool disposing)
		{
			// Only reference fields are cleared here, while counters and flags keep their values
			// and the static table stays intact. The base class disposes last.
			buffer = null;
			ParentNode = null;
			attributeState = null;
			Context = null;
			FirstChild = null;
			commandQueue = null;
			PrimarySession = null;
			SecondarySession = null;
			base.OnDisposing(disposing);
		}
	}
}
