/*
 * Record with tag 12 and no byte-array constructor; emits whatever r holds through K.
 */
namespace App.Aggregates {
	sealed class CountRecord : RecordBase
	{
		public CountRecord() : base()
		{
			this.H = 12;
		}

		public override void Emit(RecordVisitor a)
		{
			a.K(this.r, this.H);
		}
	}
}
