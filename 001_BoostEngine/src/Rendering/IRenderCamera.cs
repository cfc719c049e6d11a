/*
 * Supplies the view and projection matrices that rendering reads from a camera.
 */
using Microsoft.Xna.Framework;

namespace Boost.Engine.Rendering
{
    public interface IRenderCamera
    {
        Matrix ViewMatrix { get; }
        Matrix ProjectionMatrix { get; }
    }
}
