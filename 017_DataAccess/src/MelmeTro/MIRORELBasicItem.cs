namespace MelmeTro
{
	/// <summary>
	/// A named item the embedding application hands to the engine (CRSBEngine.SetSpecialItems);
	/// scripts read and write its attributes by that name.
	/// </summary>
	public interface MIRORELBasicItem
	{
		string GetName();

		object GetAttr(string name);

		void SetAttr(string name, string value);

		string[] ListAttrs();
	}
}
