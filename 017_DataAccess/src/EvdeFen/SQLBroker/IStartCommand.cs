
/*
 * Declares a parameterless, result-free command contract that implementers run through Execute.
 */
namespace EvdeFen.SQLBroker {
	public interface IStartCommand {
		void Execute();
	}
}
