/*
 * Provides the shared base for interface screens. A subclass implements Render and overrides the
 * virtual properties to describe its background, menu size and overlay, while this class supplies
 * the drawing helpers. Those helpers use the effects, buffers and graphics device passed in
 * through SetResources, so SetResources has to run before any helper is called. UpdateSelection
 * and UpdateAlpha push in the highlighted menu option and the fade level from outside, and the
 * quad and avatar helpers multiply their tint by that alpha. Sprites are drawn as two-triangle
 * quads through BatchA's interface effect, and avatars through BatchC's gameplay effect using the
 * camera's view and projection matrices.
 */
#region Using Statements
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Boost
{
    /// <summary>
    /// A class to separate interface screen.
    /// </summary>
    abstract class Screen
    {
        #region Fields
        /// <summary>
        /// Scratch vertex arrays shared by every Screen instance. Each quad draw overwrites all six
        /// entries before drawing, so no array is allocated per call.
        /// </summary>
        static BatchB.Vertex[] verticesB = new BatchB.Vertex[6];
        static BatchC.Vertex[] verticesC = new BatchC.Vertex[6];

        /// <summary>
        /// Index of the highlighted menu option, set through UpdateSelection; subclasses compare it
        /// against an item's index while rendering.
        /// </summary>
        protected int selection;
        /// <summary>
        /// Fade factor set through UpdateAlpha. It scales every component of the quad tints, so 0.5
        /// halves both colour and opacity.
        /// </summary>
        protected float alpha;

        /// <summary>
        /// If still null when DrawAvatar runs, it is created there through Camera.MakeCamera.
        /// </summary>
        protected Camera camera;

        protected bool isTrialMode;
        protected InterfaceService interfaceService;
        protected GraphicsDevice graphics;
        protected BatchA batchA;
        protected BatchB batchB;
        protected BatchC batchC;
        #endregion
        #region Abstract Methods
        public abstract void Render();
        #endregion
        #region Other Methods
        public virtual bool HasBackground { get { return false; } }
        #endregion
        #region Other Methods
        public virtual InterfaceElements BackgroundElements { get { return InterfaceElements.None; } }
        #endregion
        #region Other Methods
        public virtual InterfaceColors BackgroundColors { get { return InterfaceColors.Red; } }
        #endregion
        #region Other Methods
        public virtual bool OverlaysGameplay { get { return false; } }
        #endregion
        #region Other Methods
        /// <summary>
        /// Zero by default; a screen with a menu returns the number of selectable options.
        /// </summary>
        public virtual int MenuOptionCount { get { return 0; } }
        #endregion
        #region Other Methods
       public virtual object GetMenuToken()
       {
           // By default, return the declaring type.
           return GetType();
       }
        #endregion
        #region Other Methods
        /// <summary>
        /// Update the selection.
        /// </summary>
        public void UpdateSelection(int newSelection)
        {
            selection = newSelection;
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Update the alpha.
        /// </summary>
        public void UpdateAlpha(float newAlpha)
        {
            alpha = newAlpha;
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Set screen resources.
        /// </summary>
        public void SetResources(bool itm, InterfaceService sv, GraphicsDevice gd, BatchA bA, BatchB bB, BatchC bC)
        {
            // Update resources.
            isTrialMode = itm;
            // Every helper below reads these references, so this call must come before the first
            // Render. batchC alone may be null, because DrawAvatar skips drawing in that case.
            interfaceService = sv;
            graphics = gd;
            batchA = bA;
            batchB = bB;
            batchC = bC;
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// A function to specify an overlay screen to draw after Render.
        /// </summary>
        public virtual Screen GetPostScreen()
        {
            return null;
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draws t at its native pixel size, with the texture's top-left corner (uv 0, 0) at (x,
        /// y).
        /// </summary>
        protected void DrawQuad(float x, float y, Texture2D t, Color tint)
        {
            DrawQuad(x, y, 1, 1, t, tint);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Scales the quad by xscale and yscale, so a 64×32 texture at scales 2 and 1 covers 128×32
        /// pixels.
        /// </summary>
        protected void DrawQuad(float x, float y, float xscale, float yscale, Texture2D t, Color tint)
        {
            // Setup shader parameters.
            batchA.Texture.SetValue(t);
            // The whole vector is multiplied, not just W, so RGB fades along with opacity: white
            // at alpha 0.5 becomes (0.5, 0.5, 0.5, 0.5).
            batchA.TintColor.SetValue(tint.ToVector4() * alpha);

            // Select technique.
            batchA.InterfaceEffect.CurrentTechnique = batchA.TechSprite;
            // The texture and tint are set before Apply, because Apply commits the effect's
            // current parameter values for the draw that follows.
            batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();

            // Setup vertices.
            verticesB[0] = new BatchB.Vertex(x, y, 0, 0);
            // The two triangles share the corners (x+w, y) and (x, y+h): top-left, bottom-left,
            // top-right, then top-right, bottom-left, bottom-right. The uv range 0 to 1 covers the
            // whole texture.
            verticesB[1] = new BatchB.Vertex(x, y + t.Height * yscale, 0, 1);
            verticesB[2] = new BatchB.Vertex(x + t.Width * xscale, y, 1, 0);
            verticesB[3] = verticesB[2];
            verticesB[4] = verticesB[1];
            verticesB[5] = new BatchB.Vertex(x + t.Width * xscale, y + t.Height * yscale, 1, 1);

            // Draw primitive.
            graphics.DrawUserPrimitives(PrimitiveType.TriangleList, verticesB, 0, 2, batchB.Vdecl);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Same as the unscaled DrawQuad, but the u coordinates are swapped, so the texture appears
        /// mirrored left to right.
        /// </summary>
        protected void DrawQuadFlip(float x, float y, Texture2D t, Color tint)
        {
            // Setup shader parameters.
            batchA.Texture.SetValue(t);
            batchA.TintColor.SetValue(tint.ToVector4() * alpha);

            // Select technique.
            batchA.InterfaceEffect.CurrentTechnique = batchA.TechSprite;
            batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();

            // Setup vertices.
            verticesB[0] = new BatchB.Vertex(x, y, 1, 0);
            verticesB[1] = new BatchB.Vertex(x, y + t.Height, 1, 1);
            verticesB[2] = new BatchB.Vertex(x + t.Width, y, 0, 0);
            verticesB[3] = verticesB[2];
            verticesB[4] = verticesB[1];
            verticesB[5] = new BatchB.Vertex(x + t.Width, y + t.Height, 0, 1);

            // Draw primitive.
            graphics.DrawUserPrimitives(PrimitiveType.TriangleList, verticesB, 0, 2, batchB.Vdecl);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draws only the vertical strip of t between fractions tmin and tmax of its width, left in
        /// place. For a 200-pixel texture at x = 100 with tmin 0.25 and tmax 0.75, the quad spans x
        /// 150 to 250 with u 0.25 to 0.75.
        /// </summary>
        protected void DrawQuadPortion(float x, float y, float tmin, float tmax, Texture2D t, Color tint)
        {
            // Setup shader parameters.
            batchA.Texture.SetValue(t);
            batchA.TintColor.SetValue(tint.ToVector4() * alpha);

            // Select technique.
            batchA.InterfaceEffect.CurrentTechnique = batchA.TechSprite;
            batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();

            // Setup vertices.
            float tminx = x + t.Width * tmin;
            float tmaxx = x + t.Width * tmax;
            verticesB[0] = new BatchB.Vertex(tminx, y, tmin, 0);
            verticesB[1] = new BatchB.Vertex(tminx, y + t.Height, tmin, 1);
            verticesB[2] = new BatchB.Vertex(tmaxx, y, tmax, 0);
            verticesB[3] = verticesB[2];
            verticesB[4] = verticesB[1];
            verticesB[5] = new BatchB.Vertex(tmaxx, y + t.Height, tmax, 1);

            // Draw primitive.
            graphics.DrawUserPrimitives(PrimitiveType.TriangleList, verticesB, 0, 2, batchB.Vdecl);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// The shorter DrawString overloads fill in defaults (middle anchor, no highlight, black,
        /// optionally scaled by an alpha). They all end in the full overload, which forwards to the
        /// interface service.
        /// </summary>
        protected void DrawString(FontSize size, float x, float y, string s)
        {
            DrawString(size, Anchor.Middle, false, Color.Black, x, y, s);
        }
        #endregion
        #region Other Methods
        protected void DrawString(FontSize size, float x, float y, string s, float alpha)
        {
            DrawString(size, Anchor.Middle, false, Color.Black * alpha, x, y, s);
        }
        #endregion
        #region Other Methods
        protected void DrawString(FontSize size, Anchor anchor, float x, float y, string s)
        {
            DrawString(size, anchor, false, Color.Black, x, y, s);
        }
        #endregion
        #region Other Methods
        protected void DrawString(FontSize size, Anchor anchor, float x, float y, string s, float alpha)
        {
            DrawString(size, anchor, false, Color.Black * alpha, x, y, s);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// A highlighted string is drawn white, otherwise black.
        /// </summary>
        protected void DrawString(FontSize size, Anchor anchor, bool hilight, float x, float y, string s)
        {
            DrawString(size, anchor, hilight, hilight ? Color.White : Color.Black, x, y, s);
        }
        #endregion
        #region Other Methods
        protected void DrawString(FontSize size, Anchor anchor, bool hilight, Color color, float x, float y, string text)
        {
            interfaceService.DrawString(size, anchor, hilight, color, x, y, text);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draw the translucent white background quad.
        /// </summary>
        protected void DrawWhiteBg()
        {
            // The grey tint is 0.55 in every channel and is scaled by the screen alpha, like the
            // quad tints.
            Vector4 tintVector = new Vector4(0.55f, 0.55f, 0.55f, 0.55f);
            tintVector *= alpha;

            batchA.TintColor.SetValue(tintVector);
            batchA.InterfaceEffect.CurrentTechnique = batchA.TechWhiteBg;
            batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();
            // This quad comes from the prebuilt vertex buffer rather than the scratch array, and
            // its two triangles read vertices 72 to 77. The buffer is unbound afterwards, so later
            // user-primitive draws run with no vertex buffer set.
            graphics.SetVertexBuffer(batchB.Vb);
            graphics.DrawPrimitives(PrimitiveType.TriangleList, 72, 2);
            graphics.SetVertexBuffer(null);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draw the Boost logo with the current alpha.
        /// </summary>
        protected void DrawLogo()
        {
            Vector4 tintVector = new Vector4(1, 1, 1, 1);
            tintVector *= alpha;

            // Setup shader parameters.
            batchA.Texture.SetValue(batchB.Logo);
            batchA.TintColor.SetValue(tintVector);

            // Select technique.
            batchA.InterfaceEffect.CurrentTechnique = batchA.TechSprite;
            batchA.InterfaceEffect.CurrentTechnique.Passes[0].Apply();

            // Draw primitive.
            graphics.SetVertexBuffer(batchB.Vb);
            // The logo quad is vertices 54 to 59 of the same buffer.
            graphics.DrawPrimitives(PrimitiveType.TriangleList, 54, 2);
            graphics.SetVertexBuffer(null);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draw the Xbox 360 controller for help screen.
        /// </summary>
        protected void DrawController(float controllerAlpha)
        {
            // Default position of the controller picture on the help screen.
            DrawController(controllerAlpha, 630, 185);
        }
        #endregion
        #region Other Methods
        protected void DrawController(float controllerAlpha, float x, float y)
        {
            Vector4 tintVector = new Vector4(1, 1, 1, 1);
            tintVector *= controllerAlpha;
            tintVector *= alpha;

            // Setup shader parameters.
            DrawQuad(x, y, batchB.Controls, new Color(tintVector));

            // Tint color.
            Color tintColor = new Color(0, 0, 0, controllerAlpha);
            // Labels are placed relative to (x, y), so moving the picture moves every label with
            // it. Left-anchored labels start at their point and right-anchored ones end at it; the
            // text colour is black with opacity controllerAlpha.
            DrawString(FontSize.Font30, Anchor.Left, false, tintColor, 370 + x, 10 + y, "fire");
            DrawString(FontSize.Font30, Anchor.Left, false, tintColor, 410 + x, 110 + y, "target");
            DrawString(FontSize.Font30, Anchor.Left, false, tintColor, 230 + x, 305 + y, "boost");

            DrawString(FontSize.Font30, Anchor.Right, false, tintColor, 65 + x, 0 + y, "thrust");
            DrawString(FontSize.Font30, Anchor.Right, false, tintColor, -15 + x, 185 + y, "move");
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draws the back button at the bottom.
        /// </summary>
        protected void DrawBBack()
        {
            // The label starts 40 pixels right of the button icon and 22 pixels below its top.
            DrawQuad(590, 620, batchB.ButtonB, Color.White);
            DrawString(FontSize.Font18, Anchor.Left, false, Color.White, 630, 642, "back");
        }
       #endregion
        #region Other Methods
        /// <summary>
        /// Draws the accept button at the bottom.
        /// </summary>
        protected void DrawAAccept()
        {
            DrawQuad(590, 620, batchB.ButtonA, Color.White);
            DrawString(FontSize.Font18, Anchor.Left, false, Color.White, 630, 642, "accept");
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draws the both back and accept buttons at the bottom.
        /// </summary>
        protected void DrawBBackAAccept()
        {
            // Accept and back sit 60 pixels either side of the single-button position (590),
            // keeping the same 40-pixel gap from icon to label.
            DrawQuad(530, 620, batchB.ButtonA, Color.White);
            DrawString(FontSize.Font18, Anchor.Left, false, Color.White, 570, 642, "accept");
            DrawQuad(650, 620, batchB.ButtonB, Color.White);
            DrawString(FontSize.Font18, Anchor.Left, false, Color.White, 690, 642, "back");
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Draws with no rotation.
        /// </summary>
        protected void DrawAvatar(float x, float y, AvatarColor color, float alpha)
        {
            DrawAvatar(x, y, color, 0, alpha);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// x and y are in interface pixels, and the alpha argument is multiplied by the screen
        /// alpha. The position is converted into the camera's world space before the layers are
        /// drawn.
        /// </summary>
        protected void DrawAvatar(float x, float y, AvatarColor color, float rotation, float alpha)
        {
            // It's possible we don't have avatar resources loaded, ex if using old save device.
            // Just don't draw in this case.
            if (batchC == null || color == null)
                return;

            // Update parameters.
            alpha *= this.alpha;
            float zFill = 1;
            // The shadow depth sits just in front of the fill (1 − 3/8192 − 1/4096 = 1 − 5/8192),
            // so the shadow does not fight it in depth.
            float zShadow = zFill - 3f / 8192f - 1f / 4096f;

            // If camera is null, make a default one.
            if (camera == null)
                camera = Camera.MakeCamera(Vector2.Zero, 1);

            // Setup effect parameters.
            batchC.World.SetValue(Matrix.Identity);
            // World stays the identity matrix, so placement comes entirely from the vertex
            // positions built in DrawAvatarQuad.
            batchC.View.SetValue(camera.ViewMatrix);
            batchC.Projection.SetValue(camera.ProjectionMatrix);

            // Translate to world coordinates.
            x = camera.ClipRectangle.Left + camera.ClipRectangle.Width * x / (float)GlobalConstants.TargetWidth;
            // Pixel coordinates map linearly onto the camera's clip rectangle. x = TargetWidth / 2
            // gives the rectangle's horizontal middle. y = 0 maps to ClipRectangle.Bottom and y =
            // TargetHeight to Bottom minus Height, so a larger pixel y gives a smaller world y.
            y = camera.ClipRectangle.Bottom - camera.ClipRectangle.Height * y / (float)GlobalConstants.TargetHeight;

            // Select technique.
            batchC.GameplayEffect.CurrentTechnique = batchC.TechSilhouette;

            // Draw the player avatar.
            DrawAvatarQuad(x + 0.2f, y - 0.2f, zShadow, rotation, batchC.AvatarShadow, RenderGameplay.ShadowColor, alpha);
            // The layers are drawn in order shadow, fill, stroke and boost, all with the same
            // rotation. Only the shadow is offset, by 0.2 in x and −0.2 in y, and it uses the
            // depth zShadow.
            DrawAvatarQuad(x, y, zFill, rotation, batchC.AvatarFill, color.Color, alpha);
            DrawAvatarQuad(x, y, zFill, rotation, batchC.AvatarStroke, color.Color, alpha);
            DrawAvatarQuad(x, y, zFill, rotation, batchC.AvatarBoost, RenderGameplay.BoostColor, alpha);
        }
        #endregion
        #region Other Methods
        private void DrawAvatarQuad(float x, float y, float z, float rotation, Texture2D texture, Color color, float alpha)
        {
            Vector2 O = new Vector2(x, y);
            Vector2 I = Rotate(new Vector2(texture.Width * Camera.MetersPerPixel, 0), rotation);
            Vector2 J = Rotate(new Vector2(0, texture.Height * Camera.MetersPerPixel), rotation);

            // Setup shader parameters.
            batchC.Texture.SetValue(texture);

            // Select technique.
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();

            // Same two-triangle layout as DrawQuad: (O+J, O, O+I+J) and (O+I+J, O, O+I).
            verticesC[0] = new BatchC.Vertex(new Vector3(O + J, z), new Vector2(0, 0), color * alpha);
            verticesC[1] = new BatchC.Vertex(new Vector3(O, z), new Vector2(0, 1), color * alpha);
            verticesC[2] = new BatchC.Vertex(new Vector3(O + I + J, z), new Vector2(1, 0), color * alpha);
            verticesC[3] = verticesC[2];
            verticesC[4] = verticesC[1];
            verticesC[5] = new BatchC.Vertex(new Vector3(O + I, z), new Vector2(1, 1), color * alpha);

            // Draw primitive.
            graphics.DrawUserPrimitives(PrimitiveType.TriangleList, verticesC, 0, 2, batchC.Vdecl);
        }
        #endregion
        #region Other Methods
        /// <summary>
        /// Rotates v by the angle in radians, counter-clockwise in a y-up frame; for example (1, 0)
        /// rotated by π/2 gives (0, 1).
        /// </summary>
        private Vector2 Rotate(Vector2 v, float rotation)
        {
            float sin = (float)Math.Sin(rotation);
            float cos = (float)Math.Cos(rotation);

            return new Vector2(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
        }
       #endregion
    }
}
