/*
 * Sealed subclass that passes its integer tag and text unchanged to JQD's constructor.
 */
namespace App.Errors
{
	internal sealed class TaggedItem : JQD
	{
		public TaggedItem(int tag, string text) : base(tag, text)
		{
		}
	}
}
