/*
 * Draws the end-of-game credits: a black full-screen backdrop, a logo and centred lines of text.
 * Each of the three is faded by its own alpha, which the credits state pushes in through Update
 * and Render reads back.
 */
using Boost.Engine.Font;
using Microsoft.Xna.Framework;

namespace Boost
{
    internal class ScreenGameOverCredits : Screen
    {
        /// <summary>
        /// Guards the three alpha fields so that Render always sees a set written by a single
        /// Update call, even if the two run on different threads.
        /// </summary>
        private object alphaLock;
        private float alphaBg;
        private float alphaLogo;
        private float alphaText;

        public override int MenuOptionCount { get { return 1; } }

        public ScreenGameOverCredits()
        { alphaLock = new object(); }

        public void Update(float bg, float logo, float text)
        {
            lock (alphaLock)
            {
                alphaBg = bg;
                alphaLogo = logo;
                alphaText = text;
            }
        }

        public override void Render()
        {
            // Local copies are taken under the lock, so the drawing below runs without holding it.
            float alphaBg, alphaLogo, alphaText;
            lock (alphaLock)
            {
                alphaBg = this.alphaBg;
                alphaLogo = this.alphaLogo;
                alphaText = this.alphaText;
            }

            // The backdrop is the full-screen quad in slot 12 of batchB.Vb, vertices 72 to 77
            // drawn as two triangles. It is tinted black and scaled by both the inherited alpha
            // and alphaBg.
            batchA.TintColor.SetValue((Color.Black * alpha * alphaBg).ToVector4());
            batchA.InterfaceEffect.CurrentTechnique = batchA.TechWhiteBg;
            batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
            graphics.SetVertexBuffer(batchB.Vb);
            graphics.DrawPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 12 * 6, 2);
            graphics.SetVertexBuffer(null);

            DrawQuad(340, 160, batchB.CreditsLogo, Color.White * alphaLogo);
            Color textColor = Color.WhiteSmoke * alphaText;

            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 150, "special thanks to:");
            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 190, "box2d.xna");
            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 230, "mercury particle engine");

            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 350, "oto (orthographic traversal orb)");
            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 390, "was created with xna 4");

            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 510, "oto (orthographic traversal orb)");
            DrawString(FontSize.Font30, Anchor.Middle, false, textColor, 640, 550, "is licensed by placeholder games 2011");
        }
    }
}
