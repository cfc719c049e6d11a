/*
 * Builds a kinematic physics body whose single loop fixture outlines a screen rectangle, clipped
 * to the title-safe area and converted from pixels to world meters, and destroys that body on
 * Dispose.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace Boost
{
    class CubeBorder : IDisposable
    {
        const float Restitution = 0.25f;

        World physics;
        Body body;
        Rectangle border;

        public CubeBorder(World w, Vector2 position, Rectangle b)
        {
            physics = w;
            border = b;
            border = Rectangle.Intersect(border, Boost.Engine.Services.RenderingService.VideoMode.TitleSafeArea);

            LoopShape loopShape = new LoopShape();
            // Pixel X maps to -HalfWidthInMeters + x * MetersPerPixel and pixel Y to
            // HalfHeightInMeters - y * MetersPerPixel, so the downward pixel axis becomes an
            // upward world axis; the corners run top-left, bottom-left, bottom-right, top-right.
            loopShape._vertices = new Vector2[4] {
                new Vector2(-Camera.HalfWidthInMeters + border.Left * Camera.MetersPerPixel, Camera.HalfHeightInMeters - border.Top * Camera.MetersPerPixel),
                new Vector2(-Camera.HalfWidthInMeters + border.Left * Camera.MetersPerPixel, Camera.HalfHeightInMeters - border.Bottom * Camera.MetersPerPixel),
                new Vector2(-Camera.HalfWidthInMeters + border.Right * Camera.MetersPerPixel, Camera.HalfHeightInMeters - border.Bottom * Camera.MetersPerPixel),
                new Vector2(-Camera.HalfWidthInMeters + border.Right * Camera.MetersPerPixel, Camera.HalfHeightInMeters - border.Top * Camera.MetersPerPixel) };
            loopShape._count = 4;
            BodyDef bd = new BodyDef();
            bd.type = BodyType.Kinematic;
            bd.position = position;
            bd.awake = false;
            body = physics.CreateBody(bd);
            FixtureDef fd = new FixtureDef();
            fd.shape = loopShape;
            fd.restitution = Restitution;
            // The fixture carries this object as user data and uses the ScreenBorder category for
            // collision filtering.
            fd.userData = this;
            fd.filterCategory = CollisionFilter.ScreenBorder;
            body.CreateFixture(fd);
        }

        #region IDisposable Members

        public void Dispose()
        {
            physics.DestroyBody(body);
            body = null;
        }

        #endregion
    }
}
