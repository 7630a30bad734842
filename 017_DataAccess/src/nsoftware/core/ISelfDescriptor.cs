namespace nsoftware.core {
	/// <summary>
	/// Lets an object list its descriptive properties and say whether it should be serialized.
	/// </summary>
	public interface ISelfDescriptor {
		string [] GetDescriptiveProps();
		bool GetShouldSerialize();
	}
}
