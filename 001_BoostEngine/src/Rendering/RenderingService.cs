/*
 * Owns a dedicated render thread that creates the graphics device and a service provider and then
 * runs IRenderBuffer work items from a queue in order. Callers fill a buffer from GetBuffer, pass
 * it to Render, and lose it to the thread, which recycles it by concrete type after running it.
 * The constructor blocks until the device exists. Frame pacing links EndFrame and presentation:
 * each EndFrame counts a pending frame and blocks the caller once too many are queued, until the
 * render thread has presented one.
 */
using System ;
using System.Collections.Generic ;
using System.Threading ;
using Boost.Engine.Threading ;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Graphics ;

namespace Boost.Engine.Rendering
{
    public class RenderingService : IDisposable
    {
        /// <summary>
        /// The caller may get at most this many ended frames ahead of presentation before EndFrame
        /// blocks.
        /// </summary>
        private const int MaxPendingFrames = 2 ;

        private Thread thread ;
        private WorkQueue<IRenderBuffer> work ;

        private object recycledBuffersLock ;
        /// <summary>
        /// Pool of finished buffers per concrete type, used by the caller in GetBuffer and by the
        /// render thread in RenderBuffer, so every access holds the lock.
        /// </summary>
        private Dictionary<Type, Stack<IRenderBuffer>> recycledBuffers ;

        private VideoMode videoMode ;
        /// <summary>
        /// Raised by EndFrame on the caller's thread and lowered after Present on the render
        /// thread.
        /// </summary>
        private int pendingFrameCount ;
        /// <summary>
        /// Auto-reset, and used twice: first for the startup handshake, then for frame throttling.
        /// </summary>
        private AutoResetEvent pendingFrameEvent ;
        /// <summary>
        /// Read and written only on the render thread, by the begin and end frame buffers.
        /// </summary>
        private bool isDeviceLost ;

        private GraphicsDeviceService graphicsDeviceService ;
        private ServiceProvider serviceProvider ;
        private XnaServiceProvider xnaServiceProvider ;

        public RenderingService ()
            : this( new VideoMode( WindowMode.GameWindow , 1280 , 720 ) )
        {
        }

        public RenderingService ( VideoMode mode )
        {
            this.thread = new Thread( RenderingThread ) ;
            this.work = new WorkQueue<IRenderBuffer>() ;

            this.recycledBuffersLock = new object() ;
            this.recycledBuffers = new Dictionary<Type, Stack<IRenderBuffer>>() ;

            this.videoMode = mode ;
            this.pendingFrameCount = 0 ;
            this.pendingFrameEvent = new AutoResetEvent( false ) ;

            this.thread.Start() ;

            // Waits until the render thread has created the device and providers, so the getters
            // return them once construction ends.
            pendingFrameEvent.WaitOne() ;
        }

        public VideoMode VideoMode
        {
            get
            {
                return videoMode ;
            }
        }

        public IntPtr WindowHandle
        {
            get
            {
                return IntPtr.Zero ;
            }
        }

        public bool IsGameWindowClosed
        {
            get
            {
                return false ;
            }
        }

        public void Dispose ()
        {
            // Null stops the thread after the buffers queued before it; the thread then disposes
            // the provider and the device on its way out.
            work.Enqueue( null ) ;
            thread.Join() ;
            thread = null ;
            work = null ;
        }

        public IGraphicsDeviceService GetGraphicsDeviceService ()
        {
            return graphicsDeviceService ;
        }

        public IServiceProvider GetXnaServiceProvider ()
        {
            return xnaServiceProvider ;
        }

        public void AddService ( Type serviceType , object service )
        {
            // Registration happens when the render thread reaches this buffer, so the service is
            // not visible in the render-side provider before then.
            RenderAddService renderAddService = GetBuffer<RenderAddService>() ;
            renderAddService.AddService( serviceType , service ) ;
            Render( renderAddService ) ;
        }

        /// <summary>
        /// A recycled buffer keeps the state from its last use, so its setup method must overwrite
        /// every field before Render.
        /// </summary>
        public T GetBuffer<T> () where T : class , IRenderBuffer , new()
        {
            T result = default( T ) ;
            Stack<IRenderBuffer> buffers ;

            lock ( recycledBuffersLock )
            {
                if ( recycledBuffers.TryGetValue( typeof( T ) , out buffers ) && buffers.Count > 0 )
                {
                    result = ( T )buffers.Pop() ;
                }
            }

            if ( result == null )
            {
                result = new T() ;
            }

            return result ;
        }

        public void Render ( IRenderBuffer buffer )
        {
            // Hands the buffer to the render thread, which returns it to the pool after running
            // it; the caller must not touch it again.
            work.Enqueue( buffer ) ;
        }

        private void DoSynchronizeWithMainThread ()
        {
            // With MaxPendingFrames 2, a second EndFrame raises the count to 2 and waits;
            // presenting the first frame lowers it to 1, which is below 2, and sets the event.
            if ( InterlockedEx.Add( ref pendingFrameCount , -1 ) < MaxPendingFrames )
            {
                pendingFrameEvent.Set() ;
            }
        }

        public void BeginFrame ( Color clearColor )
        {
            if ( videoMode.WindowMode == WindowMode.ApplicationWindow )
            {
                // Frame calls are rejected in application-window mode.
                throw new System.InvalidOperationException() ;
            }

            RenderBeginFrame beginFrame = GetBuffer<RenderBeginFrame>() ;
            beginFrame.BeginFrame( clearColor ) ;
            Render( beginFrame ) ;
        }

