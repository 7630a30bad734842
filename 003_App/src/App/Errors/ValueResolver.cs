/*
 * Subclasses ResolverBase with two ways to get an int from the reader that the provider returns:
 * through its IViewReader side, or directly through IDirectReader.
 */
namespace App.Errors
{
    internal class ValueResolver : ResolverBase
    {
        protected override int ResolveThroughView(IProvider<ConnectionSettings> provider)
        {
            IDirectReader reader = (IDirectReader)provider.k();
            // The reader must implement both IDirectReader and IViewReader; otherwise either cast
            // throws InvalidCastException.
            int rcitem = ((IViewReader)reader).k();
            return rcitem;
        }

        protected override int ResolveDirect(IProvider<ConnectionSettings> provider)
        {
            IDirectReader reader = (IDirectReader)provider.k();
            int rcitem = reader.S();
            return rcitem;
        }

        public ValueResolver(ConnectionSettings settings, ConfigSource source, ResolverOptions options) : base(settings, source, options)
        {
        }
    }
}
