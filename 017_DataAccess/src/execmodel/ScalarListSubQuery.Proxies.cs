namespace execmodel
{
	partial class ScalarListSubQuery
	{
		internal static System.Text.StringBuilder AppendText<T0, T1>(T0 builder, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Append((string)(object)value);
		}

		internal static System.Text.StringBuilder Append<T0, T1>(T0 builder, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Append((string)(object)value);
		}
	}
}
