namespace App.Messaging
{
	/// <summary>
	/// An optional element kept as its raw content under its (usually context-specific) tag;
	/// SetPresent tells whether it is there.
	/// </summary>
	internal sealed class Asn1OptionalField : AlgorithmParams
	{
	}
}
