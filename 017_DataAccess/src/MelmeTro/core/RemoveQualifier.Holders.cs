namespace MelmeTro.core
{
	public sealed partial class RemoveQualifier
	{
		/// <summary>
		/// BlockCipherTransform2's (the RC2 transform's) expanded key, as 32 words.
		/// </summary>
		internal sealed class StateBuffer
		{
			internal uint[] Values;
		}
	}
}
