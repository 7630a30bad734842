/*
 * Supplies empty virtual handlers for each IEXMLpEvents callback, so a subclass overrides only the
 * events it needs and the rest do nothing. It also holds an internal ParserState record and a
 * helper that reports one of two stream capabilities, chosen by a pair of integer keys.
 */
using System;

namespace nsoftware.IPWorks { 
	/// <summary>
	///<para>This is the default implementation of the IEXMLpEvents interface. It is used to supply the events to the EXMLp class.</para>
	/// </summary>
	public abstract class DefaultEXMLpEvents : IEXMLpEvents {

		/// <summary>
		/// A subclass that does not override a handler silently ignores that event.
		/// </summary>
		public virtual void FireCharacters(String text) { }

		public virtual void FireComment(String text) { }

		public virtual void FireEndElement(String nameSpace, String element, String QName, bool isEmpty) { }

		public virtual void FireEndPrefixMapping(String prefix) { }

		public virtual void FireError(int errorCode, String description) { }

		public virtual void FireEvalEntity(String entity, String[] value) { }

		public virtual void FireIgnorableWhitespace(String text) { }

		public virtual void FireMeta(String text) { }

		public virtual void FirePI(String text) { }

		public virtual void FireSpecialSection(String sectionId, String text) { }

		public virtual void FireStartElement(String nameSpace, String element, String QName, bool isEmpty) { }

		public virtual void FireStartPrefixMapping(String prefix, String URI) { }

		/// <summary>
		/// Together with the abstract modifier, this limits creation to subclasses.
		/// </summary>
		protected DefaultEXMLpEvents() { }

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ParserState {
			internal DataAccess.DiffieHellmanManaged Header;
			internal DataAccess.BufferHolder Input;
			internal DataAccess.BufferHolder Output;
			internal DataAccess.ByteBuffer6 CurrentKey;
			internal DataAccess.ByteBuffer6 NextKey;
			internal bool IsEnd;
			internal bool IsNested;
			internal bool HasAttributes;
			internal bool IsEmpty;
			internal bool IsDone;
		}


		/// <summary>
		/// Returns CanRead when key1 XOR key2 is 126 and CanSeek otherwise. For example, 120 ^ 6 =
		/// 126, so it reports CanRead.
		/// </summary>
		internal static bool CheckStreamCapability<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
		{
			if ((key1 ^ key2) == 126)
			{
				return stream.CanRead;
			}
			return stream.CanSeek;
		}
	}

}
