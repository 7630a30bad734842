namespace App.Messaging
{
	/// <summary>
	/// A one-way walk over values: HasValue tells whether another value is left, GetValueObject
	/// returns it and moves on.
	/// </summary>
	public interface IReadable
	{
		bool HasValue();

		object GetValueObject();
	}
}
