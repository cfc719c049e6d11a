/*
 * Holds the font batches used to draw interface text and flushes all of them each frame.
 * DrawString queues text into a highlight or shadow batch chosen by size, aligned horizontally by
 * anchor, and Render draws every batch with a shared alpha. Load adopts two content batches once
 * each reports loaded, adding a reference that Dispose later releases, and builds the FontBatch
 * objects from them.
 */
using System;
using Boost.Engine.Font;
using Boost.Engine.Lifetime;
using Boost.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Boost
{
    class InterfaceService : IDisposable
    {
        BatchA batchA;
        BatchB batchB;

        // Shadow font sizes: 0 = 18, 1 = 22, 2 = 30, 3 = 36

        FontBatch[] fs;

        // Highlight font sizes: 0 = none, 1 = 22, 2 = 30

        FontBatch[] fh;


        static public void RegisterServices()
        {
            Services.RenderingService.AddService(typeof(InterfaceService), new InterfaceService());
        }


        public InterfaceService()
        {
            // Both arrays are indexed by FontSize, so any size without a loaded font stays null.
            fs = new FontBatch[(int)FontSize.Count];
            fh = new FontBatch[(int)FontSize.Count];
        }


        public void Dispose()
        {
            for (int i = 0; i < fs.Length; i++)
            {
                SafeDispose.Dispose(ref fs[i]);
            }

            for (int i = 0; i < fh.Length; i++)
            {
                SafeDispose.Dispose(ref fh[i]);
            }

            SafeRelease.Release(ref batchB);
            SafeRelease.Release(ref batchA);
        }


        /// <summary>
        /// Safe to call repeatedly: each content batch is adopted once, and only after it reports
        /// IsLoaded. The second batch's fonts also need the first batch's font effect, so they are
        /// built only once batchA is held.
        /// </summary>
        public void Load(GraphicsDevice graphics, BatchA bA, BatchB bB)
        {
            if (batchA == null && bA != null && bA.IsLoaded)
            {
                batchA = bA;
                SafeAddRef.AddRef(batchA);

                fs[2] = new FontBatch(graphics, batchA.FontEffect, batchA.Font30Shadow);
            }

            if (batchB == null && batchA != null && bB != null && bB.IsLoaded)
            {
                batchB = bB;
                SafeAddRef.AddRef(batchB);

                fs[0] = new FontBatch(graphics, batchA.FontEffect, batchB.Font18Shadow);
                fs[1] = new FontBatch(graphics, batchA.FontEffect, batchB.Font22Shadow);
                fh[1] = new FontBatch(graphics, batchA.FontEffect, batchB.Font22Hilight);
                fh[2] = new FontBatch(graphics, batchA.FontEffect, batchB.Font30Hilight);
                fs[3] = new FontBatch(graphics, batchA.FontEffect, batchB.Font36Shadow);
            }
        }


        public void Reset()
        {
            for (int i = 0; i < fs.Length; i++)
            {
                if (fs[i] != null)
                {
                    fs[i].Reset();
                }
            }

            for (int i = 0; i < fh.Length; i++)
            {
                if (fh[i] != null)
                {
                    fh[i].Reset();
                }
            }
        }


        public FontBatch GetShadowFontBatch(FontSize fontSize)
        {
            return fs[(int)fontSize];
        }


        public FontBatch GetHighlightFontBatch(FontSize fontSize)
        {
            // Falls back to the shadow batch when no highlight font exists for the size; both can
            // still be null before loading.
            return fh[(int)fontSize] ?? GetShadowFontBatch(fontSize);
        }


        public void DrawString(FontSize size, Anchor anchor, bool hilight, Color color, float x, float y, string s)
        {
            FontBatch fontBatch = null;
            if (hilight)
            {
                fontBatch = fh[(int)size];
            }
            
            if (!hilight || fontBatch == null)
            {
                fontBatch = fs[(int)size];
            }

            // Text requested before its font has loaded is dropped silently.
            if (fontBatch == null)
            {
                return;
            }

            // Measured at the origin, so rect.Left and rect.Right are offsets that the anchor
            // subtracts. For example, Middle with Left 0 and Right 100 draws at x - 50. Only x is
            // adjusted, and any other anchor draws nothing.
            Rectangle rect = fontBatch.MeasureString(0, 0, s);

            switch (anchor)
            {
                case Anchor.Middle:
                    fontBatch.DrawString((int)(x - ((rect.Left + rect.Right) * 0.5f)), (int)y, s, color);
                    break;

                case Anchor.Left:
                    fontBatch.DrawString((int)(x - rect.Left), (int)y, s, color);
                    break;

                case Anchor.Right:
                    fontBatch.DrawString((int)(x - rect.Right), (int)y, s, color);
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Highlight batches render after all the shadow batches.
        /// </summary>
        public void Render(float alpha)
        {
            for (int i = 0; i < fs.Length; i++)
            {
                if (fs[i] != null)
                {
                    fs[i].Render(alpha);
                }
            }

            for (int i = 0; i < fh.Length; i++)
            {
                if (fh[i] != null)
                {
                    fh[i].Render(alpha);
                }
            }
        }
    }
}
