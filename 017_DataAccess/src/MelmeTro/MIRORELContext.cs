namespace MelmeTro
{
	/// <summary>
	/// What an operation sees of the script running it: its input, output and meta items, the
	/// named objects and services, and the calls it may make.
	/// </summary>
	public interface MIRORELContext
	{
		void Call(string path);

		void Call(MIRORELOperation operation, MIRORELItem input);

		MIRORELItem CreateItem();

		string GetInput(string name);

		int GetInputCount(string name);

		MIRORELItem GetInputItem();

		MIRORELItem GetMetaItem();

		MIRORELItem GetOutputItem();

		string MapPath(string path);

		void PushItem();

		void PushItem(string first, string second);

		void SetOutput(string name, string value);

		object GetService(string name);

		object GetObject(string name);

		void SetObject(string name, object value);
	}
}
