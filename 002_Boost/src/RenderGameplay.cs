/*
 * Draws one frame of gameplay from a snapshot of a level: level artwork (backgrounds, polygons,
 * sprites) through batchD, then gates, health pickups, avatars, trampolines, gas clouds and a HUD
 * through batchC. MakeRenderGameplay fills an instance and copies per-object state into private
 * arrays, the caller adds each visible avatar with AddAvatar, and Render then draws from those
 * copies. Render releases every reference that MakeRenderGameplay took, on both its early-exit and
 * normal paths. All quad helpers write into one static 36-vertex array. Each draw routine fills
 * part of that array and submits it with DrawUserPrimitives before the next routine reuses it.
 */
using System;
using System.Collections.Generic;
using Boost.Engine.Calculate;
using Boost.Engine.Lifetime;
using Boost.Engine.Rendering;
using Boost.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boost {
    /// <summary>
    /// Render buffer holding a per-frame copy of the gameplay state plus references to the level
    /// and four batches; the fields are only meaningful between MakeRenderGameplay and the end of
    /// Render.
    /// </summary>
    class RenderGameplay : IRenderBuffer {
        /// <summary>
        /// Copy of the two trap values DrawGasClouds needs, taken when the buffer is made, so
        /// drawing does not read the live trap.
        /// </summary>
        public struct TrapData {
            public float VisibleSize;
            public float NormalizedAnimation;
            public TrapData(Trap trap) {
                VisibleSize = trap.VisibleSize;
                NormalizedAnimation = trap.NormalizedAnimation;
            }
        }
        /// <summary>
        /// Copy of a gate's visibility blend and weapon; a null Weapon makes DrawGates show
        /// SpGateIcon instead of a weapon icon.
        /// </summary>
        public struct GateData {
            public float InterpVisible;
            public Weapon Weapon;
            public GateData(Gate gate) {
                InterpVisible = gate.InterpVisible;
                Weapon = gate.Weapon;
            }
        }
        /// <summary>
        /// Copy of a health pickup's scale; DrawHealth skips pickups whose copied scale is zero or
        /// less.
        /// </summary>
        public struct HealthData {
            public float VisibleScale;
            public HealthData(Health health) {
                VisibleScale = health.VisibleScale;
            }
        }
        /// <summary>
        /// Everything needed to draw one avatar and its HUD, filled by AddAvatar; slots with
        /// IsPresent false are skipped by every draw loop.
        /// </summary>
        public struct AvatarData {
            public bool IsPresent;
            public Vector2 Position;
            public float Rotation;
            public Color FillColor;
            public Color StrokeColor;
            public float BoostVisible;
            public float HealthVisible;
            public float HealthDisplay;
            public float Scale;
            /// <summary>
            /// Index into the avatars array of the avatar this one targets; PlaceTargeters and
            /// DrawHUD use it directly as an array index.
            /// </summary>
            public int TargeterTarget;
            public float TargeterVisibility;
            public Weapon TargeterWeapon;
            /// <summary>
            /// Count of targeters aiming at this avatar, gathered by PlaceTargeters's first pass
            /// and used to centre the row of arrows.
            /// </summary>
            public int NumTargeters;
            /// <summary>
            /// Running count of arrows already placed above this avatar during PlaceTargeters's
            /// second pass; each arrow takes the next slot in the row.
            /// </summary>
            public int NumPlacedTargeters;
            public Vector2 TargeterPosition;
            public bool IsInvert;
            public bool IsBubble;
            public float BubbleVisible;
            public float MagnetVisible;
            public Vector2 MagnetOrientation;
            public float WeightVisible;
        }
        /// <summary>
        /// Smallest depth step used to separate layers that share a base depth; for example avatar
        /// i sits at AvatarDepth - i * zBodge, so each avatar gets its own depth.
        /// </summary>
        public const float zBodge = 1.0f / 16384.0f;
        /// <summary>
        /// World-unit Y offset from a targeted avatar to its row of target arrows.
        /// </summary>
        const float TargetY = 2.0f;
        /// <summary>
        /// World-unit horizontal spacing between neighbouring target arrows above the same avatar.
        /// </summary>
        const float TargetX = 0.5f;
        /// <summary>
        /// Boost overlay colour, faded in by BoostVisible; shadows are black at alpha 192 and gate
        /// icons are mid grey at half alpha.
        /// </summary>
        public static readonly Color BoostColor = new Color(255, 225, 190);
        public static readonly Color ShadowColor = new Color(0, 0, 0, 192);
        public static readonly Color GateIconColor = new Color(128, 128, 128, 128);
        /// <summary>
        /// Shared scratch vertex buffer for all instances, holding six quads of six vertices each;
        /// routines that may exceed it flush when vcount reaches vertices.Length.
        /// </summary>
        static BatchC.Vertex[] vertices = new BatchC.Vertex[36];
        /// <summary>
        /// Reused three-entry array handed to the background effect so DrawBackgrounds does not
        /// allocate per draw call.
        /// </summary>
        static Vector4[] colorsAsArray = new Vector4[3];
        Level level;
        BatchA batchA;
        BatchB batchB;
        BatchC batchC;
        BatchD batchD;
        Camera camera;
        Color tint;
        InterfaceColors colors;
        /// <summary>
        /// World matrix per level base, indexed by DrawCall.Base for every artwork draw call.
        /// </summary>
        Matrix[] bases;
        AvatarData[] avatars;
        TrapData[] traps;
        GateData[] gates;
        HealthData[] health;
        /// <summary>
        /// Indices of gates inside the inflated clip rectangle, rebuilt by DrawGates each frame and
        /// shared by its pole, shadow and icon passes.
        /// </summary>
        List<int> visibleGates;

        /// <summary>
        /// Sizes the avatar slots once; the per-level arrays are sized later by the Update methods
        /// because they depend on the level.
        /// </summary>
        public RenderGameplay() {
            avatars = new AvatarData[Globals.AvatarCount];
            visibleGates = new List<int>();
        }

        /// <summary>
        /// Fills a buffer from the rendering service with this frame's level, camera, tint and the
        /// global batches, snapshots level objects and clears all avatar slots. The caller then
        /// adds avatars with AddAvatar before Render runs. Each AddRef here is matched by a Release
        /// in Render.
        /// </summary>
        public static RenderGameplay MakeRenderGameplay(Level level,
                                                        Camera camera,
                                                        Color tint) {
            RenderGameplay that = Services.RenderingService.GetBuffer<RenderGameplay>();
            that.level = level;
            that.batchA = Globals.BatchA;
            that.batchB = Globals.BatchB;
            that.batchC = Globals.BatchC;
            that.batchD = Globals.BatchD;
            that.camera = camera;
            that.tint = tint;
            // Background colours are taken from the level once here and reused by every background
            // draw call in the frame.
            that.colors = level.BgColors;
            // Snapshots must be taken now, because Render reads only these copies of base
            // matrices, traps, gates and healths, not the live objects.
            that.UpdateBases();
            that.UpdateTraps();
            that.UpdateGates();
            that.UpdateHealth();
            // Every slot starts absent, so only avatars added for this frame through AddAvatar are
            // drawn.
            for (int i = 0; i < that.avatars.Length; ++i) {
                that.avatars[i].IsPresent = false;
            }
            // Keeps the level and batches alive until Render releases them, even if they are
            // unloaded elsewhere in the meantime.
            SafeAddRef.AddRef(that.level);
            SafeAddRef.AddRef(that.batchA);
            SafeAddRef.AddRef(that.batchB);
            SafeAddRef.AddRef(that.batchC);
            SafeAddRef.AddRef(that.batchD);
            return that;
        }

        /// <summary>
        /// Copies each base's matrix into bases, reallocating only when the level's base count
        /// differs from the current array length.
        /// </summary>
        void UpdateBases() {
            // The array is kept when its length still matches, so refilling the same instance does
            // not allocate.
            if (bases == null || bases.Length != level.Bases.Count) {
                bases = new Matrix[level.Bases.Count];
            }
            for (int i = 0; i < level.Bases.Count; ++i) {
                bases[i] = level.Bases[i].GetMatrix();
            }
        }

        /// <summary>
        /// Snapshots each trap's size and animation phase into traps, indexed like level.Traps.
        /// </summary>
        void UpdateTraps() {
            if (traps == null || traps.Length != level.Traps.Count) {
                traps = new TrapData[level.Traps.Count];
            }
            for (int i = 0; i < level.Traps.Count; ++i) {
                traps[i] = new TrapData(level.Traps[i]);
            }
        }

        /// <summary>
        /// Snapshots each gate's visibility and weapon into gates, indexed like level.Gates;
        /// DrawGates relies on the two lists having the same indices.
        /// </summary>
        void UpdateGates() {
            if (gates == null || gates.Length != level.Gates.Count) {
                gates = new GateData[level.Gates.Count];
            }
            for (int i = 0; i < level.Gates.Count; ++i) {
                gates[i] = new GateData(level.Gates[i]);
            }
        }

        /// <summary>
        /// Snapshots each health pickup's scale into health, indexed like level.Healths.
        /// </summary>
        void UpdateHealth() {
            if (health == null || health.Length != level.Healths.Count) {
                health = new HealthData[level.Healths.Count];
            }
            for (int i = 0; i < level.Healths.Count; ++i) {
                health[i] = new HealthData(level.Healths[i]);
            }
        }

        /// <summary>
        /// Copies one avatar into slot i and marks it present; i must lie within avatars.Length.
        /// Targeter counts are zeroed here so PlaceTargeters starts each frame from zero for every
        /// added avatar.
        /// </summary>
        public void AddAvatar(int i, Avatar a) {
            avatars[i].IsPresent = true;
            avatars[i].Position = a.Position;
            avatars[i].Rotation = CalculateRotation(a.Direction);
            // Fill fades from light grey toward the avatar colour as HealthDisplay rises: 0 gives
            // LightGray, 1 gives the full colour, and 0.5 lands halfway.
            avatars[i].FillColor = Color.Lerp(Color.LightGray, a.Color, a.HealthDisplay);
            avatars[i].StrokeColor = a.Color;
            avatars[i].BoostVisible = a.BoostVisible;
            avatars[i].HealthVisible = a.HealthVisible;
            avatars[i].HealthDisplay = a.HealthDisplay;
            avatars[i].Scale = a.VisibleScale;
            avatars[i].TargeterTarget = a.Target;
            avatars[i].TargeterVisibility = a.TargetArrowVisible;
            avatars[i].TargeterWeapon = a.TargetWeapon;
            // Reset so counts from an earlier frame do not shift this frame's arrow positions.
            avatars[i].NumTargeters = 0;
            avatars[i].NumPlacedTargeters = 0;
            avatars[i].IsInvert = a.IsInvert;
            avatars[i].IsBubble = a.IsBubble;
            avatars[i].BubbleVisible = a.BubbleVisible;
            avatars[i].MagnetVisible = a.MagnetVisible;
            avatars[i].MagnetOrientation = a.MagnetOrientation;
            avatars[i].WeightVisible = a.WeightVisible;
        }

        /// <summary>
        /// Lays out target arrows in a centred horizontal row above each targeted avatar. The first
        /// pass counts the arrows aimed at each target; the second gives each arrow the next slot
        /// in that row.
        /// </summary>
        void PlaceTargeters() {
            // Only targeters with a weapon, positive visibility and a present target are counted,
            // and the second pass uses the same test so counts and placements agree.
            for (int j = 0; j < avatars.Length; ++j) {
                if (avatars[j].TargeterWeapon != null &&
                    avatars[j].TargeterVisibility > 0.0f &&
                    avatars[avatars[j].TargeterTarget].IsPresent) {
                    ++avatars[avatars[j].TargeterTarget].NumTargeters;
                }
            }
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].TargeterWeapon != null &&
                    avatars[i].TargeterVisibility > 0.0f &&
                    avatars[avatars[i].TargeterTarget].IsPresent) {
                    // The row is centred on the target: x = -(n - 1) * TargetX / 2 + k * TargetX
                    // for the k-th of n arrows. With n = 3 and TargetX = 0.5 the offsets are -0.5,
                    // 0 and 0.5, all raised by TargetY = 2.
                    avatars[i].TargeterPosition = avatars[avatars[i].TargeterTarget].Position +
                        new Vector2(-(avatars[avatars[i].TargeterTarget].NumTargeters - 1) * TargetX * 0.5f + avatars[avatars[i].TargeterTarget].NumPlacedTargeters * TargetX, TargetY);
                    // Advancing the placed count moves the next arrow aimed at the same target one
                    // TargetX step along.
                    ++avatars[avatars[i].TargeterTarget].NumPlacedTargeters;
                }
            }
        }

        /// <summary>
        /// Angle of the direction vector, plus an eighth of a turn (pi/4) so that the sprite's own
        /// orientation lines up with the direction. For example, direction (1,0) gives 0.785
        /// radians.
        /// </summary>
        float CalculateRotation(Vector2 direction) {
            double d = Math.Atan2(direction.Y, direction.X);
            d -= -Math.PI * 0.25;
            return (float)d;
        }

        /// <summary>
        /// Draws the frame in a fixed order: backgrounds, polygons, level sprites with gameplay
        /// objects inserted at the avatar layer, then the HUD, then an optional tinted composite.
        /// Every reference taken in MakeRenderGameplay is released before returning.
        /// </summary>
        public void Render(IServiceProvider services, GraphicsDevice graphics) {
            bool levelLoaded = level != null && level.IsLoaded;
            bool batchALoaded = batchA != null && batchA.IsLoaded;
            bool batchBLoaded = batchB != null && batchB.IsLoaded;
            bool batchCLoaded = batchC != null && batchC.IsLoaded;
            bool batchDLoaded = batchD != null && batchD.IsLoaded;
            // Without batchC or the level nothing can be drawn, so the references are released and
            // the frame is skipped; the other batches only switch optional stages off.
            if (!batchCLoaded || !levelLoaded) {
                SafeRelease.Release(ref level);
                SafeRelease.Release(ref batchA);
                SafeRelease.Release(ref batchB);
                SafeRelease.Release(ref batchC);
                SafeRelease.Release(ref batchD);
                return;
            }
            // Gameplay quads are built directly in world space, so batchC uses an identity world
            // and the camera's view and projection.
            batchC.World.SetValue(Matrix.Identity);
            batchC.View.SetValue(camera.ViewMatrix);
            batchC.Projection.SetValue(camera.ProjectionMatrix);
            RectangleF clipRect = camera.ClipRectangle;
            bool drawn = false;
            // Combined once per frame and then premultiplied by each base matrix for the level
            // artwork.
            Matrix viewProjection = Matrix.Multiply(camera.ViewMatrix,
                                                    camera.ProjectionMatrix);
            // All level artwork needs batchD; without it only the gameplay objects and HUD are
            // drawn.
            if (batchDLoaded) {
                batchD.CameraPosition.SetValue(camera.Position);
                // Backgrounds come from the sprite vertex and index buffers, so those are bound
                // before DrawBackgrounds.
                graphics.SetVertexBuffer(level.Artwork.VerticesS);
                graphics.Indices = level.Artwork.IndicesS;
                DrawBackgrounds(services, graphics, viewProjection, clipRect);
                if (batchALoaded) {
                    // With a non-white tint, everything after the backgrounds goes to batchD's
                    // render target, cleared to transparent, and is composited with the tint at
                    // the end. Backgrounds already on screen stay untinted.
                    if (batchBLoaded && tint != Color.White) {
                        graphics.SetRenderTarget(batchD.RenderTarget);
                        graphics.Clear(ClearOptions.Target,
                            Color.Transparent, 0f, 0);
                    }
                }
                // Polygons use their own buffers; the sprite buffers are bound again afterwards
                // for the sprite draw calls.
                graphics.SetVertexBuffer(level.Artwork.VerticesP);
                graphics.Indices = level.Artwork.IndicesP;
                DrawPolygons(services, graphics, viewProjection, clipRect);
                graphics.SetVertexBuffer(level.Artwork.VerticesS);
                graphics.Indices = level.Artwork.IndicesS;
                batchD.LevelEffect.CurrentTechnique = batchD.TechSprite;
                foreach (DrawCall drawCall in level.Artwork.DrawCallsSp) {
                    // Gameplay objects are drawn once, just before the first sprite call whose
                    // Layer is at or below AvatarLayer. Sprite calls before it are drawn first and
                    // the rest after, with DrawEverything placed between them.
                    if (!drawn && drawCall.Layer <= level.Artwork.AvatarLayer) {
                        DrawEverything(services, graphics, clipRect);
                        drawn = true;
                        // DrawEverything draws with batchC's effect, so the sprite buffers and
                        // technique are bound again before the remaining sprite calls.
                        graphics.SetVertexBuffer(level.Artwork.VerticesS);
                        graphics.Indices = level.Artwork.IndicesS;
                        batchD.LevelEffect.CurrentTechnique = batchD.TechSprite;
                    }
                    DrawSprites(services, graphics, viewProjection,
                                clipRect, drawCall);
                }
            }
            // Covers frames where no sprite call reached the avatar layer or batchD was missing,
            // so the gameplay objects still appear exactly once.
            if (!drawn) {
                DrawEverything(services, graphics, clipRect);
            }
            // The HUD comes after all level artwork and gameplay objects, and it goes into the
            // tint target when one is active.
            DrawHUD(services, graphics);
            if (batchALoaded) {
                if (batchBLoaded) {
                    // The same condition that redirected drawing to batchD's render target now
                    // switches back to the screen and draws that target as a tinted quad.
                    if (batchDLoaded && tint != Color.White) {
                        graphics.SetRenderTarget(null);
                        batchA.Texture.SetValue(batchD.RenderTarget);
                        batchA.TintColor.SetValue(tint.ToVector4());
                        batchA.InterfaceEffect.CurrentTechnique =
                            batchA.TechSprite;
                        batchA.InterfaceEffect.CurrentTechnique.Passes[0].
                            Apply();
                        graphics.SetVertexBuffer(batchB.Vb);
                        // Draws two triangles (one quad of six vertices) starting at vertex 72 of
                        // batchB's buffer, that is 12 quads of 6 vertices in.
                        graphics.DrawPrimitives(PrimitiveType.TriangleList,
                                                12 * 6, 2);
                        graphics.SetVertexBuffer(null);
                    }
                }
            }
            // Unbinds the buffers so later renderers do not inherit the level's geometry.
            graphics.SetVertexBuffer(null);
            graphics.Indices = null;
            // Matches the AddRef calls made in MakeRenderGameplay.
            SafeRelease.Release(ref level);
            SafeRelease.Release(ref batchA);
            SafeRelease.Release(ref batchB);
            SafeRelease.Release(ref batchC);
            SafeRelease.Release(ref batchD);
        }

        /// <summary>
        /// Draws gameplay objects in this order: gates, health pickups, avatars, trampolines and
        /// gas clouds; all use batchC and the shared vertex array.
        /// </summary>
        void DrawEverything(IServiceProvider services,
                            GraphicsDevice graphics,
                            RectangleF clipRect) {
            DrawGates(services, graphics, clipRect);
            DrawHealth(services, graphics, clipRect);
            DrawAvatars(services, graphics);
            DrawTrampolines(services, graphics, clipRect);
            DrawGasClouds(services, graphics, clipRect);
        }

        /// <summary>
        /// Draws each visible polygon draw call with its base's matrix times the frame's
        /// view-projection; the caller must already have bound the polygon vertex and index
        /// buffers.
        /// </summary>
        void DrawPolygons(IServiceProvider services,
                          GraphicsDevice graphics,
                          Matrix viewProjection,
                          RectangleF clipRect) {
            batchD.LevelEffect.CurrentTechnique = batchD.TechPolygon;
            foreach (DrawCall drawCall in level.Artwork.DrawCallsP) {
                // Calls outside the clip rectangle for their base are skipped, so nothing is
                // submitted for them.
                if (drawCall.IsVisible(camera.Position, bases[drawCall.Base],
                                       clipRect)) {
                    // The world-view-projection is set per call because each call may belong to a
                    // different base.
                    batchD.WorldViewProjection.SetValue(Matrix.Multiply(bases[drawCall.Base],
                                                                      viewProjection));
                    batchD.LevelEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                   0,
                                                   drawCall.MinVertexIndex,
                                                   drawCall.NumVertices,
                                                   drawCall.StartIndex,
                                                   drawCall.PrimitiveCount);
                }
            }
        }

        /// <summary>
        /// Draws visible background draw calls with the level's three background colours and fringe
        /// colour; it expects the sprite buffers to be bound.
        /// </summary>
        void DrawBackgrounds(IServiceProvider services,
                             GraphicsDevice graphics,
                             Matrix viewProjection,
                             RectangleF clipRect) {
            batchD.LevelEffect.CurrentTechnique = batchD.TechBackground;
            foreach (DrawCall drawCall in level.Artwork.DrawCallsSg) {
                if (drawCall.IsVisible(camera.Position, bases[drawCall.Base],
                                       clipRect)) {
                    Background bg = drawCall.Texture.Background;
                    batchD.WorldViewProjection.SetValue(Matrix.Multiply(
                        bases[drawCall.Base],viewProjection));
                    // GetColorsAsArray fills a shared array, so the values are set again for every
                    // call rather than cached.
                    batchD.BackgroundColors.SetValue(
                        GetColorsAsArray(colors.BgA,colors.BgB,colors.BgC));
                    batchD.FringeColor.SetValue(
                        colors.Fringe.ToVector4());
                    batchD.Texture.SetValue(bg.Texture);
                    batchD.LevelEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                   0,
                                                   drawCall.MinVertexIndex,
                                                   drawCall.NumVertices,
                                                   drawCall.StartIndex,
                                                   drawCall.PrimitiveCount);
                }
            }
        }

        /// <summary>
        /// Draws one level sprite call if visible, using the technique and buffers the caller set
        /// up; Render calls it for every entry in DrawCallsSp.
        /// </summary>
        void DrawSprites(IServiceProvider services,
                         GraphicsDevice graphics,
                         Matrix viewProjection,
                         RectangleF clipRect,
                         DrawCall drawCall) {
            if (drawCall.IsVisible(camera.Position, bases[drawCall.Base],
                                    clipRect)) {
                batchD.WorldViewProjection.SetValue(Matrix.Multiply(
                    bases[drawCall.Base],viewProjection));
                batchD.Texture.SetValue(drawCall.Texture.Texture);
                batchD.LevelEffect.CurrentTechnique.Passes[0].Apply();
                graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                               0,
                                               drawCall.MinVertexIndex,
                                               drawCall.NumVertices,
                                               drawCall.StartIndex,
                                               drawCall.PrimitiveCount);
            }
        }

        /// <summary>
        /// Returns the same static array every time, overwritten with the three colours; the caller
        /// must use it before the next call.
        /// </summary>
        Vector4[] GetColorsAsArray(Color bgA, Color bgB, Color bgC) {
            colorsAsArray[0] = bgA.ToVector4();
            colorsAsArray[1] = bgB.ToVector4();
            colorsAsArray[2] = bgC.ToVector4();
            return colorsAsArray;
        }

        /// <summary>
        /// Draws avatars in layers: all shadows first (body, bubble, weight, magnet), then bubble,
        /// weight and magnet overlays, then body fill, body stroke and boost glow. Every layer
        /// loops over all present avatars, and each avatar's quad is submitted on its own straight
        /// after its texture is set.
        /// </summary>
        void DrawAvatars(IServiceProvider services, GraphicsDevice graphics) {
            float avatarZ = level.Artwork.AvatarDepth;
            // Shadows sit 10 zBodge below AvatarDepth, and each avatar i is shifted another i *
            // zBodge so overlapping avatars keep separate depths.
            float shadowZ = level.Artwork.AvatarDepth - 
                6.0f * zBodge - 4.0f * zBodge;
            batchC.GameplayEffect.CurrentTechnique = batchC.TechSilhouette;
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent) {
                    Texture2D tex = batchC.AvatarShadow;
                    // IsInvert is checked after IsBubble, so an avatar with both flags uses the
                    // invert shadow.
                    if (avatars[i].IsBubble) {
                        tex = batchC.AvatarBubbleShadow;
                    }
                    if (avatars[i].IsInvert) {
                        tex = batchC.AvatarInvertShadow;
                    }
                    batchC.Texture.SetValue(tex);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    // Shadows are offset by (0.2, -0.2) world units and drawn rotated like the
                    // body at half the texture width times Scale, giving a half-extent in pixels
                    // for DrawQuad.
                    DrawQuad(ref vcount,
                        avatars[i].Position + new Vector2(0.2f, -0.2f),
                        avatars[i].Rotation, tex.Width * avatars[i].Scale * 0.5f,
                        shadowZ - i * RenderGameplay.zBodge,
                        ShadowColor);
                    // vcount is always 6 after DrawQuad, so this submits the single quad just
                    // built.
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // The bubble shadow is drawn unrotated and fades in with BubbleVisible through a lerp
            // from transparent.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].BubbleVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.BubbleShadow);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    DrawQuad(ref vcount,
                             avatars[i].Position + new Vector2(0.2f, -0.2f),
                             0f,
                             batchC.BubbleShadow.Width * avatars[i].Scale *
                             0.5f,
                             shadowZ - i * RenderGameplay.zBodge,
                             Color.Lerp(Color.Transparent, ShadowColor,
                                        avatars[i].BubbleVisible));
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // The weight hangs 15/32 world units below the avatar's position, scaled with the
            // avatar.
            Vector2 weightOffset = new Vector2(0.0f, -15.0f / 32.0f);
            // Weight shadow uses the full texture size times Scale, because DrawBox takes full
            // width and height rather than a half-extent.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].WeightVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.WeightShadow);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].
                        Apply();
                    int vcount = 0;
                    DrawBox(ref vcount,
                            (avatars[i].Position +
                            weightOffset * avatars[i].Scale) +
                                new Vector2(0.2f, -0.2f),
                            batchC.WeightShadow.Width * avatars[i].Scale,
                            batchC.WeightShadow.Height * avatars[i].Scale,
                            shadowZ - i * RenderGameplay.zBodge,
                            Color.Lerp(Color.Transparent, ShadowColor,
                            avatars[i].WeightVisible),
                            0, 0);
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Magnet shadow is placed along MagnetOrientation by DrawMagnet, using the same (0.2,
            // -0.2) offset as the other shadows.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].MagnetVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.MagnetShadow);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].
                        Apply();
                    int vcount = 0;
                    // DrawMagnet applies Scale itself, so the raw texture size is passed here,
                    // unlike the DrawBox and DrawQuad calls.
                    DrawMagnet(ref vcount,
                               avatars[i].Position +
                                    new Vector2(0.2f, -0.2f),
                               avatars[i].MagnetOrientation,
                               batchC.MagnetShadow.Width,
                               batchC.MagnetShadow.Height,
                               avatars[i].Scale,
                               shadowZ - i * RenderGameplay.zBodge,
                               Color.Lerp(Color.Transparent, ShadowColor,
                               avatars[i].MagnetVisible));
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Bubble overlay in the stroke colour, faded by BubbleVisible, at avatar depth rather
            // than shadow depth.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].BubbleVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.BubbleFill);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    DrawQuad(ref vcount,
                             avatars[i].Position,
                             0f,
                             batchC.BubbleFill.Width * avatars[i].Scale * 0.5f,
                             avatarZ - i * RenderGameplay.zBodge,
                             Color.Lerp(Color.Transparent, avatars[i].StrokeColor,
                             avatars[i].BubbleVisible));
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Weight fill takes the health-blended fill colour, while the stroke pass below uses
            // the plain avatar colour.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].WeightVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.WeightFill);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].
                        Apply();
                    int vcount = 0;
                    DrawBox(ref vcount,
                            avatars[i].Position + weightOffset * avatars[i].Scale,
                            batchC.WeightFill.Width * avatars[i].Scale,
                            batchC.WeightFill.Height * avatars[i].Scale,
                             avatarZ - i * RenderGameplay.zBodge,
                             Color.Lerp(Color.Transparent, avatars[i].FillColor,
                             avatars[i].WeightVisible),
                             0, 0);
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Stroke is drawn after the fill at the same depth and position, so it outlines the
            // fill.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].WeightVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.WeightStroke);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].
                        Apply();
                    int vcount = 0;
                    DrawBox(ref vcount,
                            avatars[i].Position + weightOffset * avatars[i].Scale,
                            batchC.WeightStroke.Width * avatars[i].Scale,
                            batchC.WeightStroke.Height * avatars[i].Scale,
                             avatarZ - i * RenderGameplay.zBodge,
                             Color.Lerp(Color.Transparent, avatars[i].StrokeColor,
                             avatars[i].WeightVisible),
                             0, 0);
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Magnet fill and stroke follow the same fill-then-stroke pattern as the weight.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].MagnetVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.MagnetFill);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].
                        Apply();
                    int vcount = 0;
                    DrawMagnet(ref vcount,
                               avatars[i].Position,
                               avatars[i].MagnetOrientation,
                               batchC.MagnetFill.Width,
                               batchC.MagnetFill.Height,
                               avatars[i].Scale,
                               avatarZ - i * RenderGameplay.zBodge,
                               Color.Lerp(Color.Transparent, avatars[i].FillColor,
                               avatars[i].MagnetVisible));
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent && avatars[i].MagnetVisible > 0.0f) {
                    batchC.Texture.SetValue(batchC.MagnetStroke);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].
                        Apply();
                    int vcount = 0;
                    DrawMagnet(ref vcount,
                               avatars[i].Position,
                               avatars[i].MagnetOrientation,
                               batchC.MagnetStroke.Width,
                               batchC.MagnetStroke.Height,
                               avatars[i].Scale,
                               avatarZ - i * RenderGameplay.zBodge,
                               Color.Lerp(Color.Transparent, avatars[i].StrokeColor,
                               avatars[i].MagnetVisible));
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Body fill is rotated with Rotation and coloured by FillColor, which already reflects
            // health; invert again takes precedence over bubble.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent) {
                    Texture2D tex = batchC.AvatarFill;
                    if (avatars[i].IsBubble) {
                        tex = batchC.AvatarBubbleFill;
                    }
                    if (avatars[i].IsInvert) {
                        tex = batchC.AvatarInvertFill;
                    }
                    batchC.Texture.SetValue(tex);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    DrawQuad(ref vcount,
                        avatars[i].Position,
                        avatars[i].Rotation,
                        tex.Width * avatars[i].Scale * 0.5f,
                        avatarZ - i * RenderGameplay.zBodge,
                        avatars[i].FillColor);
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Body stroke is drawn over the fill in the avatar's full colour.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent) {
                    Texture2D tex = batchC.AvatarStroke;
                    if (avatars[i].IsBubble) {
                        tex = batchC.AvatarBubbleStroke;
                    }
                    if (avatars[i].IsInvert) {
                        tex = batchC.AvatarInvertStroke;
                    }
                    batchC.Texture.SetValue(tex);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    DrawQuad(ref vcount,
                        avatars[i].Position,
                        avatars[i].Rotation,
                        tex.Width * avatars[i].Scale * 0.5f,
                        avatarZ - i * RenderGameplay.zBodge,
                        avatars[i].StrokeColor);
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
            // Boost glow goes last, faded from transparent to BoostColor by BoostVisible, so at 0
            // it draws fully transparent.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent) {
                    Texture2D tex = batchC.AvatarBoost;
                    if (avatars[i].IsBubble) {
                        tex = batchC.AvatarBubbleBoost;
                    }
                    if (avatars[i].IsInvert) {
                        tex = batchC.AvatarInvertBoost;
                    }
                    batchC.Texture.SetValue(tex);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    DrawQuad(ref vcount,
                        avatars[i].Position,
                        avatars[i].Rotation,
                        tex.Width * avatars[i].Scale * 0.5f,
                        avatarZ - i * RenderGameplay.zBodge,
                        Color.Lerp(Color.Transparent, BoostColor,
                                   avatars[i].BoostVisible));
                    if (vcount > 0) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                    }
                }
            }
        }

        /// <summary>
        /// Draws per-avatar HUD in order: health bar frame, health bar fill, then three layers of
        /// target arrows (shadow, arrow, weapon indicator). Each layer is batched across all
        /// avatars into the shared vertex array before one submit.
        /// </summary>
        void DrawHUD(IServiceProvider services, GraphicsDevice graphics) {
            batchC.GameplayEffect.CurrentTechnique = batchC.TechColour;
            batchC.Texture.SetValue(batchC.HealthBar);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            int vcount = 0;
            // All present avatars' bars go into one submit; the shared array holds six quads, one
            // per avatar here.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent) {
                    Vector2 pos = HealthPosition(avatars[i].Position,
                                                 avatars[i].Scale,
                                                 batchC.HealthBar.Width,
                                                 batchC.HealthBar.Height);
                    // Bars sit at depth 1.0 minus i * zBodge, independent of the level's
                    // AvatarDepth, and their size is not scaled by the avatar.
                    DrawBox(ref vcount, pos,
                            batchC.HealthBar.Width,
                            batchC.HealthBar.Height,
                            1.0f - i * RenderGameplay.zBodge,
                            Color.Lerp(Color.Transparent, Color.White,
                                       avatars[i].HealthVisible),
                            0, 0);
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
            // The fill is drawn in the avatar's stroke colour, faded by HealthVisible.
            batchC.GameplayEffect.CurrentTechnique = batchC.TechSilhouette;
            batchC.Texture.SetValue(batchC.HealthBarFill);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            vcount = 0;
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent) {
                    Vector2 pos = HealthPosition(avatars[i].Position,
                                                 avatars[i].Scale,
                                                 batchC.HealthBarFill.Width,
                                                 batchC.HealthBarFill.Height);
                    // The fill is chopped 6 pixels on the left and 6 plus the missing share on the
                    // right. With a 64-pixel texture and HealthDisplay 0.75, rightchop is 6 + 52 *
                    // 0.25 = 19, so the bar shrinks from the right with matching texture
                    // coordinates.
                    DrawBox(ref vcount, pos,
                            batchC.HealthBarFill.Width,
                            batchC.HealthBarFill.Height,
                            1.0f - i * RenderGameplay.zBodge,
                            Color.Lerp(Color.Transparent, avatars[i].StrokeColor,
                                       avatars[i].HealthVisible),
                            6.0f, 6.0f + ((batchC.HealthBarFill.Width - 12) *
                                    (1.0f - avatars[i].HealthDisplay)));
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
            // Arrow positions must be computed before the three arrow layers read
            // TargeterPosition.
            PlaceTargeters();
            batchC.Texture.SetValue(batchC.TargetArrowShadow);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            vcount = 0;
            // Each avatar gets three depth slots, 1 + (3i - 12), (3i - 11) and (3i - 10) zBodge,
            // for shadow, arrow and indicator; avatar 0 uses -12 to -10 and avatar 1 uses -9 to
            // -7, so the slots never collide.
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent &&
                    avatars[i].TargeterVisibility > 0.0f) {
                    // Arrow size grows with TargeterVisibility; all three layers use the shadow
                    // texture's dimensions, so they are drawn the same size.
                    DrawBox(ref vcount,
                            avatars[i].TargeterPosition,
                            batchC.TargetArrowShadow.Width * 
                                avatars[i].TargeterVisibility,
                            batchC.TargetArrowShadow.Height *
                                avatars[i].TargeterVisibility,
                            1.0f + ((-12 + i * 3) * zBodge),
                            Color.Black,
                            0, 0);
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
            // The arrow itself uses the tint technique in the avatar's stroke colour.
            batchC.GameplayEffect.CurrentTechnique = batchC.TechTint;
            batchC.Texture.SetValue(batchC.TargetArrow);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            vcount = 0;
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent &&
                    avatars[i].TargeterVisibility > 0.0f) {
                    DrawBox(ref vcount,
                            avatars[i].TargeterPosition,
                            batchC.TargetArrowShadow.Width *
                                avatars[i].TargeterVisibility,
                            batchC.TargetArrowShadow.Height *
                                avatars[i].TargeterVisibility,
                            1.0f + ((-11 + i * 3) * zBodge),
                            avatars[i].StrokeColor,
                            0, 0);
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
            // The indicator layer is coloured by the targeter's weapon and reads TargeterWeapon
            // directly.
            batchC.Texture.SetValue(batchC.TargetArrowIndicator);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            vcount = 0;
            for (int i = 0; i < avatars.Length; ++i) {
                if (avatars[i].IsPresent &&
                    avatars[i].TargeterVisibility > 0.0f) {
                    DrawBox(ref vcount,
                            avatars[i].TargeterPosition,
                            batchC.TargetArrowShadow.Width *
                                avatars[i].TargeterVisibility,
                            batchC.TargetArrowShadow.Height *
                                avatars[i].TargeterVisibility,
                            1.0f + ((-10 + i * 3) * zBodge),
                            avatars[i].TargeterWeapon.IndicatorColor,
                            0, 0);
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
        }

        /// <summary>
        /// Places the bar 2 units below the avatar, scaled, and then clamps its centre so the whole
        /// bar stays inside the camera's safe rectangle. Widths are in texture pixels and are
        /// converted with the same 1.5/32 factor as the quads. The X clamps run max then min, so if
        /// the bar is wider than the safe area it ends up against the right edge.
        /// </summary>
        Vector2 HealthPosition(Vector2 position, float scale, float width,
                               float height) {
            width *= 1.5f / 32.0f;
            height *= 1.5f / 32.0f;
            position.Y -= 2f * scale;
            position.X = Math.Max(position.X,
                                  camera.SafeRectangle.Left + width * 0.5f);
            position.Y = Math.Max(position.Y,
                                  camera.SafeRectangle.Top + height * 0.5f);
            position.X = Math.Min(position.X,
                                  camera.SafeRectangle.Right - width * 0.5f);
            position.Y = Math.Min(position.Y,
                                  camera.SafeRectangle.Bottom - height * 0.5f);
            return position;
        }

        /// <summary>
        /// Appends one square, rotated quad of six vertices centred on position at slots
        /// vcount..vcount+5 and advances vcount by 6. size is a half-extent in texture pixels,
        /// converted at 1.5/32 world units per pixel; the caller must leave room in the 36-vertex
        /// array.
        /// </summary>
        void DrawQuad(ref int vcount,
                      Vector2 position,
                      float rotation,
                      float size,
                      float z,
                      Color color) {
            // For example, a half-extent of 32 pixels becomes 32 * 1.5 / 32 = 1.5 world units,
            // making a 3-unit square.
            size *= 1.5f / 32.0f;
            // Texture coordinate (0,0) is mapped to the corner at (-size, +size) before rotation,
            // so the texture's top edge is on the positive-Y side.
            vertices[vcount + 0] = new BatchC.
                Vertex(new Vector3(position + VertexPosition(-size, size,
                rotation), z), new Vector2(0, 0), color);
            vertices[vcount + 1] = new BatchC.
                Vertex(new Vector3(position + VertexPosition(-size, -size,
                rotation), z), new Vector2(0, 1), color);
            vertices[vcount + 2] = new BatchC.
                Vertex(new Vector3(position + VertexPosition(size, size,
                rotation), z), new Vector2(1, 0), color);
            // The second triangle reuses corners 2 and 1, so both triangles share the diagonal
            // with the same winding.
            vertices[vcount + 3] = vertices[vcount + 2];
            vertices[vcount + 4] = vertices[vcount + 1];
            vertices[vcount + 5] = new BatchC.
                Vertex(new Vector3(position + VertexPosition(size, -size,
                rotation), z), new Vector2(1, 1), color);
            vcount += 6;
        }

        /// <summary>
        /// Rotates (x, y) counterclockwise by rotation radians about the origin; for example
        /// rotation pi/2 turns (1, 0) into (0, 1).
        /// </summary>
        Vector2 VertexPosition(float x, float y, float rotation) {
            float sa = (float)Math.Sin(rotation);
            float ca = (float)Math.Cos(rotation);
            return new Vector2(x * ca - y * sa, x * sa + y * ca);
        }

        /// <summary>
        /// Appends an axis-aligned box of six vertices centred on position, with width and height
        /// in texture pixels. leftchop and rightchop cut pixels off each side and narrow the
        /// texture coordinates to match, so the remaining part is not stretched.
        /// </summary>
        void DrawBox(ref int vcount,
                     Vector2 position,
                     float width, float height, float z,
                     Color color, float leftchop, float rightchop) {
            // Texture fractions are computed from the pixel width before it is converted; with
            // width 64 and leftchop 6, leftp is 6/64, about 0.094.
            float leftp = leftchop / width;
            float rightp = 1 - rightchop / width;
            width *= 1.5f / 32.0f;
            height *= 1.5f / 32.0f;
            // Moves from the centre to the lower-left corner; the left chop then pushes that
            // corner right and narrows the box by both chops.
            position -= new Vector2(width * 0.5f, height * 0.5f);
            position.X += leftchop * 1.5f / 32.0f;
            width -= (leftchop + rightchop) * 1.5f / 32.0f;
            // The top-left vertex (higher Y) takes v = 0, so the texture's top row is drawn on the
            // positive-Y side, as in DrawQuad.
            vertices[vcount + 0] = new BatchC.
                Vertex(new Vector3(position + new Vector2(0, height), z),
                new Vector2(leftp, 0), color);
            vertices[vcount + 1] = new BatchC.
                Vertex(new Vector3(position + new Vector2(0, 0), z),
                new Vector2(leftp, 1), color);
            vertices[vcount + 2] = new BatchC.
                Vertex(new Vector3(position + new Vector2(width, height), z),
                new Vector2(rightp, 0), color);
            vertices[vcount + 3] = vertices[vcount + 2];
            vertices[vcount + 4] = vertices[vcount + 1];
            vertices[vcount + 5] = new BatchC.
                Vertex(new Vector3(position + new Vector2(width, 0), z),
                       new Vector2(rightp, 1), color);
            vcount += 6;
        }

        /// <summary>
        /// Appends a quad oriented by the orientation vector, with height running along it and
        /// width across it. The centre is pushed 27.5 pixels along the orientation, 27.5 * 1.5/32 ≈
        /// 1.29 world units at scale 1.
        /// </summary>
        void DrawMagnet(ref int vcount, Vector2 position, Vector2 orientation,
                        float width, float height, float scale,
                        float z, Color color) {
            width *= 1.5f / 32.0f * scale;
            height *= 1.5f / 32.0f * scale;
            Vector2 along = orientation;
            // across is the orientation turned a quarter turn counterclockwise, giving the quad's
            // second axis.
            Vector2 across = new Vector2(-along.Y, along.X);
            Vector2 p = position + along * 55.0f / 2.0f * 1.5f / 32.0f * scale;
            vertices[vcount + 0] = new BatchC.
                Vertex(new Vector3(p - across * width * 0.5f - along * height * 0.5f, z),
                       new Vector2(0.0f, 0.0f), color);
            vertices[vcount + 1] = new BatchC.
                Vertex(new Vector3(p - across * width * 0.5f + along * height * 0.5f, z),
                       new Vector2(0.0f, 1.0f), color);
            vertices[vcount + 2] = new BatchC.
                Vertex(new Vector3(p + across * width * 0.5f - along * height * 0.5f, z),
                       new Vector2(1.0f, 0.0f), color);
            vertices[vcount + 3] = vertices[vcount + 2];
            vertices[vcount + 4] = vertices[vcount + 1];
            vertices[vcount + 5] = new BatchC.
                Vertex(new Vector3(p + across * width * 0.5f + along * height * 0.5f, z),
                       new Vector2(1.0f, 1.0f), color);
            vcount += 6;
        }

        /// <summary>
        /// Draws every bumper inside the clip rectangle, grown by 2 units, as an unrotated white
        /// quad, flushing whenever the six-quad array fills.
        /// </summary>
        void DrawTrampolines(IServiceProvider services,
                             GraphicsDevice graphics,
                             RectangleF clipRect) {
            batchC.GameplayEffect.CurrentTechnique = batchC.TechColour;
            batchC.Texture.SetValue(batchC.Trampoline);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            // clipRect is a copy, so inflating it here does not affect the caller's rectangle or
            // the other draw routines.
            clipRect.Inflate(2f, 2f);
            int vcount = 0;
            foreach (Bumper bumper in level.Bumpers) {
                if (clipRect.Contains(bumper.Position)) {
                    // A half-extent of 128/3 pixels is exactly 2 world units (128/3 * 1.5/32 = 2),
                    // which matches the 2-unit clip margin.
                    DrawQuad(ref vcount, bumper.Position, 0f, 128.0f/3.0f,
                             level.Artwork.AvatarDepth, Color.White);
                    // Submits and restarts once the array is full, so any number of bumpers fits;
                    // the final partial batch is submitted after the loop.
                    if (vcount == vertices.Length) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                        vcount = 0;
                    }
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
        }

        /// <summary>
        /// Draws each trap in view as a gas cloud quad whose animation frame comes from the trap's
        /// normalised animation; each cloud is submitted separately because its texture frame may
        /// differ.
        /// </summary>
        void DrawGasClouds(IServiceProvider services,
                           GraphicsDevice graphics,
                           RectangleF clipRect) {
            batchC.GameplayEffect.CurrentTechnique = batchC.TechColour;
            // The half-extent is 2 * VisibleSize world units, so this 2-unit margin covers clouds
            // up to VisibleSize 1.
            clipRect.Inflate(2f, 2f);
            for (int l = 0; l < level.Traps.Count; ++l) {
                Trap trap = level.Traps[l];
                if (clipRect.Contains(trap.Position)) {
                    TrapData trapData = traps[l];
                    int ti;
                    // Phase 0 picks frame 0. Otherwise the frame is 1 + floor(n * L - 1) for L
                    // frames: with L = 8, n = 0.5 gives 4, and a tiny n such as 0.01 gives 0.
                    if (trapData.NormalizedAnimation == 0.0f) {
                        ti = 0;
                    } else {
                        ti = 1 + (int)
                             Math.Floor(trapData.NormalizedAnimation *
                                        batchC.GasCloud.Length - 1.0f);
                    }
                    // Clamping to L - 2 keeps the index in range; with L = 8 and n = 1 the raw 8
                    // becomes 6, so index L - 1 is never reached.
                    ti = Math.Min(ti, batchC.GasCloud.Length - 2);
                    batchC.Texture.SetValue(batchC.GasCloud[ti]);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    // 64/3 pixels is one world unit after the 1.5/32 conversion, so the quad's
                    // half-extent is 2 * VisibleSize units.
                    DrawQuad(ref vcount, trap.Position, 0f,
                             2.0f * trapData.VisibleSize * 64f/3f,
                             level.Artwork.AvatarDepth, Color.White);
                    graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                vertices, 0, vcount / 3,
                                                batchC.Vdecl);
                }
            }
        }

        /// <summary>
        /// Collects gates near the view, then draws an offset shadow pass and a pole pass over all
        /// of them, followed by one icon per gate whose visibility is above zero.
        /// </summary>
        void DrawGates(IServiceProvider services, GraphicsDevice graphics,
                       RectangleF clipRect) {
            // Poles sit 6 zBodge below AvatarDepth; shadows and icons share symbolZ, 16 zBodge
            // below it, below the avatar shadows at 10.
            float polesZ = level.Artwork.AvatarDepth - 
                                6.0f * zBodge;
            float symbolZ = level.Artwork.AvatarDepth - 
                                6.0f * zBodge - 4.0f * zBodge - 6.0f * zBodge;
            // The list is rebuilt each frame, so gates that leave the inflated view drop out of
            // all three passes.
            visibleGates.Clear();
            clipRect.Inflate(Gate.ClipRadius, Gate.ClipRadius);
            for (int k = 0; k < level.Gates.Count; ++k) {
                if (clipRect.Contains(level.Gates[k].Position)) {
                    visibleGates.Add(k);
                }
            }
            batchC.GameplayEffect.CurrentTechnique = batchC.TechColour;
            batchC.Texture.SetValue(batchC.GateShadow);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            // The shadow pass draws the poles again with the shadow texture, shifted by (0.15,
            // -0.15).
            DrawGatePoles(graphics, new Vector2(0.15f, -0.15f), symbolZ);
            batchC.Texture.SetValue(batchC.Gate);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            DrawGatePoles(graphics, new Vector2(0f,0f), polesZ);
            foreach (int i in visibleGates) {
                Gate gate = level.Gates[i];
                GateData gateData = gates[i];
                if (gateData.InterpVisible > 0.0f) {
                    Texture2D tex;
                    // Gates without a weapon show SpGateIcon; the others index WeaponIcon by the
                    // weapon's Index.
                    if (gateData.Weapon == null) {
                        tex = batchC.SpGateIcon;
                    } else {
                        tex = batchC.WeaponIcon[gateData.Weapon.Index];
                    }
                    batchC.Texture.SetValue(tex);
                    batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
                    int vcount = 0;
                    // The icon grows from nothing to a half-extent of 0.4 times the texture width
                    // as InterpVisible goes from 0 to 1.
                    float size = MathHelper.Lerp(0f, tex.Width * 0.5f * 0.8f,
                                                 gateData.InterpVisible);
                    DrawQuad(ref vcount, gate.Position, 0f, size, symbolZ,
                             GateIconColor);
                    graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                vertices, 0, vcount / 3,
                                                batchC.Vdecl);
                }
            }
        }

        /// <summary>
        /// Builds one quad per visible gate, aligned to the gate's direction and half-width normal,
        /// using whatever texture and technique the caller applied. It flushes when the 36-vertex
        /// array fills and again at the end.
        /// </summary>
        void DrawGatePoles(GraphicsDevice graphics, Vector2 offset, float z) {
            int vcount = 0;
            foreach (int i in visibleGates) {
                Gate gate = level.Gates[i];
                GateData gateData = gates[i];
                // Visibility blends the colour from dark translucent grey (64,64,64,64) at 0 to
                // white at 1.
                Color color = Color.Lerp(new Color(64, 64, 64, 64),
                                         Color.White, gateData.InterpVisible);
                Vector2 p = gate.Position + offset;
                // x spans half the gate texture's width along the reversed gate direction, and y
                // half its height along the half-width normal, both converted at 1.5/32 units per
                // pixel.
                Vector2 x = -gate.GetDirection() *
                    batchC.Gate.Width * 1.5f / 32.0f * 0.5f;
                Vector2 y = gate.GetHalfWidthNormal() * 
                    batchC.Gate.Height * 1.5f / 32.0f * 0.5f;
                vertices[vcount + 0] = new BatchC.
                    Vertex(new Vector3(p - x + y, z), new Vector2(0, 0), color);
                vertices[vcount + 1] = new BatchC.
                    Vertex(new Vector3(p - x - y, z), new Vector2(0, 1), color);
                vertices[vcount + 2] = new BatchC.
                    Vertex(new Vector3(p + x + y, z), new Vector2(1, 0), color);
                vertices[vcount + 3] = vertices[vcount + 2];
                vertices[vcount + 4] = vertices[vcount + 1];
                vertices[vcount + 5] = new BatchC.
                    Vertex(new Vector3(p + x - y, z), new Vector2(1, 1), color);
                vcount += 6;
                // With six vertices per gate, the array fills after six gates; it is submitted and
                // vcount restarts at 0.
                if (vcount == vertices.Length) {
                    graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                vertices, 0, vcount / 3,
                                                batchC.Vdecl);
                    vcount = 0;
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
        }

        /// <summary>
        /// Draws each health pickup that is in view and has a positive copied scale, as a white
        /// quad 6 zBodge below avatar depth, batching up to six per submit.
        /// </summary>
        void DrawHealth(IServiceProvider services,
                        GraphicsDevice graphics,
                        RectangleF clipRect) {
            batchC.GameplayEffect.CurrentTechnique = batchC.TechColour;
            batchC.Texture.SetValue(batchC.HealthPickup);
            batchC.GameplayEffect.CurrentTechnique.Passes[0].Apply();
            // A margin of 1.5 units keeps pickups centred just outside the view drawn, so their
            // edges still show.
            clipRect.Inflate(1.5f, 1.5f);
            int vcount = 0;
            for (int i = 0; i < level.Healths.Count; ++i) {
                Health health = level.Healths[i];
                HealthData healthData = this.health[i];
                if (clipRect.Contains(health.Position) &&
                    healthData.VisibleScale > 0.0f) {
                    // Half the texture width times VisibleScale gives the half-extent DrawQuad
                    // expects; for example, a 32-pixel texture at scale 1 becomes 16 pixels, or
                    // 0.75 world units.
                    float size = healthData.VisibleScale *
                                 batchC.HealthPickup.Width;
                    size *= 0.5f;
                    DrawQuad(ref vcount, health.Position, 0, size,
                             level.Artwork.AvatarDepth -
                             6.0f * zBodge,
                             Color.White);
                    // Flushes a full array so any number of pickups can be drawn; the remainder is
                    // submitted after the loop.
                    if (vcount == vertices.Length) {
                        graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    vertices, 0, vcount / 3,
                                                    batchC.Vdecl);
                        vcount = 0;
                    }
                }
            }
            if (vcount > 0) {
                graphics.DrawUserPrimitives(PrimitiveType.TriangleList,
                                            vertices, 0, vcount / 3,
                                            batchC.Vdecl);
            }
        }
    }
}
