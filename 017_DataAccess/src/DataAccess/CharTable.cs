namespace DataAccess
{
	/// <summary>
	/// An object identifier element (tag 6), TextBlock's twin: Ⴄ holds it in dotted form.
	/// </summary>
	internal partial class CharTable : BufferReader
	{
		internal string Ⴄ;

		public CharTable()
		{
			this.Level = 6;
		}

		public override void Accept(ByteBuffer4 buffer)
		{
			buffer.WriteIdentifier(this.Ⴄ, this.Level);
		}

		/// <summary>
		/// The identifier's components are read from the payload as TextBlock reads its own.
		/// </summary>
		protected internal override void Reset()
		{
			TextBlock identifier = new TextBlock();
			identifier.Buffer = this.Payload;
			identifier.Count = this.Payload.Length;
			identifier.OnBeforeWrite();
			this.Ⴄ = identifier.Title;
		}
	}
}
