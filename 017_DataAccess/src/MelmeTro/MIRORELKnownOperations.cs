using System;

namespace MelmeTro
{
	/// <summary>
	/// The operations an engine knows by name.
	/// </summary>
	public interface MIRORELKnownOperations
	{
		Type GetOperation(string name);
	}
}
