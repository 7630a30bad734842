namespace nsoftware.IPWorks
{
	internal partial class EUDPPort
	{
		/// <summary>
		/// ConfigReader's state: its script node (fkf), the cached text of that node (Ⴓ), the
		/// value and pattern expressions (Ⴅ, Ⴈ) and the pattern compiled from the last value of
		/// Ⴈ (Ⴃ).
		/// </summary>
		internal sealed class Ⴐ
		{
			internal string Ⴓ;

			internal global::DataAccess.TreeNode fkf;

			internal global::DataAccess.PathTokenizer Ⴈ;

			internal global::DataAccess.PathTokenizer Ⴅ;

			internal System.Text.RegularExpressions.Regex Ⴃ;
		}
	}
}
