/*
 * Exposes the engine's loading and rendering services as static fields that any code can read or
 * assign.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Boost.Engine.Loading;
using Boost.Engine.Rendering;

namespace Boost.Engine
{
    /// <summary>
    /// Accessor for all engine services.
    /// </summary>
    public static class Services
    {
        public static LoadingService LoadingService;
        public static RenderingService RenderingService;
    }
}
