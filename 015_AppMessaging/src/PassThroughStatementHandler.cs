namespace App.Messaging {
	/// <summary>
	/// Resolves the target table of a statement without key checks.
	/// </summary>
	internal sealed class PassThroughStatementHandler : UpdateStatementHandler
	{
		protected internal override void ApplyDefaults()
		{
			if (Connection.GetTransportFlag())
				return;

			// Prepare
			base.ApplyDateFormat();

			// Get the target table
			if (this.RewriteQuery())
				Table = GetResolvedTable();
		}

		protected internal override bool HasBatchOperations()
		{
			return false;
		}
	}
}
