/*
 * Keeps named IDisposer handlers. Reset disposes all of them and then empties the registry.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class TaskRegistry : IPageHandler {
        private KeyValueMap<string, IDisposer> handlers;
        private EvdeFen.Sql.ILogger logger;

        public TaskRegistry(EvdeFen.Sql.ILogger log) {
            handlers = new KeyValueMap<string, IDisposer>();
            logger = log;
        }

        public void Register(string name, IDisposer handler) {
            handlers.Put(name, handler);
        }

        /// <summary>
        /// Returns null for a name that was never registered.
        /// </summary>
        public IDisposer GetHandler(string name) {
            if (handlers.ContainsKey(name)) {
                return handlers.Get(name);
            }

            return null;
        }

        public void Reset() {
            IReadable keys = handlers.GetKeys();

            while (keys.HasValue()) {
                IDisposer handler = handlers.Get((string)keys.GetValueObject());

                // A handler that throws is logged at level 4 when a logger exists, and the loop
                // goes on. The map is cleared afterwards.
                try {
                    handler.Dispose();
                } catch (System.Exception ex) {
                    if (logger != null) {
                        logger.Log(4, "", MailException.GetMessage(ex));
                    }
                }
            }

            handlers.Clear();
        }
    }
}
