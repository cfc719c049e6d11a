/*
 * Builds a per-frame 2D camera from a world position in meters and a zoom. It derives the visible
 * rectangle in meters, a title-safe sub-rectangle, an orthographic projection for world-space
 * drawing, and a matrix that maps pixel-space coordinates to the screen for sprite batches.
 * MakeCamera takes each instance from the rendering service and fills every property itself.
 * ToPixelSpace and PixelsPerMeter link meters to the pixel space that the batch matrix expects.
 */
using System;
using Boost.Engine.Calculate;
using Boost.Engine.Rendering;
using Boost.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Boost
{
    class Camera : IRenderCamera, IRenderBuffer
    {
        public Vector2 Position { get; private set; }
        public float Zoom { get; private set; }

        public RectangleF ClipRectangle { get; private set; }
        public RectangleF SafeRectangle { get; private set; }

        public Matrix ViewMatrix { get { return Matrix.Identity; } }
        public Matrix ProjectionMatrix { get; private set; }

        public Matrix PixelSpaceToSpriteBatchMatrix { get; private set; }

        /// <summary>
        /// At zoom 1 the view is 60 by 33.75 meters, a 16:9 ratio, so one meter scale serves both
        /// axes.
        /// </summary>
        public const float WidthInMeters = 60;
        public const float HeightInMeters = 33.75f;

        public const float HalfWidthInMeters = WidthInMeters / 2;
        public const float HalfHeightInMeters = HeightInMeters / 2;

        public const float PixelsPerMeter = GlobalConstants.TargetWidth / WidthInMeters;
        public const float MetersPerPixel = WidthInMeters / GlobalConstants.TargetWidth;


        public static Camera MakeCamera(Vector2 position, float zoom)
        {
            // Cameras come from the rendering service rather than from new, and every property is
            // overwritten below, so nothing from an earlier frame carries over.
            Camera camera = Services.RenderingService.GetBuffer<Camera>();

            camera.Position = position;
            camera.Zoom = zoom;

            // The four arguments are the left, top, right and bottom edges. Zoom scales the
            // half-extents, so a larger zoom shows more world: at position (0,0) and zoom 2 the
            // clip spans -60..60 by -33.75..33.75 meters.
            RectangleF clip = new RectangleF
            (
                position.X - HalfWidthInMeters * zoom,
                position.Y - HalfHeightInMeters * zoom,
                position.X + HalfWidthInMeters * zoom,
                position.Y + HalfHeightInMeters * zoom
            );

            camera.ClipRectangle = clip;
            
            VideoMode mode = Services.RenderingService.VideoMode;
            // Maps the title-safe area's pixel fractions onto the clip rectangle. For example, a
            // safe left edge at 5% of the mode width puts safe.Left at clip.Left + 0.05 *
            // clip.Width.
            RectangleF safe = new RectangleF
            (
                clip.Left + clip.Width * ((float)mode.TitleSafeArea.Left / (float)mode.Width),
                clip.Top + clip.Height * ((float)mode.TitleSafeArea.Top / (float)mode.Height),
                clip.Left + clip.Width * ((float)mode.TitleSafeArea.Right / (float)mode.Width),
                clip.Top + clip.Height * ((float)mode.TitleSafeArea.Bottom / (float)mode.Height)
            );

            camera.SafeRectangle = safe;

            Matrix projMatrix = new Matrix();

            // Orthographic mapping of the clip rectangle to -1..1, where x' = 2x/(R-L) +
            // (L+R)/(L-R). So x = L gives -1 and x = R gives 1, and likewise Top gives -1 and
            // Bottom gives 1.
            projMatrix.M11 = 2f / (clip.Right - clip.Left);
            projMatrix.M21 = 0;
            projMatrix.M31 = 0;
            projMatrix.M41 = (clip.Left + clip.Right) / (clip.Left - clip.Right);

            projMatrix.M12 = 0;
            projMatrix.M22 = 2f / (clip.Bottom - clip.Top);
            projMatrix.M32 = 0;
            projMatrix.M42 = (clip.Top + clip.Bottom) / (clip.Top - clip.Bottom);

            projMatrix.M13 = 0;
            projMatrix.M23 = 0;
            projMatrix.M33 = 1;
            projMatrix.M43 = 0;

            projMatrix.M14 = 0;
            projMatrix.M24 = 0;
            projMatrix.M34 = 0;
            projMatrix.M44 = 1;

            camera.ProjectionMatrix = projMatrix;

            RectangleF projRect = new RectangleF
            (
                clip.Left * PixelsPerMeter,
                clip.Top * PixelsPerMeter,
                clip.Right * PixelsPerMeter,
                clip.Bottom * PixelsPerMeter
            );

            Matrix batchMatrix = new Matrix();

            // Gives x' = Width * (x - Left) / (Right - Left), so Left maps to 0 and Right to
            // mode.Width. It also gives y' = Height * (Bottom - y) / (Bottom - Top), so Bottom
            // maps to 0 and Top to mode.Height, which reverses the y axis.
            batchMatrix.M11 = mode.Width / (projRect.Right - projRect.Left);
            batchMatrix.M21 = 0;
            batchMatrix.M31 = 0;
            batchMatrix.M41 = projRect.Left * mode.Width / (projRect.Left - projRect.Right);

            batchMatrix.M12 = 0;
            batchMatrix.M22 = mode.Height / (projRect.Top - projRect.Bottom);
            batchMatrix.M32 = 0;
            batchMatrix.M42 = projRect.Bottom * mode.Height / (projRect.Bottom - projRect.Top);

            batchMatrix.M13 = 0;
            batchMatrix.M23 = 0;
            batchMatrix.M33 = 1; 
            batchMatrix.M43 = 0;

            batchMatrix.M14 = 0;
            batchMatrix.M24 = 0;
            batchMatrix.M34 = 0;
            batchMatrix.M44 = 1;

            camera.PixelSpaceToSpriteBatchMatrix = batchMatrix;

            Vector2 projA = new Vector2(projRect.Left, projRect.Top);
            Vector2 projD = new Vector2(projRect.Right, projRect.Bottom);

            Vector2.Transform(projA, batchMatrix);
            Vector2.Transform(projD, batchMatrix);

            return camera;
        }


        /// <summary>
        /// Scales meters to pixel-space units without removing the camera offset;
        /// PixelSpaceToSpriteBatchMatrix then maps the result to the screen.
        /// </summary>
        public Vector2 ToPixelSpace(Vector2 position)
        {
            return position * PixelsPerMeter;
        }


        public void Render(IServiceProvider services, GraphicsDevice graphics)
        {
        }
    }
}
