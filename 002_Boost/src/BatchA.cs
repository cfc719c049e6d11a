/*
 * Loads the interface's drawing resources into public fields: one interface effect with its
 * techniques and parameters, two textures, a shadowed font, a vertex buffer of screen quads, and a
 * brightness overlay made of a 1x1 texture, a multiplying blend state and a sprite batch. The
 * constructor creates the debug and font effects with this batch as their owner before calling
 * Load. DoLoadContent fills every field, and DoUnloadContent releases the same groups, so these
 * fields can only be used while the batch is loaded.
 */
using Boost.Engine.Font;
using Boost.Engine.Loading;
using Boost.Engine.Rendering;
using Boost.Engine.Lifetime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boost
{
    /// <summary>
    /// contains the shaders, textures, and fonts for the interface
    /// </summary>
    class BatchA : ContentBatch
    {
		/// <summary>
		/// Position-only vertex of two floats, 8 bytes, which matches the stride and the single
		/// Vector2 element declared in Vdecl.
		/// </summary>
		public struct Vertex
        {
			public Vector2 Position;

			public Vertex(float x, float y)
            {
				Position = new Vector2(x, y);
            }
			public Vertex(Vector2 position)
			{
				Position = position;
			}
        }
        public DebugEffect DebugEffect;
        public FontEffect FontEffect;

        public Effect InterfaceEffect;
        public EffectTechnique TechBackground, TechFadeout, TechHill, TechSilhouette, TechSprite, TechCloud, TechWhiteBg;
        public EffectParameter Texture, BackgroundOffset, BackgroundColors, FringeColor, FadeoutColor, Offset, TintColor;

        public Texture2D Background, Overlay;

        public TexFont Font30Shadow;

        public VertexDeclaration Vdecl;
        public VertexBuffer Vb;

        public Texture2D BrightnessTexture;
        public BlendState BrightnessBlend;
        public SpriteBatch BrightnessBatch;

        public BatchA()
        {
            // Both effects are loaded and unloaded through this batch's own DoLoadContent and
            // DoUnloadContent, so they are created here only once.
            DebugEffect = new DebugEffect(this);
			FontEffect = new FontEffect(this);

            Load();
        }

        protected override void DoLoadContent()
        {
            DebugEffect.DoLoadContent();
            FontEffect.DoLoadContent();

            InterfaceEffect = LoadXnaContent<Effect>("/interface/interfaceEffect.fx");

            Background = LoadXnaContent<Texture2D>("/interface/background.png");
            Overlay = LoadXnaContent<Texture2D>("/interface/overlay.png");

            // The font reads its description file through OpenFile and its page textures through
            // LoadXnaContent, so both loads go through this batch.
            Font30Shadow = TexFont.Open("/font/afflourish30shadow.texfont", OpenFile, LoadXnaContent<Texture2D>);

            // A stride of 8 covers exactly one Vector2 position at offset 0, and nothing else is
            // in a vertex.
            Vdecl = new VertexDeclaration(8, new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0));
            // There is room for 10 * 3 = 30 vertices, which is ten triangles. The data below fills
            // them as five quads of two triangles each, in 1280x720 coordinates: full screen at
            // vertex 0, the top band (y 0..192) at 6, the bottom band (y 528..720) at 12, the left
            // fringe (x 0..256, y 192..528) at 18 and the right fringe (x 1024..1280) at 24.
            Vb = new VertexBuffer(GraphicsDevice, Vdecl, 10 * 3, BufferUsage.WriteOnly);
            Vb.SetData(new Vertex[] {
				//full screen
				new Vertex(0, 0), new Vertex(0, 720), new Vertex(1280, 0),
				new Vertex(1280, 0), new Vertex(0, 720), new Vertex(1280, 720),
				//top band
				new Vertex(0, 0), new Vertex(0, 192), new Vertex(1280, 0),
				new Vertex(1280, 0), new Vertex(0, 192), new Vertex(1280, 192),
				//bottom band
				new Vertex(0, 528), new Vertex(0, 720), new Vertex(1280, 528),
				new Vertex(1280, 528), new Vertex(0, 720), new Vertex(1280, 720),
				//fringe lines to fill up space
				new Vertex(0, 192), new Vertex(0, 528), new Vertex(256, 192),
				new Vertex(256, 192), new Vertex(0, 528), new Vertex(256, 528),
				//second set
				new Vertex(1024, 192), new Vertex(1024, 528), new Vertex(1280, 192),
				new Vertex(1280, 192), new Vertex(1024, 528), new Vertex(1280, 528)
			});

            // Techniques and parameters are looked up once by name and kept in fields, so the
            // names here must match those in interfaceEffect.fx.
            TechBackground = InterfaceEffect.Techniques["Background"];
            TechFadeout = InterfaceEffect.Techniques["Fadeout"];
            TechHill = InterfaceEffect.Techniques["Hill"];
            TechSilhouette = InterfaceEffect.Techniques["Silhouette"];
            TechSprite = InterfaceEffect.Techniques["Sprite"];
			TechCloud = InterfaceEffect.Techniques["Cloud"];
			TechWhiteBg = InterfaceEffect.Techniques["WhiteBg"];

            Texture = InterfaceEffect.Parameters["Texture"];
			BackgroundOffset = InterfaceEffect.Parameters["BackgroundOffset"];
            BackgroundColors = InterfaceEffect.Parameters["BackgroundColors"];
            FringeColor = InterfaceEffect.Parameters["FringeColor"];
            FadeoutColor = InterfaceEffect.Parameters["FadeoutColor"];
			TintColor = InterfaceEffect.Parameters["TintColor"];
			Offset = InterfaceEffect.Parameters["Offset"];

            // Overlay, Viewport, BackgroundSize, FringeSize and FadeoutSize are set once at load
            // time and are not kept as fields. BackgroundSize comes from the loaded texture
            // itself, so a background image of a different size needs no change here.
            InterfaceEffect.Parameters["Overlay"].SetValue(Overlay);
			InterfaceEffect.Parameters["Viewport"].SetValue(new Vector2(GlobalConstants.TargetWidth, GlobalConstants.TargetHeight));
			InterfaceEffect.Parameters["BackgroundSize"].SetValue(new Vector2(Background.Width, Background.Height));

            InterfaceEffect.Parameters["FringeSize"].SetValue(new Vector2(95f, 160f));
            InterfaceEffect.Parameters["FadeoutSize"].SetValue(new Vector2(226f, 190f));

            // With a source blend of Zero and a destination blend of SourceColor, the result is
            // destination times source colour. Drawing this white pixel tinted therefore scales
            // the screen per channel: a 50% grey tint halves it, and white leaves it unchanged.
            BrightnessTexture = new Texture2D(GraphicsDevice, 1, 1);
			BrightnessTexture.SetData(new[] { Color.White });
			
            BrightnessBlend = new BlendState();
			BrightnessBlend.ColorSourceBlend = BrightnessBlend.AlphaSourceBlend = Blend.Zero;
			BrightnessBlend.ColorDestinationBlend = BrightnessBlend.AlphaDestinationBlend = Blend.SourceColor;

			BrightnessBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void DoUnloadContent()
        {
            DebugEffect.DoUnloadContent();
            FontEffect.DoUnloadContent();
			
            // The effect, its techniques and parameters, and the two LoadXnaContent textures are
            // only dropped here. The objects this class creates with new or opens itself are
            // passed to SafeDispose below.
            InterfaceEffect = null;
            TechBackground = TechFadeout = TechHill = TechSilhouette = TechSprite = TechCloud = TechWhiteBg = null;
            Texture = BackgroundOffset = BackgroundColors = FringeColor = FadeoutColor = Offset = TintColor = null;
            Background = null;
            Overlay = null;

            SafeDispose.Dispose(ref Font30Shadow);

            SafeDispose.Dispose(ref Vdecl);
            SafeDispose.Dispose(ref Vb);

            SafeDispose.Dispose(ref BrightnessTexture);
            SafeDispose.Dispose(ref BrightnessBlend);
            SafeDispose.Dispose(ref BrightnessBatch);
        }
    }
}
