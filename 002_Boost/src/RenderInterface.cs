/*
 * Hands interface drawing to the rendering service as a buffer. The static Render fills a service
 * buffer with the trial flag, the global batches and the background, screen and medal-screen
 * parameters. It takes a reference on each batch and then submits the buffer. When the service
 * calls the instance Render with a graphics device, it draws the background, then the screen, then
 * the medal screen, and releases the batch references.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Boost.Engine;

namespace Boost
{
    class RenderInterface : Boost.Engine.Rendering.IRenderBuffer
    {
        bool isTrialMode;
        BatchA batchA;
        BatchB batchB;
        BatchC batchC;

        ScreenBackground background;
        float bgAlpha;
        ScreenBackground.UpdateData bgUpdate;

        Screen screen;
        float alpha;
        int menuSelected;

        Screen medalScreen;
        float medalAlpha;

        public static void Render(ScreenBackground background, float bgAlpha, ScreenBackground.UpdateData bgUpdate,
             Screen screen, float alpha, int menuSelected, Screen medalScreen, float medalAlpha)
        {
            RenderInterface ib = Boost.Engine.Services.RenderingService.GetBuffer<RenderInterface>();
            ib.isTrialMode = XnaGamerServices.IsTrialMode;
            ib.batchA = Globals.BatchA;
            ib.batchB = Globals.BatchB;
            ib.batchC = Globals.BatchC;
            
            // Each AddRef here is paired with a Release at the end of the instance Render; the two
            // must stay balanced.
            Boost.Engine.Lifetime.SafeAddRef.AddRef(ib.batchA);
            Boost.Engine.Lifetime.SafeAddRef.AddRef(ib.batchB);
            Boost.Engine.Lifetime.SafeAddRef.AddRef(ib.batchC);

            ib.background = background;
            ib.bgAlpha = bgAlpha;
            ib.bgUpdate = bgUpdate;

            ib.screen = screen;
            ib.alpha = alpha;
            ib.menuSelected = menuSelected;

            ib.medalScreen = medalScreen;
            ib.medalAlpha = medalAlpha;

            Boost.Engine.Services.RenderingService.Render(ib);
        }        

        #region IRenderBuffer Members

        public void Render(IServiceProvider services, Microsoft.Xna.Framework.Graphics.GraphicsDevice graphics)
        {
            InterfaceService interfaceService = services.GetService<InterfaceService>();
            // Loads the interface service with batches A and B before any screen uses it.
            interfaceService.Load(graphics, batchA, batchB);

            if (background != null)
            {
                // The background is drawn first and outside the interface service's Reset and
                // Render pair.
                background.UpdateAlpha(bgAlpha);
                background.Update(bgUpdate);
                background.SetResources(isTrialMode, interfaceService, graphics, batchA, batchB, batchC);
                background.Render();
            }

            if (screen != null)
            {
                // The interface service is reset before each screen and rendered with that
                // screen's alpha after it; the medal screen repeats this and is drawn after the
                // main screen.
                interfaceService.Reset();

                screen.UpdateAlpha(alpha);
                screen.UpdateSelection(menuSelected);
                screen.SetResources(isTrialMode, interfaceService, graphics, batchA, batchB, batchC);
                screen.Render();

                interfaceService.Render(alpha);
            }

            if (medalScreen != null)
            {
                interfaceService.Reset();

                medalScreen.UpdateAlpha(medalAlpha);
                medalScreen.SetResources(isTrialMode, interfaceService, graphics, batchA, batchB, batchC);
                medalScreen.Render();

                interfaceService.Render(medalAlpha);
            }

            Boost.Engine.Lifetime.SafeRelease.Release(ref batchA);
            Boost.Engine.Lifetime.SafeRelease.Release(ref batchB);
            Boost.Engine.Lifetime.SafeRelease.Release(ref batchC);
        }

        #endregion
    }
}
