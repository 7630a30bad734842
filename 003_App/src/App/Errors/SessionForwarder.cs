namespace App.Errors
{
	/// <summary>
	/// Passes every session command straight to the wrapped session; the only added logic is
	/// freeing a held handle before the target changes.
	/// </summary>
	internal sealed class SessionForwarder : SessionBase, ISessionTarget
	{
		public void SetEnabled(bool d)
		{
			this.V.SetEnabled(d);
		}

		public void SetVisible(bool d)
		{
			this.V.SetVisible(d);
		}

		public override void Close()
		{
			base.Close();
			this.V.Close();
		}

		public void ReplaceTarget(SessionRequest d)
		{
			// A handle of zero means none is held, so the release steps run only when one exists
			// and are skipped after reset.
			bool flag = this.w != 0L;
			if (flag)
			{
				this.n.e(this.w);
				this.O.U(this.w);
				this.V.ReleaseHandle(this.w);
				this.V.L();
				this.w = 0L;
			}
			this.V.ReplaceTarget(d);
		}

		public void Write(byte[] d, int h, int i)
		{
			this.V.Write(d, h, i);
		}

		public void SelectItem(int d)
		{
			this.V.SelectItem(d);
		}

		public void SetLimit(int d)
		{
			this.V.SetLimit(d);
		}

		public void Begin()
		{
			this.V.Begin();
		}

		public void End()
		{
			this.V.End();
		}

		public void SetName(string d)
		{
			this.V.SetName(d);
		}

		public void ReleaseHandle(long d)
		{
			this.V.ReleaseHandle(d);
		}
	}
}
