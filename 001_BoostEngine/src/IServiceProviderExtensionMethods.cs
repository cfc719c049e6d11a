/*
 * Adds a generic GetService that casts the untyped lookup result to the requested type.
 */
using System ;

namespace Boost.Engine
{
    public static class IServiceProviderExtensionMethods
    {
        public static T GetService<T> ( this IServiceProvider serviceProvider )
        {
            return ( T )serviceProvider.GetService( typeof( T ) ) ;
        }
    }
}
