/*
 * Reuses BytesRecord's emit path, overwriting the tag 4 set by the base constructor with 22.
 */
namespace App.Aggregates {
	sealed class ExtendedBytesRecord : BytesRecord
	{
		public ExtendedBytesRecord() : base()
		{
			this.H = 22;
		}
	}
}
