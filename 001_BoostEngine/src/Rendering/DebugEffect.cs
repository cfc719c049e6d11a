/*
 * Loads the debug shader, a sprite font and a position-plus-color vertex layout through a shared
 * ContentBatch, and releases them again on unload. Its loaded state and reference count come from
 * that batch, so several owners can share one instance.
 */
using System;

using Microsoft.Xna.Framework.Graphics;

using Boost.Engine.Loading;
using Boost.Engine.Lifetime;

namespace Boost.Engine.Rendering
{
    public class DebugEffect : IReferenceCount
    {
        #region Fields

        private ContentBatch batch;

        #endregion Fields

        #region Properties

        internal Effect Effect;
        internal SpriteFont Font;
        internal VertexDeclaration Vdecl;

        public Boolean IsLoaded { get { return batch.IsLoaded; } }

        #endregion Properties

        #region Methods

        public DebugEffect(ContentBatch b)
        {
            batch = b;
        }

        public void DoLoadContent()
        {
            Effect = batch.LoadXnaContent<Effect>(@"engine\debugEffect.fx");
            Font = batch.LoadXnaContent<SpriteFont>(@"engine\debugFont.spritefont");
            // Each vertex is 16 bytes: a three-float position in bytes 0 to 11, then a packed
            // 4-byte color at 12.
            Vdecl = new VertexDeclaration(16, new VertexElement[]{
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0)
                });

        }

        public void DoUnloadContent()
        {
            Font = null;
            Effect = null;
            SafeDispose.Dispose(ref Vdecl);
        }

        /// <summary>
        /// Counting is left to the batch rather than kept here.
        /// </summary>
        public void AddRef() { batch.AddRef(); }

        public Boolean Release() { return batch.Release(); }

        #endregion Methods
    }
}
