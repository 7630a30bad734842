/*
 * Stores raw bytes under tag 4 and passes them to the visitor's K; subclasses can replace the tag
 * after construction.
 */
namespace App.Aggregates {
	class BytesRecord : RecordBase
	{
		public BytesRecord() : base()
		{
			this.H = 4;
		}

		public BytesRecord(byte[] a) : base()
		{
			this.H = 4;
			this.r = a;
		}

		public override void Emit(RecordVisitor a)
		{
			a.K(this.r, this.H);
		}

	}
}
