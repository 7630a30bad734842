namespace App.Cryptography
{
	/// <summary>
	/// Keeps the tag and value that TaggedValue passes on.
	/// </summary>
	internal abstract class TaggedBase
	{
		internal readonly int tag;
		internal readonly string value;

		protected TaggedBase(int tag, string value)
		{
			this.tag = tag;
			this.value = value;
		}
	}
}
