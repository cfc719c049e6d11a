/*
 * Holds the shader, its named parameters and the vertex layout used to draw font glyphs, all
 * loaded through a shared ContentBatch. DoLoadContent must run before the parameter fields are
 * read. DoUnloadContent drops the effect reference and disposes the vertex declaration. Both the
 * loaded state and the reference count come from the batch.
 */
using System;

using Microsoft.Xna.Framework.Graphics;

using Boost.Engine.Lifetime;
using Boost.Engine.Loading;

namespace Boost.Engine.Font
{
    public class FontEffect : IReferenceCount
    {

        #region Fields
        
        private ContentBatch batch;

        #endregion Fields

        #region Properties
        
        internal Effect Effect;
        internal EffectParameter Texture;
        internal EffectParameter Viewport;
        internal EffectParameter CellSize;
        internal EffectParameter Alpha;
        internal VertexDeclaration Vdecl;
        
        public Boolean IsLoaded { get { return batch.IsLoaded; } }

        #endregion Properties

        #region Methods

        public FontEffect(ContentBatch b)
        {
            batch = b;
        }

        public void DoLoadContent()
        {
            Effect = batch.LoadXnaContent<Effect>(@"/engine/fontEffect.fx");
            Texture = Effect.Parameters["Texture"];
            Viewport = Effect.Parameters["Viewport"];
            CellSize = Effect.Parameters["CellSize"];
            Alpha = Effect.Parameters["Alpha"];
            // Each vertex is 12 bytes: two 16-bit position shorts at offset 0, two 16-bit texture
            // coordinate shorts at 4, and a packed 4-byte color at 8.
            Vdecl = new VertexDeclaration(12, new VertexElement[]{
                    new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
                    new VertexElement(4, VertexElementFormat.Short2, VertexElementUsage.TextureCoordinate, 0),
                    new VertexElement(8, VertexElementFormat.Color, VertexElementUsage.Color, 0)
                });
        }

        public void DoUnloadContent()
        {
            Effect = null;
            SafeDispose.Dispose(ref Vdecl);
        }

        /// <summary>
        /// AddRef and Release forward to the batch, so this effect lives exactly as long as the
        /// batch's count allows.
        /// </summary>
        public void AddRef() { batch.AddRef(); }

        public Boolean Release() { return batch.Release(); }

        #endregion Methods
    }
}
