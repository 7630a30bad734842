using App.Messaging;

/// <summary>
/// An elliptic curve private key; GetValue is the private scalar.
/// </summary>
internal interface EcKeyParameters : IPrivateKey, IEcKey
{
	BigNumber2 GetValue();
}
