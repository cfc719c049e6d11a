/*
 * Collects glyph quads and draws them all with one indexed triangle-list call through a
 * FontEffect. TexFont.DrawString calls EnsureBufferSpace for the whole string, then calls
 * AddCharacter once per glyph at the current counts. Render draws everything added since the last
 * Reset without clearing the counts, so callers call Reset to start a new batch. The effect gains
 * a reference in the constructor and loses it in Dispose.
 */
using Boost.Engine.Calculate;
using Boost.Engine.Lifetime;
using BP = Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Boost.Engine.Font
{
	public class FontBatch : IDisposable
	{
		private GraphicsDevice graphicsDevice;
		private FontEffect content;
		private TexFont font;

		/// <summary>
		/// One corner of a glyph quad: a pixel position, a glyph cell and a colour; the far corners
		/// carry the next cell index, so Cell counts whole cells.
		/// </summary>
		struct FontVertex
		{
			public BP.Short2 Position;
			public BP.Short2 Cell;
			public Color Colour;

			public FontVertex(short x, short y, short cellx, short celly, Color colour)
			{
				Position = new BP.Short2(x, y);
				Cell = new BP.Short2(cellx, celly);
				Colour = colour;
			}
		}

		FontVertex[] vertices;
		short[] indices;
		/// <summary>
		/// These are the numbers of vertices and indices in use; the arrays may be longer.
		/// </summary>
		int vertex, index;

		public FontBatch(GraphicsDevice graphics, FontEffect c, TexFont tf)
		{
			graphicsDevice = graphics;
			content = c;
			font = tf;
			// Starting room for eight characters, at four vertices and six indices each.
			vertices = new FontVertex[32];
			indices = new short[48];
			vertex = 0;
			index = 0;
			SafeAddRef.AddRef(content);
		}

		public void Dispose()
		{
			content.Release();
		}

		public Rectangle MeasureString(Microsoft.Xna.Framework.Point point, string s)
		{
			return font.MeasureString(point, s);
		}

		public Rectangle MeasureString(int x, int y, string s)
		{
			return font.MeasureString(x, y, s);
		}

		public void DrawString(Microsoft.Xna.Framework.Point point, string s, Color colour)
		{
			font.DrawString(this, point, s, colour);
		}

		public void DrawString(int x, int y, string s, Color colour)
		{
			font.DrawString(this, x, y, s, colour);
		}

		public void Reset()
		{
			vertex = 0;
			index = 0;
		}

		public void Render()
		{
			Render(1);
		}

		public void Render(float alpha)
		{
			if (vertex > 0 && index > 0)
			{
				content.Viewport.SetValue(new Vector2(graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height));
				content.CellSize.SetValue(font.GetCellSize());
				content.Texture.SetValue(font.GetTexture());
				content.Alpha.SetValue(alpha);

				content.Effect.CurrentTechnique.Passes[0].Apply();
				// Each character added six indices, so index / 3 is the triangle count, two per
				// glyph.
				graphicsDevice.DrawUserIndexedPrimitives<FontVertex>(PrimitiveType.TriangleList, vertices, 0, vertex, indices, 0, index / 3, content.Vdecl);
			}
		}

		internal void EnsureBufferSpace(int characters)
		{
			// Grows each array to the next power of two of the size needed and copies only the
			// used entries; with 28 vertices in use and 3 characters, 40 are needed and the array
			// becomes 64.
			if (vertex + characters * 4 > vertices.Length)
			{
				var newVertices = new FontVertex[MathEx.NextPowerOfTwo(vertex + characters * 4)];
				Array.Copy(vertices, newVertices, vertex);
				vertices = newVertices;
			}
			if (index + characters * 6 > indices.Length)
			{
				var newIndices = new short[MathEx.NextPowerOfTwo(index + characters * 6)];
				Array.Copy(indices, newIndices, index);
				indices = newIndices;
			}
		}

		internal void AddCharacter(short x, short y, short width, short height, short cellx, short celly, Color colour)
		{
			// Writes without bounds checks, so EnsureBufferSpace must already have reserved the
			// room; the corners are (x, y), (x, y + height), (x + width, y) and the opposite
			// corner.
			vertices[vertex] = new FontVertex(x, y, cellx, celly, colour);
			vertices[vertex + 1] = new FontVertex(x, (short)(y + height), cellx, (short)(celly + 1), colour);
			vertices[vertex + 2] = new FontVertex((short)(x + width), y, (short)(cellx + 1), celly, colour);
			vertices[vertex + 3] = new FontVertex((short)(x + width), (short)(y + height), (short)(cellx + 1), (short)(celly + 1), colour);
			// Two triangles, 0-1-2 and 2-1-3, share the quad's diagonal; index values are shorts,
			// so vertex numbers above 32767 do not fit.
			indices[index] = (short)(vertex);
			indices[index + 1] = (short)(vertex + 1);
			indices[index + 2] = (short)(vertex + 2);
			indices[index + 3] = (short)(vertex + 2);
			indices[index + 4] = (short)(vertex + 1);
			indices[index + 5] = (short)(vertex + 3);
			vertex += 4;
			index += 6;
		}
	}
}
