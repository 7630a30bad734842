namespace App.Messaging
{
	/// <summary>
	/// DES of the CipherAlgorithmBase family; the triple-DES transforms call DesAlgorithm's block functions.
	/// </summary>
	internal sealed class DesAlgorithm2 : DesBase
	{
	}
}
