namespace MelmeTro.Formatters
{
	partial class stuff
	{
		internal static int GetBuilderLength<T0>(T0 builder, int key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Length;
		}
	}
}
