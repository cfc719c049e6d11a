/*
 * Base class for a reference-counted group of content that loads and unloads through the loading
 * service's queue. The constructor holds the first reference, and the last Release queues the
 * unload. A subclass calls a Load overload, which queues DoLoad to run the given delegate or
 * DoLoadContent and records the outcome in IsLoaded or the captured exception. Unloading runs
 * DoUnloadContent and then disposes the content manager, which is created on first use from the
 * rendering service's XNA provider.
 */
using System ;
using System.IO ;
using Boost.Engine ;
using Boost.Engine.Lifetime ;
using Microsoft.Xna.Framework.Graphics ;
using Microsoft.Xna.Framework.Content ;

namespace Boost.Engine.Loading
{
    public abstract class ContentBatch : IReferenceCount , IDisposable
    {
        /// <summary>
        /// Starts at one from the constructor; Dispose is just a Release.
        /// </summary>
        private int referenceCount ;
        private volatile Exception errorException ;
        /// <summary>
        /// Written on whichever thread runs the queued action and read by callers on other threads,
        /// hence volatile.
        /// </summary>
        private volatile bool isLoaded ;
        private ContentManager contentManager ;

        public ContentBatch ()
        {
            this.AddRef() ;
        }

        public void Dispose ()
        {
            Release() ;
        }

        public void AddRef ()
        {
            System.Threading.Interlocked.Increment( ref referenceCount ) ;
        }

        public bool Release ()
        {
            // Only the call that takes the count to zero queues Unload and returns true.
            if ( System.Threading.Interlocked.Decrement( ref referenceCount ) == 0 )
            {
                Unload() ;
                return true ;
            }

            return false ;
        }

        public bool IsLoaded
        {
            get
            {
                return isLoaded ;
            }
        }

        public bool IsError
        {
            get
            {
                return errorException != null ;
            }
        }

        public Exception ErrorException
        {
            get
            {
                return errorException ;
            }
        }

        /// <summary>
        /// Lets a caller raise, on its own thread, a failure that was captured on the loading
        /// thread.
        /// </summary>
        public void Verify ()
        {
            if ( errorException != null )
            {
                throw errorException ;
            }
        }

        protected void Load ()
        {
            Load( DoLoadContent , null ) ;
        }

        protected void Load ( LoadContent load )
        {
            Load( load , null ) ;
        }

        protected void Load ( LoadContentCallback callback )
        {
            Load( DoLoadContent , callback ) ;
        }

        /// <summary>
        /// Returns at once; IsLoaded or IsError changes later, when the loading thread reaches this
        /// action, or inline if the loading service has been disposed.
        /// </summary>
        protected void Load ( LoadContent load , LoadContentCallback callback )
        {
            Services.LoadingService.Enqueue( () => DoLoad( load , callback ) ) ;
        }

        /// <summary>
        /// Overrides must call this base, or DoUnloadContent and the content manager disposal are
        /// never queued.
        /// </summary>
        protected virtual void Unload ()
        {
            Services.LoadingService.Enqueue( () => DoUnload() ) ;
        }

        protected IGraphicsDeviceService GraphicsDeviceService
        {
            get
            {
                return Boost.Engine.Services.LoadingService.DoGetGraphicsDeviceService() ;
            }
        }

        protected GraphicsDevice GraphicsDevice
        {
            get
            {
                return GraphicsDeviceService.GraphicsDevice ;
            }
        }

        protected ContentManager ContentManager
        {
            get
            {
                if ( contentManager == null )
                {
                    contentManager = CreateContentManager() ;
                }

                return contentManager ;
            }
        }

        private string GetContentLocation ( string filename )
        {
            // One leading separator is removed so that Path.Combine does not treat the name as
            // rooted and drop Content; "/tex/a.png" becomes Content/tex/a.png. An empty name
            // throws here.
            if ( filename[0] == Path.DirectorySeparatorChar || filename[0] == Path.AltDirectorySeparatorChar )
            {
                filename = filename.Substring( 1 ) ;
            }

            return Path.Combine( "Content" , filename ) ;
        }

        protected internal Stream OpenFile ( string filename )
        {
            filename = GetContentLocation( filename ) ;

            return Microsoft.Xna.Framework.TitleContainer.OpenStream( filename ) ;
        }

        protected internal T LoadXnaContent<T> ( string filename )
        {
            filename = GetContentLocation( filename ) ;
            // ContentManager names assets without an extension, so Content/tex/a.png is loaded as
            // Content/tex/a.
            filename = Path.Combine( Path.GetDirectoryName( filename ) , Path.GetFileNameWithoutExtension( filename ) ) ;

            return ContentManager.Load<T>( filename ) ;
        }

        /// <summary>
        /// isLoaded is set only if load returns normally. The callback runs either way, and an
        /// exception it throws replaces any exception from load.
        /// </summary>
        private void DoLoad ( LoadContent load , LoadContentCallback callback )
        {
            try
            {
                load() ;
                isLoaded = true ;
            }
            catch (Exception e)
            {
                errorException = e ;
            }

            try
            {
                if ( callback != null )
                {
                    callback( this ) ;
                }
            }
            catch (Exception e)
            {
                errorException = e ;
            }
        }

        private void DoUnload ()
        {
            // Nothing is unloaded if loading failed, but the content manager is still disposed
            // with whatever it loaded before the failure.
            if ( isLoaded )
            {
                isLoaded = false ;

                DoUnloadContent() ;
            }

            SafeDispose.Dispose( ref contentManager ) ;
        }

        protected virtual void DoLoadContent ()
        {
        }

        protected virtual void DoUnloadContent ()
        {
        }

        protected ContentManager CreateContentManager ()
        {
            return new ContentManager( Boost.Engine.Services.LoadingService.DoGetServiceProvider() ) ;
        }
    }
}
