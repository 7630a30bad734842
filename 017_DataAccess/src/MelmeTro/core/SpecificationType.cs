/*
 * Specification kinds ADD, REMOVE and STAR, with implicit values 0 to 2.
 */
namespace MelmeTro.core
{
    public enum SpecificationType {
        ADD,
        REMOVE,
        STAR
    }
}
