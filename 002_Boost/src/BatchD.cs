/*
 * Loads the shared level and background art: the level shader with cached technique and parameter
 * handles, preloaded artwork for five level files, and a render target sized to the game's target
 * resolution. The constructor takes a counted reference to the global BatchA before Load, because
 * DoLoadContent feeds BatchA's overlay into the shader, and DoUnloadContent gives that reference
 * back through SafeRelease.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine.Loading;
using Boost.Engine.Lifetime;

namespace Boost
{
    // Persistent wall/menu background art
    internal class BatchD : ContentBatch
    {
        public Effect           LevelEffect;
        public EffectTechnique  TechPolygon;
        public EffectTechnique  TechBackground;
        public EffectTechnique  TechSprite;
        public EffectParameter  CameraPosition;
        public EffectParameter  WorldViewProjection;
        public EffectParameter  Texture;
        public EffectParameter  Alpha;
        public EffectParameter  BackgroundColors;
        public EffectParameter  FringeColor;

        public ArtworkPreload   ArtworkPreload;

        public RenderTarget2D   RenderTarget;

        
        private BatchA batchA;
        
        public BatchD()
        {
            // This must be assigned before Load below, since DoLoadContent reads batchA.Overlay;
            // the AddRef here pairs with the SafeRelease in DoUnloadContent.
            batchA = Globals.BatchA;   // share texture load
            batchA.AddRef();

            // Created before Load because DoLoadContent queues levels on it and then loads them.
            ArtworkPreload = new ArtworkPreload(this);
            Load();
        }

        protected override void DoLoadContent()
        {
            LevelEffect = LoadXnaContent<Effect>("/level/levelEffect.fx");
            TechPolygon = LevelEffect.Techniques["Polygon"];
            TechBackground = LevelEffect.Techniques["Background"];
            TechSprite = LevelEffect.Techniques["Sprite"];
            CameraPosition = LevelEffect.Parameters["CameraPosition"];
            WorldViewProjection = LevelEffect.Parameters["WorldViewProjection"];
            Texture = LevelEffect.Parameters["Texture"];
            Alpha = LevelEffect.Parameters["Alpha"];
            BackgroundColors = LevelEffect.Parameters["BackgroundColors"];
            FringeColor = LevelEffect.Parameters["FringeColor"];

            // Overlay, Viewport and FringeSize are written once at load and get no cached field;
            // Viewport uses the same target size as RenderTarget below.
            LevelEffect.Parameters["Overlay"].SetValue(batchA.Overlay);
            LevelEffect.Parameters["Viewport"].SetValue(new Vector2(GlobalConstants.TargetWidth, GlobalConstants.TargetHeight));
            LevelEffect.Parameters["FringeSize"].SetValue(new Vector2(95, 160));

            // All level files are queued before the single DoLoadContent call, which is handed the
            // batch's file opener and texture loader to fetch their artwork.
            ArtworkPreload.AddLevel("/level/singleplayer.level");
            ArtworkPreload.AddLevel("/level/multiplayer.level");
            ArtworkPreload.AddLevel("/level/practicecube.level");
            ArtworkPreload.AddLevel("/level/trialmode.level");
            ArtworkPreload.AddLevel("/level/credits.level");
            ArtworkPreload.DoLoadContent(OpenFile, LoadXnaContent<Texture2D>);

            RenderTarget = new RenderTarget2D(GraphicsDevice, GlobalConstants.TargetWidth, GlobalConstants.TargetHeight, false, SurfaceFormat.Color, DepthFormat.Depth24); //PC1280x720
        }

        protected override void DoUnloadContent()
        {
            SafeRelease.Release(ref batchA);
            LevelEffect = null;
            TechPolygon = null;
            TechBackground = null;
            TechSprite = null;
            CameraPosition = null;
            WorldViewProjection = null;
            Texture = null;
            BackgroundColors = null;
            FringeColor = null;

            ArtworkPreload.DoUnloadContent();
            SafeDispose.Dispose(ref RenderTarget);
        }
    }
}
