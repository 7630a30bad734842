/*
 * Assigns the inherited v, m and P the values 0, 1 and 2 before first use.
 */
namespace sm190w {
    internal sealed class WyF : Wtm {
        static WyF() {
            v = 0;
            m = 1;
            P = 2;
        }
    }
}
