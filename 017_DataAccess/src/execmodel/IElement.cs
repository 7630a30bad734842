/*
 * Element visited with parameter type P, able to report its parent element.
 */
namespace execmodel
{
    public interface IElement<P>
    {
        void Accept<R>(IVisitor<R, P> visitor);
        IElement<P> Parent();
    }
}
