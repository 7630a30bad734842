/*
 * Routes the buffered channel's received data into a StreamBuffer sink and reports to a Source.
 * Draining happens only when the source is not paused, the sink is unlocked, and the source is
 * connected and not busy. Flow control changes the sink's readiness only when it differs from the
 * requested state.
 */
namespace DataAccess {
	internal sealed class ClusterChannel : BufferedChannel2 {
		private StreamBuffer sink = null;
		private Source source = null;

		/// <summary>
		/// 	<para>
		/// 	Constructor for this class.
		/// 	</para>
		/// </summary>
		public ClusterChannel(object a, object b, StreamBuffer c, Source d) : base(a, b) {
			Attach(c, d);
			SetCounter(0);
		}

		public void Attach(StreamBuffer a, Source b) {
			this.sink = a;
			source = b;
		}

		public StreamBuffer GetSink() {
			var result = this.sink;

			return result;
		}

		protected internal bool IsSourceIdle() {
			bool result;
			if (source != null && source.IsConnected() && !source.IsBusy)
			{
				result = true;
				return result;
			}
			result = false;

			return result;
		}

		protected internal override void ApplyFlowControl(bool a) {
			// Update runs only on a change of readiness, so repeated calls with the same value do
			// nothing.
			if (sink != null && !sink.IsLocked() && sink.IsReady() != a)
			{
				sink.Update(a);
			}
		}

		protected internal override void DrainBuffer() {
			// While the source is paused, data stays in the base out buffer for a later drain.
			if (source == null || !source.IsPaused())
			{
				if (sink != null && !sink.IsLocked() && this.IsSourceIdle())
				{
					base.DrainBuffer();
				}
			}
		}

		protected internal override void SendPayload(byte[] a) {
			if (sink != null && !sink.IsLocked())
			{
				sink.Append(a);
			}
		}

		public override void OnConnected(int a, string b) {
			base.OnConnected(a, b);
			// A nonzero code arriving before the state is complete is passed to the source as an
			// error.
			if (a != 0 && !IsStateComplete())
			{
				source.FireError(a, b);
			}
		}
	}
}
