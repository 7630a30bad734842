namespace DataAccess
{
	/// <summary>
	/// The outer type of the name/value pair CellReader and Class3 keep; the helper's methods and
	/// CipherStream2 (SftpHelper.cs) are left out (README).
	/// </summary>
	internal sealed class SftpHelper
	{
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ErrorDetail
		{
			internal string name;
			internal string value;
			internal bool IsEmpty;
			internal string primaryValue;
		}
	}
}
