// Stand-in for XNA 4.0's IndexBuffer (Microsoft.Xna.Framework.Graphics): keeps the data it is given; nothing is drawn.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class IndexBuffer : IDisposable
	{
		readonly IndexElementSize indexElementSize;
		readonly int indexCount;
		Array data;

		public IndexBuffer(GraphicsDevice graphicsDevice, IndexElementSize indexElementSize, int indexCount, BufferUsage usage)
		{
			this.indexElementSize = indexElementSize;
			this.indexCount = indexCount;
		}

		public void SetData<T>(T[] data) where T : struct
		{
			this.data = data;
		}

		public void Dispose()
		{
		}
	}
}
