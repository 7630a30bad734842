/*
 * Value-kind codes Fixed 0, Variable 1 and Dynamic 2; being static readonly, they can only be
 * assigned in the static constructor.
 */
namespace Aggregates {

    internal sealed class ValueKind: EnumBase {
        internal static readonly int Fixed;
        internal static readonly int Variable;
        internal static readonly int Dynamic;

        static ValueKind() {
            Fixed = 0;
            Variable = 1;
            Dynamic = 2;
        }
    }
}
