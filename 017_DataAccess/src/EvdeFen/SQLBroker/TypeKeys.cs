// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace EvdeFen.SQLBroker
{
	internal static partial class Program { }
	internal class PromptCommand { }
	internal class SQLBrokerService { }
	internal class WindowsServiceCommand { }
}
