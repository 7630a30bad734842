/*
 * Holds one StateKind value that starts as Initial; SetState replaces it with any value,
 * unchecked, and GetState reads it back.
 */
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class StateHolder2
    {
        private StateKind _state;

        public StateHolder2()
        {
            this._state = StateKind.Initial;
        }

        public void SetState(StateKind state)
        {
            this._state = state;
        }

        public StateKind GetState()
        {
            return this._state;
        }
    }
}
