/*
 * Implements a wait/signal pair per name on top of Monitor: all instances with the same name share
 * one WaitState, kept in a static map guarded by StatesLock. Wait finds or creates the state under
 * the map lock and then blocks on that state's own monitor. Signal sets the flag and pulses one
 * waiter, but only for names already in the map. A newly created state starts signaled, so the
 * first Wait on a fresh name returns at once and clears the flag.
 */
using System;
using System.Threading;

namespace App.Messaging
{
    internal sealed class NamedSignal : WaitSignal
    {
        public NamedSignal(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Joins catalog, schema and table with dots and skips null parts; a non-empty cacheschema
        /// connection property replaces the schema argument. Example: catalog null, schema dbo, no
        /// cacheschema and table T give dbo.T.
        /// </summary>
        public static string QualifyName(EvdeFen.Sql.IDataConnection connection, string catalog, string schema, string table)
        {
            string result = "";
            if (catalog != null)
            {
                result = result + catalog + ".";
            }
            string cacheSchema = connection.GetConnectionProperty("cacheschema");
            schema = !StringUtil.IsNullOrEmpty(cacheSchema) ? cacheSchema : schema;
            if (schema != null)
            {
                result = result + schema + ".";
            }
            return result + table;
        }

        public override void Wait(int timeout)
        {
            WaitState state;
            lock (StatesLock)
            {
                if (States.ContainsKey(name))
                {
                    state = States.Get(name);
                }
                else
                {
                    state = new WaitState();
                    States.Put(name, state);
                }
                // Clearing the flag here means a Signal sent while nobody was waiting is used up
                // by the next Wait.
                if (state.Signaled)
                {
                    state.Signaled = false;
                    return;
                }
            }
            // The monitor is taken outside the map lock, so the flag is checked again under it
            // and a Signal that arrives between the two locks still ends the wait.
            lock (state)
            {
                if (state.Signaled)
                {
                    state.Signaled = false;
                    return;
                }
                try
                {
                    // Monitor.Wait releases the state's monitor while blocked, which lets Signal
                    // take it to pulse. The timeout result is not checked, and a wait ended by a
                    // pulse or a timeout leaves Signaled as it is.
                    WaitOn(state, timeout);
                }
                catch (Exception)
                {
                    throw new DialectException2("Replicate is busy.");
                }
            }
        }

        public override void Signal()
        {
            lock (StatesLock)
            {
                string key = name;
                if (States.ContainsKey(key))
                {
                    WaitState state = States.Get(name);
                    // The flag is set before the pulse, so a Wait that has not yet reached the
                    // state's monitor sees it on its recheck. Locks are taken in the order
                    // StatesLock, then state.
                    state.Signaled = true;
                    lock (state)
                    {
                        PulseOn(state);
                    }
                }
            }
        }

        private static void WaitOn(object target, int timeout)
        {
            Monitor.Wait(target, timeout);
        }

        private static void PulseOn(object target)
        {
            Monitor.Pulse(target);
        }

        private static readonly object StatesLock = new object();
        private static readonly KeyValueMap<string, WaitState> States = new KeyValueMap<string, WaitState>();
        private string name;

        internal sealed class WaitState
        {
            public WaitState()
            {
            }

            public object SyncRoot = new object();
            public bool Signaled = true;
        }
    }
}
