/*
 * Draws a darkening overlay whose alpha depends on flicker, then a brightness-tinted sprite across
 * the whole screen. The static Render fills a pooled buffer from the rendering service and submits
 * it; the instance Render later draws with the captured BatchA and releases the reference taken
 * for it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Boost.Engine;

namespace Boost
{
    internal class RenderFadeout : IRenderBuffer
    {
        private BatchA batchA;
        private float flicker;
        private float brightness;

        public static void Render(float flicker, float brightness)
        {
            var rfo = Services.RenderingService.GetBuffer<RenderFadeout>();
            rfo.batchA = Globals.BatchA;
            rfo.flicker = flicker;
            rfo.brightness = brightness;
            // The reference added here is paired with the SafeRelease at the end of the instance
            // Render, which runs even when the batch is not loaded.
            SafeAddRef.AddRef(rfo.batchA);
            Services.RenderingService.Render(rfo);
        }

        public void Render(IServiceProvider services, GraphicsDevice graphics)
        {
            if ((batchA != null) && batchA.IsLoaded)
            {
                // The alpha runs from 144 at flicker 0 to 224 at flicker 1.
                batchA.FadeoutColor.SetValue(new Color(0, 0, 0, (int)(144f + flicker * 80f)).ToVector4());
                batchA.InterfaceEffect.CurrentTechnique = batchA.TechFadeout;
                batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                graphics.SetVertexBuffer(batchA.Vb);
                graphics.DrawPrimitives(PrimitiveType.TriangleList, 6, 8);
                graphics.SetVertexBuffer(null);

                batchA.BrightnessBatch.Begin(SpriteSortMode.Immediate, batchA.BrightnessBlend);
                batchA.BrightnessBatch.Draw(batchA.BrightnessTexture, new Rectangle(0, 0,
                    graphics.DisplayMode.Width, graphics.DisplayMode.Height),
                    new Color(brightness, brightness, brightness, 255f));
                batchA.BrightnessBatch.End();
            }
            SafeRelease.Release(ref batchA);
        }
    }
}