        public void EndFrame ()
        {
            RenderEndFrame endFrame = GetBuffer<RenderEndFrame>() ;

            // Counted before the buffer is queued, so the render thread's decrement for this frame
            // always follows the increment.
            int activeFrames = System.Threading.Interlocked.Increment( ref pendingFrameCount ) ;

            endFrame.EndFrame() ;
            Render( endFrame ) ;

            if ( activeFrames >= MaxPendingFrames )
            {
                pendingFrameEvent.WaitOne() ;
            }
        }

        private void RenderingThread ()
        {
            IRenderBuffer buffer ;

            // The device and providers live on this thread for its whole run and are disposed in
            // reverse order when the loop ends.
            using ( GraphicsDeviceService graphicsDeviceServiceTemp = new GraphicsDeviceService( videoMode ) )
            {
                graphicsDeviceService = graphicsDeviceServiceTemp ;

                using ( ServiceProvider serviceProviderTemp = new ServiceProvider() )
                {
                    serviceProvider = serviceProviderTemp ;
                    xnaServiceProvider = new XnaServiceProvider( graphicsDeviceService ) ;

                    serviceProvider.AddService( typeof( RenderingService ) , this ) ;

                    // Rebuilt from the device's viewport, so VideoMode reports the dimensions the
                    // device actually got.
                    videoMode = new VideoMode( this.videoMode.WindowMode , graphicsDeviceService.GraphicsDevice.Viewport ) ;

                    pendingFrameEvent.Set() ;

                    while ( true )
                    {
                        buffer = work.WaitDequeue() ;

                        if ( buffer == null )
                        {
                            break ;
                        }

                        RenderBuffer( buffer ) ;
                    }

                    // The provider's Dispose disposes each IDisposable it holds, so this service
                    // removes itself first to keep its own Dispose from running on the render
                    // thread.
                    serviceProvider.RemoveService( typeof( RenderingService ) ) ;
                }
            }
        }

        private void RenderBuffer ( IRenderBuffer buffer )
        {
            // A buffer goes back to the pool only after its Render returns.
            buffer.Render( serviceProvider , graphicsDeviceService.GraphicsDevice ) ;

            lock ( recycledBuffersLock )
            {
                Stack<IRenderBuffer> recycledBuffer ;

                if ( !( recycledBuffers.TryGetValue( buffer.GetType() , out recycledBuffer ) ) )
                {
                    recycledBuffer = new Stack<IRenderBuffer>() ;
                    recycledBuffers.Add( buffer.GetType() , recycledBuffer ) ;
                }

                recycledBuffer.Push( buffer ) ;
            }
        }

        #region Nested Types

        /// <summary>
        /// Runs on the render thread and reaches the private provider through the RenderingService
        /// it finds registered there; an IRenderService is then attached to the provider and
        /// device.
        /// </summary>
        private class RenderAddService : IRenderBuffer
        {
            private Type serviceType ;
            private object service ;

            public void AddService ( Type serviceType , object service )
            {
                this.serviceType = serviceType ;
                this.service = service ;
            }

            public void Render ( IServiceProvider services , GraphicsDevice graphics )
            {
                RenderingService renderingService = services.GetService<RenderingService>() ;

                renderingService.serviceProvider.AddService( serviceType , service ) ;

                IRenderService renderService = this.service as IRenderService ;
                if ( renderService != null )
                {
                    renderService.Attach( services , graphics ) ;
                }
            }
        }

        private class RenderBeginFrame : IRenderBuffer
        {
            private Color clearColor ;

            public void BeginFrame ( Color clearColor )
            {
                this.clearColor = clearColor ;
            }

            public void Render ( IServiceProvider services , GraphicsDevice graphics )
            {
                RenderingService renderingService = services.GetService<RenderingService>() ;

                // After a lost device, each frame retries Reset with the current parameters; if it
                // fails again, the flag stays set and this frame's Clear is skipped.
                if ( renderingService.isDeviceLost )
                {
                    try
                    {
                        graphics.Reset( graphics.PresentationParameters ) ;
                        renderingService.isDeviceLost = false ;
                    }
                    catch ( DeviceLostException )
                    {
                        renderingService.isDeviceLost = true ;
                        return ;
                    }
                    catch ( InvalidOperationException )
                    {
                        renderingService.isDeviceLost = true ;
                        return ;
                    }
                }

                // Clears color and depth, with depth reset to 1 and stencil to 0.
                graphics.Clear( ClearOptions.Target | ClearOptions.DepthBuffer , clearColor , 1.0f , 0 ) ;
            }
        }

        private class RenderEndFrame : IRenderBuffer
        {
            public void EndFrame ()
            {
            }

            public void Render ( IServiceProvider services , GraphicsDevice graphics )
            {
                RenderingService renderingService = services.GetService<RenderingService>() ;

                try
                {
                    graphics.Present() ;
                }
                catch ( Microsoft.Xna.Framework.GamerServices.GamerServicesNotAvailableException )
                {
                }
                catch ( DeviceLostException )
                {
                    renderingService.isDeviceLost = true ;
                }

                // Runs even when Present threw one of the caught exceptions, so a caller waiting
                // in EndFrame is still released.
                renderingService.DoSynchronizeWithMainThread() ;
            }
        }

        #endregion
    }
}
