/*
 * Owns a full-screen XNA graphics device built from a video mode and exposes it through
 * IGraphicsDeviceService. The device's resetting, reset and disposing events are forwarded to this
 * service's own subscribers, with the service as sender. Subscriptions are changed without locks
 * by compare-and-swap loops on the backing delegate fields. Disposing the service disposes the
 * device, which raises the forwarded DeviceDisposing.
 */
using System ;
using System.Collections.Generic ;
using Boost.Engine.Lifetime ;
using Microsoft.Xna.Framework.Graphics ;

namespace Boost.Engine.Rendering
{
    internal class GraphicsDeviceService : IGraphicsDeviceService , IDisposable
    {
        /// <summary>
        /// Owned by this service for its whole lifetime and disposed with it.
        /// </summary>
        private GraphicsDevice graphicsDevice ;

        private EventHandler<EventArgs> deviceCreated ;
        private EventHandler<EventArgs> deviceDisposing ;
        private EventHandler<EventArgs> deviceReset ;
        private EventHandler<EventArgs> deviceResetting ;

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return graphicsDevice ;
            }
        }

        public GraphicsDeviceService ( VideoMode mode )
        {
            // No-op handlers keep these three delegates non-null, so the forwarding methods can
            // invoke them without a null check; being anonymous, they can never be unsubscribed.
            this.DeviceResetting += delegate
            {
            } ;

            this.DeviceReset += delegate
            {
            } ;

            this.DeviceDisposing += delegate
            {
            } ;

            PresentationParameters parameters = CreatePresentationParameters( mode ) ;

            // Uses the default adapter and the Reach profile, with the settings built just above.
            graphicsDevice = new GraphicsDevice( GraphicsAdapter.DefaultAdapter , GraphicsProfile.Reach , parameters ) ;

            // Hooked only after construction, so each later reset or disposal of the device
            // reaches this service's subscribers.
            graphicsDevice.DeviceResetting += new EventHandler<EventArgs>( OnDeviceResetting ) ;
            graphicsDevice.DeviceReset += new EventHandler<EventArgs>( OnDeviceReset ) ;
            graphicsDevice.Disposing += new EventHandler<EventArgs>( OnDeviceDisposing ) ;
        }

        public void Dispose ()
        {
            SafeDispose.Dispose( ref graphicsDevice ) ;
        }

        private PresentationParameters CreatePresentationParameters ( VideoMode mode )
        {
            // Full screen with no window handle and a back buffer sized from the mode, with 32-bit
            // color, 16-bit depth, no multisampling and one present per refresh; render targets
            // keep their contents.
            return new PresentationParameters
            {
                IsFullScreen = true ,
                DeviceWindowHandle = IntPtr.Zero ,
                BackBufferFormat = SurfaceFormat.Color ,
                BackBufferWidth = mode.Width ,
                BackBufferHeight = mode.Height ,
                DepthStencilFormat = DepthFormat.Depth16 ,
                DisplayOrientation = Microsoft.Xna.Framework.DisplayOrientation.Default ,
                MultiSampleCount = 0 ,
                PresentationInterval = PresentInterval.One ,
                RenderTargetUsage = RenderTargetUsage.PreserveContents ,
            } ;
        }

        public event EventHandler<EventArgs> DeviceCreated
        {
            // Delegates are immutable, so each attempt builds a new combined delegate and installs
            // it only if the field still holds the value it was built from. If another thread
            // changed the field in between, CompareExchange returns that newer value and the loop
            // retries with it.
            add
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceCreated ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Combine( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceCreated , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }

            // Same loop with Delegate.Remove; removing a handler that is not subscribed leaves the
            // list as it was.
            remove
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceCreated ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Remove( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceCreated , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }
        }

        public event EventHandler<EventArgs> DeviceDisposing
        {
            // Same compare-and-swap add and remove as DeviceCreated, on deviceDisposing.
            add
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceDisposing ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Combine( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceDisposing , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }

            remove
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceDisposing ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Remove( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceDisposing , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }
        }

        public event EventHandler<EventArgs> DeviceReset
        {
            // Same compare-and-swap add and remove as DeviceCreated, on deviceReset.
            add
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceReset ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Combine( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceReset , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }

            remove
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceReset ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Remove( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceReset , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }
        }

        public event EventHandler<EventArgs> DeviceResetting
        {
            // Same compare-and-swap add and remove as DeviceCreated, on deviceResetting.
            add
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceResetting ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Combine( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceResetting , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }

            remove
            {
                EventHandler<EventArgs> eventHandler ;
                EventHandler<EventArgs> eventContents = deviceResetting ;

                do
                {
                    eventHandler = eventContents ;
                    EventHandler<EventArgs> newEventHandler = ( EventHandler<EventArgs> )Delegate.Remove( eventHandler , value ) ;
                    eventContents = System.Threading.Interlocked.CompareExchange( ref deviceResetting , newEventHandler , eventHandler ) ;
                }
                while ( eventContents != eventHandler ) ;
            }
        }

        /// <summary>
        /// Passes this service rather than the device as sender; the constructor's no-op handler
        /// keeps the field non-null.
        /// </summary>
        private void OnDeviceResetting ( object sender , EventArgs e )
        {
            deviceResetting( this , e ) ;
        }

        private void OnDeviceReset ( object sender , EventArgs e )
        {
            deviceReset( this , e ) ;
        }

        private void OnDeviceDisposing ( object sender , EventArgs e )
        {
            deviceDisposing( this , e ) ;
        }
    }
}
