/*
 * Records two integers and a node in the next slot of a table held in the shared state, calling td
 * once it fills.
 */
namespace sm190j
{
    internal partial class aCP
    {
        private static void RN(aCP.za state, int first, int second, aCP.yx node)
        {
            aCP.yz entry = new aCP.yz();
            state.Y++;
            // Y is advanced before this check, so the entry goes into the slot at the new Y; once
            // Y reaches 100, td runs and nothing is stored.
            bool hasRoom = state.Y < 100;
            if (!hasRoom)
            {
                td(state, node);
            }
            else
            {
                state.fav[state.Y] = entry;
                entry.S = first;
                entry.f = second;
                entry.K = node;
            }
        }
    }
}
