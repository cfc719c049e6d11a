/*
 * Draws the layered menu background from a per-frame snapshot of colors, element fades and
 * offsets. Update replaces the whole snapshot. Render first draws a colored gradient pass from
 * batch A's vertex buffer. From batch B's buffer it then draws the hills, ground, flowers and
 * flourishes, and three clouds. A layer is skipped when the screen alpha, its color alpha or its
 * element fade leaves nothing to draw, and all shader settings go through batch A's effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Boost
{
    class ScreenBackground : Screen
    {
        public struct UpdateData
        {
            public InterfaceElementsAlpha Elements;
            public InterfaceColors Colors;

            public Vector2 BgOffset;
            public Vector2 CloudA;
            public Vector2 CloudB;
            public Vector2 CloudC;
        }

        UpdateData state;

        public void Update(UpdateData newData)
        {
            // The struct is copied whole, so later changes to the caller's value don't reach the
            // drawn state.
            state = newData;
        }

        /// <summary>
        /// Static scratch array reused for the three gradient colors and shared by every instance.
        /// </summary>
        static Vector4[] bgColors = new Vector4[3];

        public override void Render()
        {
            if (alpha <= 0)
                return;

            bool batchALoaded = batchA != null && batchA.IsLoaded;
            // Batch B layers also need batch A loaded, because they draw through batch A's effect
            // and parameters.
            bool batchBLoaded = batchA != null && batchB != null && batchA.IsLoaded && batchB.IsLoaded;

            if (batchALoaded && 
                (state.Colors.BgA.A > 0 || 
                state.Colors.BgB.A > 0 ||
                state.Colors.BgC.A > 0 ||
                state.Colors.Fringe.A > 0))
            {
                bgColors[0] = state.Colors.BgA.ToVector4();
                bgColors[1] = state.Colors.BgB.ToVector4();
                bgColors[2] = state.Colors.BgC.ToVector4();
                Vector4 fringeColor = state.Colors.Fringe.ToVector4();

                // bg colors
                {
                    // Scaling all four components by alpha fades color and opacity together; alpha
                    // 0.5 halves both.
                    bgColors[0] *= alpha;
                    bgColors[1] *= alpha;
                    bgColors[2] *= alpha;
                    fringeColor *= alpha;

                    batchA.Texture.SetValue(batchA.Background);
                    batchA.BackgroundOffset.SetValue(state.BgOffset);
                    batchA.BackgroundColors.SetValue(bgColors);
                    batchA.FringeColor.SetValue(fringeColor);
                    batchA.InterfaceEffect.CurrentTechnique = batchA.TechBackground;
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.SetVertexBuffer(batchA.Vb);
                    // Two triangles from the start of batch A's vertex buffer.
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
                    graphics.SetVertexBuffer(null);
                }
            }

            if (batchBLoaded)
            {
                graphics.SetVertexBuffer(batchB.Vb);

                if (state.Colors.Hill.A > 0 &&state.Elements.Ground > 0)
                {
                    // backwards hills
                    Vector4 hillColor = state.Colors.Hill.ToVector4();
                    hillColor *= state.Elements.Ground;
                    hillColor *= alpha;
                    batchA.Texture.SetValue(batchB.Hill);
                    batchA.TintColor.SetValue(hillColor);
                    batchA.InterfaceEffect.CurrentTechnique = batchA.TechHill;
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    // Hills use the first four triangles of batch B's buffer; ground, flourishes
                    // and clouds each use two triangles starting at vertices 12, 48 and 60.
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 0, 4);
                }

                if (state.Elements.Ground > 0)
                {
                    // ground
                    Vector4 black = new Vector4(0, 0, 0, 1);
                    // The tint fades by both the ground fade and the screen alpha: ground 0.5 and
                    // alpha 0.8 give (0, 0, 0, 0.4).
                    black *= state.Elements.Ground;
                    black *= alpha;
                    batchA.Texture.SetValue(batchB.Ground);
                    batchA.TintColor.SetValue(black);
                    batchA.InterfaceEffect.CurrentTechnique = batchA.TechSilhouette;
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 12, 2);
                }

                if (state.Elements.Flowers > 0)
                {
                    // The vertex buffer is unbound around the DrawQuad calls and rebound before
                    // the flourishes draw.
                    graphics.SetVertexBuffer(null);
                    // flowers
                    DrawQuad(90, 500, batchB.FlowersLeft, Color.Black * state.Elements.Flowers);
                    DrawQuad(920, 520, batchB.FlowersRight, Color.Black * state.Elements.Flowers);

                    graphics.SetVertexBuffer(batchB.Vb);

                    // flourishes
                    Vector4 black = new Vector4(0, 0, 0, 1);
                    black *= state.Elements.Flowers;
                    black *= alpha;
                    batchA.Texture.SetValue(batchB.Flourishes);
                    batchA.TintColor.SetValue(black);
                    batchA.InterfaceEffect.CurrentTechnique = batchA.TechSilhouette;
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 48, 2);
                }

                if (state.Colors.Cloud.A > 0 && state.Elements.Clouds > 0)
                {
                    // clouds
                    Vector4 cloudColor = state.Colors.Cloud.ToVector4();
                    cloudColor *= state.Elements.Clouds;
                    cloudColor *= alpha;
                    batchA.TintColor.SetValue(cloudColor);
                    batchA.InterfaceEffect.CurrentTechnique = batchA.TechCloud;

                    batchA.Texture.SetValue(batchB.CloudA);
                    batchA.Offset.SetValue(state.CloudA);
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    // All three clouds share the same two triangles and differ only in texture and
                    // Offset.
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 60, 2);

                    batchA.Texture.SetValue(batchB.CloudB);
                    batchA.Offset.SetValue(state.CloudB);
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 60, 2);

                    batchA.Texture.SetValue(batchB.CloudC);
                    batchA.Offset.SetValue(state.CloudC);
                    batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.DrawPrimitives(PrimitiveType.TriangleList, 60, 2);

                    // Resets Offset so later draws through the shared effect are not shifted by
                    // the last cloud's offset.
                    batchA.Offset.SetValue(Vector2.Zero);
                }

                // Leaves no vertex buffer bound when done.
                graphics.SetVertexBuffer(null);
            }
        }
    }
}
