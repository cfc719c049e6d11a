/*
 * Loads a shared set of bitmap fonts, interface textures and a static vertex buffer of
 * screen-space quads, and releases them again on unload. DoLoadContent first loads the fonts and
 * textures. It then uses the sizes of several loaded textures to lay out thirteen six-vertex quads
 * in one array, copied into the buffer in a single SetData call. SetVertices and SetVerticesFlip
 * each write one quad, and the Vertex struct gives the 16-byte layout that Vdecl describes. Other
 * code draws a quad by binding Vb and starting at that quad's slot index times six.
 */
using Boost.Engine.Font;
using Boost.Engine.Lifetime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boost.Engine.Loading;

namespace Boost
{
    internal class BatchB : ContentBatch
    {
        public TexFont Font18Shadow;
        public TexFont Font22Shadow;
        public TexFont Font22Hilight;
        public TexFont Font30Hilight;
        public TexFont Font36Shadow;

        public Texture2D Selection;
        public Texture2D Hill;
        public Texture2D Logo;
        public Texture2D Ground;
        public Texture2D FlowersLeft;
        public Texture2D FlowersRight;
        public Texture2D Flourishes;
        public Texture2D CloudA;
        public Texture2D CloudB;
        public Texture2D CloudC;
        public Texture2D Controls;

        /// <summary>
        /// Vdecl and Vb are created in DoLoadContent instead of being loaded, and DoUnloadContent
        /// disposes them; Vb holds 13 quads of 6 vertices, 78 in all.
        /// </summary>
        public VertexDeclaration Vdecl;
        public VertexBuffer Vb;

        public Texture2D ButtonA;
        public Texture2D ButtonB;
        public Texture2D ButtonX;
        public Texture2D ButtonY;
        public Texture2D ArrowLeft;
        public Texture2D ArrowRight;

        public Texture2D WhiteBase;
        public Texture2D MedalAwardBg;

        public Texture2D StatBar;
        /// <summary>
        /// One texture per entry of Medal.Medals, in the same order, so an index into Medal.Medals
        /// also indexes this array.
        /// </summary>
        public Texture2D[] MedalIcons;
        public Texture2D MedalIconLocked;
        public Texture2D MedalIconBack;
        public Texture2D MedalIconSelectedBack;

        public Texture2D OptionsMinus;
        public Texture2D OptionsPlus;

        public Texture2D OptionsSliderBack;
        public Texture2D OptionsSliderFull;
        public Texture2D OptionsSliderFullSel;
        public Texture2D OptionsSliderEnd;
        public Texture2D OptionsSliderEndSel;

        public Texture2D Checkpoint;
        public Texture2D CreditsLogo;

        /// <summary>
        /// Loading starts as soon as the batch is constructed, through the inherited Load.
        /// </summary>
        public BatchB() { Load(); }

