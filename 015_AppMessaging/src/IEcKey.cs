namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve key, with the domain parameters of its curve.
	/// </summary>
	internal interface IEcKey
	{
		EcParameterSpec GetParameters();
	}
}
