/*
 * Submits particle work to the rendering service. The static Render records the camera and frame
 * time in a service buffer and takes a reference on the global BatchC. The instance Render later
 * advances and draws the particle service with that camera's pixel-to-sprite-batch matrix, then
 * releases the reference.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine;

namespace Boost
{
    class RenderParticles : Boost.Engine.Rendering.IRenderBuffer
    {
        BatchC batchC;
        Camera camera;
        double time;

        public static void Render(Camera camera, double time)
        {
            RenderParticles r = Boost.Engine.Services.RenderingService.GetBuffer<RenderParticles>();
            r.batchC = Globals.BatchC;
            r.camera = camera;
            r.time = time;

            Boost.Engine.Lifetime.SafeAddRef.AddRef(r.batchC);

            Boost.Engine.Services.RenderingService.Render(r);
        }

        #region IRenderBuffer Members

        public void Render(IServiceProvider services, GraphicsDevice graphics)
        {
            ParticleService particleService = services.GetService<ParticleService>();
            particleService.Update(batchC, time);
            particleService.Render(camera.PixelSpaceToSpriteBatchMatrix);
            Boost.Engine.Lifetime.SafeRelease.Release(ref batchC);            
        }

        #endregion
    }
}
