/*
 * Stores a byte array under tag 3 and passes both to the visitor's b when emitted.
 */
namespace App.Aggregates {
	sealed class BlobRecord : RecordBase
	{
		public BlobRecord() : base()
		{
			this.H = 3;
		}

		public BlobRecord(byte[] a) : base()
		{
			this.H = 3;
			this.r = a;
		}

		public override void Emit(RecordVisitor a)
		{
			a.b(this.r, this.H);
		}
	}
}
