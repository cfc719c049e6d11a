/*
 * Maps each type to one service object, with later registrations replacing earlier ones. Lookups
 * of unknown types return null, and disposing the provider disposes each registered service that
 * is IDisposable.
 */
using System ;
using System.Collections.Generic ;
using Boost.Engine.Lifetime ;

namespace Boost.Engine
{
    public class ServiceProvider : IServiceProvider , IDisposable
    {
        private Dictionary<Type, object> services ;

        public ServiceProvider ()
        {
            services = new Dictionary<Type, object>() ;
        }

        public void Dispose ()
        {
            IDisposable disposable ;

            foreach ( object service in services.Values )
            {
                disposable = service as IDisposable ;
                SafeDispose.Dispose( ref disposable ) ;
            }
        }

        public void AddService( Type serviceType , object service )
        {
            // Removing first makes Add replace an existing entry instead of throwing on a
            // duplicate key.
            RemoveService( serviceType ) ;

            services.Add( serviceType , service ) ;
        }

        public object RemoveService( Type serviceType )
        {
            object service ;

            if ( services.TryGetValue( serviceType , out service ) )
            {
                services.Remove( serviceType ) ;
            }

            // Null when nothing was registered, since TryGetValue leaves the default.
            return service ;
        }

        public object GetService( Type serviceType )
        {
            object service ;

            if ( !( services.TryGetValue( serviceType , out service ) ) )
            {
                service = null ;
            }

            return service ;
        }
    }
}