        protected override void DoLoadContent()
        {
            // Each font is opened from its .texfont path, with the inherited OpenFile and
            // LoadXnaContent helpers passed in as delegates.
            Font18Shadow = TexFont.Open("/font/afflourish18shadow.texfont", OpenFile, LoadXnaContent<Texture2D>);
            Font22Shadow = TexFont.Open("/font/afflourish22shadow.texfont", OpenFile, LoadXnaContent<Texture2D>);
            Font22Hilight = TexFont.Open("/font/afflourish22hilight.texfont", OpenFile, LoadXnaContent<Texture2D>);
            Font30Hilight = TexFont.Open("/font/afflourish30hilight.texfont", OpenFile, LoadXnaContent<Texture2D>);
            Font36Shadow = TexFont.Open("/font/afflourish36shadow.texfont", OpenFile, LoadXnaContent<Texture2D>);

            Selection = LoadXnaContent<Texture2D>("/interface/selection.png");
            Hill = LoadXnaContent<Texture2D>("/interface/hill.png");
            Logo = LoadXnaContent<Texture2D>("/interface/logo.png");
            Ground = LoadXnaContent<Texture2D>("/interface/ground.png");
            FlowersLeft = LoadXnaContent<Texture2D>("/interface/Flowers_Left.png");
            FlowersRight = LoadXnaContent<Texture2D>("/interface/Flowers_Right.png");
            Flourishes = LoadXnaContent<Texture2D>("/interface/flourishes.png");
            CloudA = LoadXnaContent<Texture2D>("/interface/clouda.png");
            CloudB = LoadXnaContent<Texture2D>("/interface/cloudb.png");
            CloudC = LoadXnaContent<Texture2D>("/interface/cloudc.png");
            Controls = LoadXnaContent<Texture2D>("/interface/controls.png");

            ButtonA = LoadXnaContent<Texture2D>("/interface/IconButton_A.png");
            ButtonB = LoadXnaContent<Texture2D>("/interface/IconButton_B.png");
            ButtonX = LoadXnaContent<Texture2D>("/interface/IconButton_X.png");
            ButtonY = LoadXnaContent<Texture2D>("/interface/IconButton_Y.png");
            ArrowLeft = LoadXnaContent<Texture2D>("/interface/Arrow_Left.png");
            ArrowRight = LoadXnaContent<Texture2D>("/interface/Arrow_Right.png");

            WhiteBase = LoadXnaContent<Texture2D>("/interface/white_base.png");
            MedalAwardBg = LoadXnaContent<Texture2D>("/interface/medal_background.png");

            StatBar = LoadXnaContent<Texture2D>("/interface/StatBar.png");
            // The array is sized from Medal.Medals at load time, and each icon comes from that
            // medal's own TexturePath.
            MedalIcons = new Texture2D[Medal.Medals.Length];
            for (int i = 0; i < Medal.Medals.Length; ++i) MedalIcons[i] = LoadXnaContent<Texture2D>(Medal.Medals[i].TexturePath);
            MedalIconLocked = LoadXnaContent<Texture2D>("/interface/IconMedal_Locked.png");
            MedalIconBack = LoadXnaContent<Texture2D>("/interface/MedalIcon_BG.png");
            MedalIconSelectedBack = LoadXnaContent<Texture2D>("/interface/Selected_MedalIcon_BG.png");

            OptionsMinus = LoadXnaContent<Texture2D>("/interface/Image_Minus.png");
            OptionsPlus = LoadXnaContent<Texture2D>("/interface/Image_Plus.png");
            OptionsSliderBack = LoadXnaContent<Texture2D>("/interface/SliderBar_Empty.png");
            OptionsSliderFull = LoadXnaContent<Texture2D>("/interface/SliderBar_Full.png");
            OptionsSliderFullSel = LoadXnaContent<Texture2D>("/interface/SliderBar_FullSelected.png");
            OptionsSliderEnd = LoadXnaContent<Texture2D>("/interface/SliderBar_End.png");
            OptionsSliderEndSel = LoadXnaContent<Texture2D>("/interface/SliderBar_EndSelected.png");

            Checkpoint = LoadXnaContent<Texture2D>("/level/silhouettes/HUD_CheckPoint_horizontal.png");
            CreditsLogo = LoadXnaContent<Texture2D>("/interface/OTO_Logo_1_black.png");

            // Stride is 16 bytes: a Vector2 position at byte 0 and a Vector2 texture coordinate at
            // byte 8, matching the field order of the Vertex struct below.
            Vdecl = new VertexDeclaration(16,
                new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.Position, 0),
                new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

            // Sized for 13 quads; each quad is two triangles with unshared vertices, so it takes 6
            // vertices.
            Vb = new VertexBuffer(GraphicsDevice, Vdecl, 6 * 13, BufferUsage.WriteOnly);
            Vertex[] vdata = new Vertex[6 * 13];

            // Slot n starts at vertex n * 6. Slot 0 spans x from 782 to 1280 (782 + 498) and y
            // from 440 to 720 (440 + 280).
            SetVertices(vdata, 0 * 6, 782f, 440f, 498f, 280f);
            SetVertices(vdata, 1 * 6, 60f, 460f, 675, 260);
            // Slots 2 and 8 to 11 take their size from textures loaded above, so those texture
            // loads must stay before this layout step.
            SetVertices(vdata, 2 * 6, 0f, 522f, Ground.Width, Ground.Height);
            SetVertices(vdata, 3 * 6, 90f, 500f, 124f, 131f);
            // Slots 4 and 5 use the mirrored variant, so the same 124 by 131 area shows its
            // texture flipped left to right.
            SetVerticesFlip(vdata, 4 * 6, 195f, 535f, 124f, 131f);
            SetVerticesFlip(vdata, 5 * 6, 890f, 560f, 124f, 131f);
            SetVertices(vdata, 6 * 6, 920f, 520f, 124f, 131f);
            SetVertices(vdata, 7 * 6, 975f, 565f, 124f, 131f);

            SetVertices(vdata, 8 * 6, 665f, 400f, Flourishes.Width, Flourishes.Height);
            SetVertices(vdata, 9 * 6, 371f, 100f, Logo.Width, Logo.Height);
            SetVertices(vdata, 10 * 6, 0f, 0f, CloudA.Width, CloudA.Height);
            SetVertices(vdata, 11 * 6, 630f, 185, Controls.Width, Controls.Height);
            // Slot 12 covers the whole target area from the origin; the game-over credits screen
            // draws it as its full-screen backdrop.
            SetVertices(vdata, 12 * 6, 0, 0, GlobalConstants.TargetWidth, GlobalConstants.TargetHeight);

            // All 78 vertices are uploaded in one call after every slot has been filled.
            Vb.SetData(vdata);
        }

