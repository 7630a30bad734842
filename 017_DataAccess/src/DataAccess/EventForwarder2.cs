namespace DataAccess
{
	partial class EventForwarder2
	{
		/// <summary>Two numbers kept together (ManagedRsa's generator and private value).</summary>
		internal struct FieldPair
		{
			internal BigNumber4 First;
			internal BigNumber4 Second;
		}
	}
}
