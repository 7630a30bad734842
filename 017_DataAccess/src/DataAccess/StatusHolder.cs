namespace DataAccess
{
	internal sealed class StatusHolder : SymmetricStream
	{
		public StatusHolder(object A_0, object A_1) : base(A_0, A_1, 0)
		{
		}

		public void SetStatus(int A_0)
		{
			// Setting the mode it already has does nothing, so the streams are not reopened and
			// the key size is kept.
			if (this.GetMode() != A_0)
			{
				this.SetMode(A_0);
				this.OpenStreams();
				// Runs after the mode change so the key size follows the new mode.
				this.ReadHeader();
			}
		}

		/// <summary>
		/// Returns the mode value itself, not a length in bytes.
		/// </summary>
		public new int GetBlockLength()
		{
			return this.GetMode();
		}

		protected internal override string ReadValue(QueryParser A_0)
		{
			if (!A_0.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991509351, 'O', 0)))
			{
				return base.ReadValue(A_0);
			}
			if (A_0.HasNoSeparator())
			{
				return SubExpressionWrapper.ToText<object>(this.GetAlgorithmKind(), '\u0304', 839);
			}
			// A value with a separator sets the algorithm from its character count; a value
			// without one reports the current algorithm.
			this.InitializeAlgorithm(A_0.GetCharCount());
			return ResponseParser.DecodeStringAlternate(2, 333513040, 'O');
		}

		public void ReadHeader()
		{
			int mode = this.GetBlockLength();
			// Modes not listed here leave the key size unchanged.
			switch (mode)
			{
			case 1:
				this.SetKeySize(448);
				break;
			case 5:
				this.SetKeySize(128);
				break;
			case 6:
				this.SetKeySize(2048);
				break;
			case 8:
				this.SetKeySize(192);
				break;
			}
		}

		static StatusHolder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
