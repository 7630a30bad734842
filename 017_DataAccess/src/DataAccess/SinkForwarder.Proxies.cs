namespace DataAccess
{
	/// <summary>
	/// The OpenPGP output sink SinkForwarder stands in the left-out SinkForwarder.cs; its reader proxy,
	/// which ResultSetWrapper calls, stays here.
	/// </summary>
	internal sealed class SinkForwarder
	{
		internal static double ReadDouble<T0>(T0 reader, int ordinal, char key1, char key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetDouble(ordinal);
		}
	}
}
