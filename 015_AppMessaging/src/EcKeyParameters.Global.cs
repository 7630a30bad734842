using App.Messaging;

/// <summary>
/// An elliptic curve private key; GetValue is the private scalar.
/// </summary>
internal interface EcKeyParameters : IPrivateKey, mhd
{
	BigNumber2 GetValue();
}
