using App.Messaging;

/// <summary>
/// A DSA private key.
/// </summary>
internal interface DsaKeyParameters : IPrivateKey
{
	BigNumber2 GetX();

	DsaParameterSet GetParameters();
}
