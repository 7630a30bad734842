/*
 * Keeps its content as a string, encoding it with TextCodec.wH on emit and decoding r back into
 * Text on Load.
 */
namespace App.Aggregates {
	sealed class TextRecord : RecordBase
	{
		internal string Text = "";

		public TextRecord()
		{
			this.H = 23;
			this.S(false);
		}

		public override void Emit(RecordVisitor a)
		{
			a.K(TextCodec.wH(this.Text), this.H);
		}

		protected internal override void Load()
		{
			this.Text = TextCodec.wv(this.r);
			// Replaces the tag 23 set in the constructor with the value in i.
			this.H = this.i;
		}
	}
}
