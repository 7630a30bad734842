/*
 * Visitor returning R for elements carrying parameter type P.
 */
namespace execmodel
{
    public interface IVisitor<R, P>
    {
        R Visit(IElement<P> element, P parameter);
    }
}
