/*
 * Assigns the inherited S, e and J the values 0, 1 and 2 before first use.
 */
namespace sm190w {
    internal sealed class tiS : tEt {
        static tiS() {
            S = 0;
            e = 1;
            J = 2;
        }
    }
}
