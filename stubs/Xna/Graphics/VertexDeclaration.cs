// Stand-in for XNA 4.0's VertexDeclaration and VertexElement (Microsoft.Xna.Framework.Graphics): keeps the layout it is given.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public class VertexDeclaration : IDisposable
	{
		readonly int vertexStride;
		readonly VertexElement[] elements;

		public VertexDeclaration(int vertexStride, params VertexElement[] elements)
		{
			this.vertexStride = vertexStride;
			this.elements = elements;
		}

		/// <summary>
		/// Does nothing here, while XNA's Dispose releases the declaration as a graphics resource.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public struct VertexElement
	{
		readonly int offset;
		readonly VertexElementFormat format;
		readonly VertexElementUsage usage;
		readonly int usageIndex;

		public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex)
		{
			this.offset = offset;
			this.format = elementFormat;
			this.usage = elementUsage;
			this.usageIndex = usageIndex;
		}
	}
}
