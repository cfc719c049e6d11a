// Stand-in for XNA 4.0's VertexBuffer (Microsoft.Xna.Framework.Graphics): keeps the data it is given; nothing is drawn.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class VertexBuffer : IDisposable
	{
		readonly VertexDeclaration vertexDeclaration;
		readonly int vertexCount;
		Array data;

		public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage usage)
		{
			this.vertexDeclaration = vertexDeclaration;
			this.vertexCount = vertexCount;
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