        /// <summary>
        /// Writes one axis-aligned quad as two triangles: top-left, bottom-left, top-right, then
        /// top-right, bottom-left, bottom-right. The u coordinate runs 0 to 1 from left to right,
        /// and v runs 0 to 1 from top to bottom. Positions are stored exactly as passed, with no
        /// scaling.
        /// </summary>
        private void SetVertices(Vertex[] vdata, int offset, float x, float y, float width, float height)
        {
            vdata[offset + 0] = new Vertex(x, y, 0f, 0f);
            vdata[offset + 1] = new Vertex(x, y + height, 0f, 1f);
            vdata[offset + 2] = new Vertex(x + width, y, 1f, 0f);

            vdata[offset + 3] = new Vertex(x + width, y, 1f, 0f);
            vdata[offset + 4] = new Vertex(x, y + height, 0f, 1f);
            vdata[offset + 5] = new Vertex(x + width, y + height, 1f, 1f);
        }

        /// <summary>
        /// Uses the same triangles as SetVertices, but u is 1 on the left edge and 0 on the right,
        /// which mirrors the texture horizontally; v is unchanged.
        /// </summary>
        private void SetVerticesFlip(Vertex[] vdata, int offset, float x, float y, float width, float height)
        {
            vdata[offset + 0] = new Vertex(x, y, 1f, 0f);
            vdata[offset + 1] = new Vertex(x, y + height, 1f, 1f);
            vdata[offset + 2] = new Vertex(x + width, y, 0f, 0f);

            vdata[offset + 3] = new Vertex(x + width, y, 0f, 0f);
            vdata[offset + 4] = new Vertex(x, y + height, 1f, 1f);
            vdata[offset + 5] = new Vertex(x + width, y + height, 0f, 1f);
        }

        /// <summary>
        /// Fonts, the vertex declaration and the vertex buffer go through SafeDispose by ref; the
        /// textures loaded with LoadXnaContent are only set to null here.
        /// </summary>
        protected override void DoUnloadContent()
        {
            SafeDispose.Dispose(ref Font18Shadow);
            SafeDispose.Dispose(ref Font22Shadow);
            SafeDispose.Dispose(ref Font22Hilight);
            SafeDispose.Dispose(ref Font30Hilight);
            SafeDispose.Dispose(ref Font36Shadow);

            Selection = null;
            Hill = null;
            Logo = null;
            Ground = null;
            FlowersLeft = null;
            FlowersRight = null;
            Flourishes = null;
            CloudA = null;
            CloudB = null;
            CloudC = null;
            Controls = null;
            ButtonA = null;
            ButtonB = null;
            ButtonX = null;
            ButtonY = null;
            ArrowLeft = null;
            ArrowRight = null;

            WhiteBase = null;
            StatBar = null;
            MedalIcons = null;
            MedalIconLocked = null;

            OptionsMinus = null;
            OptionsPlus = null;
            OptionsSliderBack = null;
            OptionsSliderFull = null;
            OptionsSliderFullSel = null;
            OptionsSliderEnd = null;
            OptionsSliderEndSel = null;

            Checkpoint = null;
            CreditsLogo = null;

            SafeDispose.Dispose(ref Vdecl);
            SafeDispose.Dispose(ref Vb);
        }

        /// <summary>
        /// Matches Vdecl: Position fills bytes 0 to 7 and TexCoord fills bytes 8 to 15, so both
        /// fields must keep this order and type for SetData to line up.
        /// </summary>
        public struct Vertex
        {
            public Vector2 Position;
            public Vector2 TexCoord;

            public Vertex(float x, float y, float u, float v)
            {
                Position = new Vector2(x, y);
                TexCoord = new Vector2(u, v);
            }

            public Vertex(Vector2 position, Vector2 texCoord)
            {
                Position = position;
                TexCoord = texCoord;
            }
        }
    }
}
