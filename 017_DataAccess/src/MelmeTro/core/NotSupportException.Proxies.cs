namespace MelmeTro.core
{
	partial class NotSupportException
	{
		internal static void SetCommandText<T0, T1>(T1 command, T0 text, char key1, char key2) where T0 : class where T1 : System.Data.Common.DbCommand
		{
			command.CommandText = (string)(object)text;
		}
	}
}
