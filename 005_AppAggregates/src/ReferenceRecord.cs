/*
 * Record with tag 2 that emits its r bytes through the visitor's L rather than K.
 */
namespace App.Aggregates {
	class ReferenceRecord : RecordBase
	{
		public ReferenceRecord() : base()
		{
			this.H = 2;
		}

		public override void Emit(RecordVisitor a)
		{
			a.L(this.r, this.H);
		}
	}
}
