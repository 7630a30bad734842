namespace execmodel
{
	/// <summary>
	/// What OrSlice.CombineAnd asks of the query it optimizes: the metadata handler its ranges are
	/// merged with.
	/// </summary>
	public interface IQueryContext
	{
		MetaDataHandler GetMetaDataHandler();
	}
}
