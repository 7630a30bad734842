/*
 * Base for elements whose content is a series of child elements built by CreateChild.
 * DecodeContent decodes the children one at a time and resumes the last unfinished child when it
 * is called again with more data. It counts the bytes each finished child used to tell when the
 * content ends.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal abstract class ConstructedElement2 : Asn1Element
	{
		
		internal ObjectList3 Children = new ObjectList3();
		
		private int consumedLength = 0;
		
		public ConstructedElement2()
		{
			ExpectedTag = 49;
		}

		// add element			
		public void AddChild(Asn1Element child)
		{
			Children.Add(child);
		}
		
		public int GetChildCount()
		{
			return Children.Size();
		}
		
		public Asn1Element GetChild(int index)
		{
			return (Asn1Element) Children.Get(index);
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			while(!this.IsComplete) {
				Asn1Element child;
				int count = Children.Size();
				if(count > 0 && !GetChild(count-1).IsComplete) {
					child = GetChild(count-1);
				}
				else {
					child = CreateChild();
					Children.Add(child);
				}
				// Children skip the tag check; AdoptActualTag then keeps whatever tag each one
				// carried.
				child.SetIncludeHeader(false);
				offset = child.Decode(data, offset);
				if(!child.IsComplete) {
					return offset;
				}
				child.AdoptActualTag();
				offset = SkipChildBytes(child.HeaderLength+child.ContentLength, data, offset);
			} //while
			return offset;
		}
		
		protected internal abstract Asn1Element CreateChild();
		
		protected internal int SkipChildBytes(int length, byte[] data, int offset)
		{
			// For definite length, with ContentLength 10 and children of 4 and 6 bytes, the second
			// child brings consumedLength to 10 and ends the element.
			consumedLength += length;
			if(IsIndefinite) {
				if(data.Length>offset+1 && ReadByteAt(data, offset)==0 && ReadByteAt(data, offset+1)==0) {
					this.IsComplete = true;
					offset += 2;
				}
			}
			else if(consumedLength >= ContentLength) {
				this.IsComplete = true;
			}
			return offset;
		}

		public abstract override void Encode(Asn1Buffer buffer);

	} /*ConstructedElement2*/
	
}
