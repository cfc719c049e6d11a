/*
 * Runs queued actions one at a time and in order on a single background thread, so content work
 * stays off the caller's thread. It must be created after the rendering service, from which it
 * lazily fetches and caches the graphics device service and the XNA service provider. A null
 * action stops the thread, and after Dispose, Enqueue runs each action inline on the caller.
 */
using System ;
using System.Threading ;
using Boost.Engine ;
using Boost.Engine.Calculate ;
using Boost.Engine.Rendering ;
using Boost.Engine.Threading ;
using Microsoft.Xna.Framework.Graphics ;

namespace Boost.Engine.Loading
{
    public class LoadingService : IDisposable
    {
        private Thread thread ;
        private WorkQueue<Action> work ;
        private IGraphicsDeviceService graphicsDeviceService ;
        private IServiceProvider xnaServiceProvider ;

        public LoadingService ()
        {
            if ( Services.RenderingService == null )
            {
                throw new InvalidOperationException( "Services.RenderingService must be initialized before the loading service." ) ;
            }

            this.thread = new Thread( LoadingThread ) ;
            this.work = new WorkQueue<Action>() ;

            this.thread.Start() ;
        }

        public void Dispose ()
        {
            // Null is the stop marker; actions queued before it still run, and Join waits for
            // them.
            work.Enqueue( null ) ;
            thread.Join() ;
            thread = null ;
            work = null ;
        }

        internal void Enqueue( Action action )
        {
            // Once Dispose has cleared the thread, work is done synchronously, so late unloads
            // still happen.
            if ( thread != null )
            {
                work.Enqueue( action ) ;
            }
            else
            {
                action() ;
            }
        }

        private void LoadingThread ()
        {
            Action action ;

            ThrowNaN.Enable() ;

            using ( ThreadStaticEvent frameEvent = new ThreadStaticEvent() )
            {
                while ( true )
                {
                    action = work.WaitDequeue() ;

                    if ( action == null )
                    {
                        break ;
                    }

                    action() ;
                }
            }
        }

        internal IGraphicsDeviceService DoGetGraphicsDeviceService ()
        {
            // The rendering service's constructor waits until its device exists, so this is
            // non-null once fetched.
            if ( graphicsDeviceService == null )
            {
                graphicsDeviceService = Services.RenderingService.GetGraphicsDeviceService() ;
            }

            return graphicsDeviceService ;
        }

        internal IServiceProvider DoGetServiceProvider ()
        {
            if ( xnaServiceProvider == null )
            {
                xnaServiceProvider = Services.RenderingService.GetXnaServiceProvider() ;
            }

            return xnaServiceProvider ;
        }
    }
}
