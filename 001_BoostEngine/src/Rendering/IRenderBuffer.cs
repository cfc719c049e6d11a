using System;
using Microsoft.Xna.Framework.Graphics;

namespace Boost.Engine.Rendering
{
    /// <summary>
    /// Implementations draw during the rendering phase, using the shared SpriteBatch reached
    /// through the service provider rather than one of their own.
    /// </summary>
    public interface IRenderBuffer
    {
        /// <summary>
        /// Each <see cref="IRenderBuffer"/> implementation will be called during 
        /// rendering phase. The implementator should setup all necessary graphics state and
        /// finally call SpriteBatch.Draw() to do the actual rendering at this point.
        /// </summary>
        /// <param name="services">Provides access to all engine services.</param>
        /// <remarks>Never create a <see cref="SpriteBatch"/> instance in your own code.
        /// Use the <see cref="IServiceProvider"/> to gain access to the one and
        /// only instance.</remarks>
        void Render(IServiceProvider services, GraphicsDevice graphics);
    }
}
