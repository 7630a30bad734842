using App.Messaging;
using System;

namespace App.Messaging
{

	/// <summary>
	/// One discovered extension in an assembly. Key is the normalized lookup name, and Arity holds
	/// the kind it was registered under.
	/// </summary>
	internal struct ExtensionEntry
	{
		public string Key;
		public string TypeFullName;
		public string TypeQualifiedName;
		public int Arity;
		public Type ImplementationType;
		public string Description;
		public string GetDescription()
		{
			// Description is filled only for entries added by name. Type entries build a new
			// instance through the parameterless constructor on every call and read the text from
			// its Info method.
			if (this.Description == null)
			{
				var instance = Activator.CreateInstance(this.ImplementationType);
				return (string)this.ImplementationType.GetMethod("Info").Invoke(instance, null);
			}
			return this.Description;
		}
	} // FunctionType

}
