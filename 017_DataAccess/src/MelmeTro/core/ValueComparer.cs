namespace MelmeTro.core
{
	/// <summary>
	/// Compares two values by a SQL comparison (DataAccess.ValueComparer2) through the default
	/// type converter.
	/// </summary>
	internal class ValueComparer : DataAccess.ValueComparer2
	{
		public ValueComparer() : base(CoreTypeConverter.Default)
		{
		}
	}
}
