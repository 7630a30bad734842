namespace App.Messaging
{
	/// <summary>
	/// The base of a CHOICE element: the subclass picks the alternative from the first tag byte
	/// and copies the chosen element's header, length and state.
	/// </summary>
	internal abstract class Asn1ChoiceBase : AlgorithmParams
	{
	}
}
