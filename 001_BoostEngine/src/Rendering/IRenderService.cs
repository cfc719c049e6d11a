using System;
using Microsoft.Xna.Framework.Graphics;

namespace Boost.Engine.Rendering
{
    /// <summary>
    /// Represents a RenderingService that resolved all dependencies (SpriteBatch etc.) and is ready to use.
    /// </summary>
    public interface IRenderService
    {
        /// <summary>
        /// Hands the service the provider and graphics device it needs before it is used.
        /// </summary>
        void Attach(IServiceProvider services, GraphicsDevice graphics);
    }
}
