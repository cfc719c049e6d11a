/*
 * Loads a bitmap font from a binary metrics file and a PNG of the same name, then lays strings out
 * either to measure them or to emit glyph quads into a FontBatch. The pen position uses fixed
 * point with Q fractional bits. Advances, kerning, glyph edges, ascender, descender and line
 * height are therefore in 1/64 pixel, while width, height and the offsets are whole pixels.
 * MeasureString and DrawString walk a string the same way. Every character but the last advances
 * the pen and adds kerning against the next one, and a newline returns to the starting x and moves
 * down a line.
 */
using Boost.Engine.Lifetime;
using BP = Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace Boost.Engine.Font
{
	public class TexFont : IDisposable
	{
		/// <summary>
		/// Round is half a pixel (32), used to round to the nearest pixel; RoundUp is 63, used to
		/// round up to a whole pixel.
		/// </summary>
		private const int Q = 6;
		private const int Round = 1 << (Q - 1);
		private const int RoundUp = (1 << Q) - 1;

		private Texture2D texture;

		short ascender;
		short descender;
		short lineHeight;
		short width;
		short height;
		short offsetX;
		short offsetY;
		float cellWidth;
		float cellHeight;

		Dictionary<uint, CharInfo> characters;
		Dictionary<KernPair, short> kerning;

		/// <summary>
		/// Private, so instances come only from Open.
		/// </summary>
		TexFont()
		{
			characters = new Dictionary<uint, CharInfo>();
			kerning = new Dictionary<KernPair, short>();
		}

		public static TexFont Open(string filename, Func<string, Stream> openStream, Func<string, Texture2D> loadTexture2D)
		{
			var tf = new TexFont();
			// The texture path is the metrics path with its extension changed, so fonts/ui.bin
			// pairs with fonts/ui.png.
			tf.texture = loadTexture2D(Path.ChangeExtension(filename, ".png"));

			// Disposing the BinaryReader also closes the opened stream; values are read
			// little-endian in exactly this order.
			using (var r = new BinaryReader(openStream(filename)))
			{
				r.ReadBytes(4); // version
				tf.ascender = r.ReadInt16();
				tf.descender = r.ReadInt16();
				tf.lineHeight = r.ReadInt16();
				tf.width = r.ReadInt16();
				tf.height = r.ReadInt16();
				tf.offsetX = r.ReadInt16();
				tf.offsetY = r.ReadInt16();
				tf.cellWidth = r.ReadSingle();
				tf.cellHeight = r.ReadSingle();

				var nchars = r.ReadInt32();
				for (int i = 0; i < nchars; i++)
				{
					var c = r.ReadUInt32();
					var ci = new CharInfo();
					ci.Left = r.ReadInt16();
					ci.Right = r.ReadInt16();
					ci.Advance = r.ReadInt16();
					ci.CellX = r.ReadInt16();
					ci.CellY = r.ReadInt16();
					// Dictionary.Add throws on a repeated character code, and the kerning loop
					// below does the same for a repeated pair.
					tf.characters.Add(c, ci);
				}

				var nkerns = r.ReadInt32();
				for (int i = 0; i < nkerns; i++)
				{
					var kp = new KernPair();
					kp.CharA = r.ReadUInt32();
					kp.CharB = r.ReadUInt32();
					var value = r.ReadInt16();
					tf.kerning.Add(kp, value);
				}
			}

			return tf;
		}

		public void Dispose()
		{
			// Only drops the texture reference; the Texture2D itself is not disposed here.
			texture = null;
		}

		public bool IsNewline(uint c)
		{
			return c == '\n';
		}

		CharInfo GetChar(uint c)
		{
			CharInfo a;
			// Characters missing from the font fall back to '?'; if '?' is missing too, the
			// indexer throws KeyNotFoundException.
			if (!characters.TryGetValue(c, out a))
				a = characters['?'];
			return a;
		}

		short GetKerning(uint a, uint b)
		{
			var kp = new KernPair() { CharA = a, CharB = b };
			short value;
			// A pair with no entry in the table kerns by zero.
			if (!kerning.TryGetValue(kp, out value))
				value = 0;
			return value;
		}

		public Rectangle MeasureString(Point point, string s)
		{
			return MeasureString(point.X, point.Y, s);
		}

		public Rectangle MeasureString(int x, int y, string s)
		{
			// With x = 10 the pen starts at 640; a glyph with Left 0, Right 128 and Advance 192
			// gives l = 640 and r = 768, and moves the pen to 832.
			x <<= Q; y <<= Q;
			var ox = x;
			int l = int.MaxValue, t = y - ascender, r = int.MinValue, b = y - descender;

			for (int i = 0; i < s.Length - 1; i++)
			{
				var c = (uint)s[i];

				if (!IsNewline(c))
				{
					var ci = GetChar(c);
					l = Math.Min(l, x + ci.Left);
					r = Math.Max(r, x + ci.Right);
					x += ci.Advance;
					x += GetKerning(c, s[i + 1]);
				}
				else
				{
					x = ox;
					// Adds the line height, then rounds up to a whole pixel: y = 640 with
					// lineHeight 1000 gives 1703 >> 6 = 26, so the next line starts at 1664.
					y = ((y + lineHeight + RoundUp) >> Q) << Q;
					t = Math.Min(t, y - ascender);
					b = Math.Max(b, y - descender);
				}
			}

			if (s.Length > 0)
			{
				var c = (uint)s[s.Length - 1];

				if (!IsNewline(c))
				{
					var ci = GetChar(c);
					l = Math.Min(l, x + ci.Left);
					r = Math.Max(r, x + ci.Right);
				}
			}

			// A string with no ink (empty or only newlines) yields a zero-width rectangle at the
			// start point instead of int.MinValue and int.MaxValue bounds.
			if (l > r)
			{
				l = x;
				r = x;
			}

			// Left and top round down while right and bottom round up, so partly covered pixels
			// fall inside; r = 768 gives (768 + 63) >> 6 = 12.
			l >>= Q;
			t >>= Q;
			r = (r + RoundUp) >> Q;
			b = (b + RoundUp) >> Q;

			return new Rectangle(l, t, r - l, b - t);
		}

		internal void DrawString(FontBatch batch, Point point, string s, Color colour)
		{
			DrawString(batch, point.X, point.Y, s, colour);
		}

		internal void DrawString(FontBatch batch, int x, int y, string s, Color colour)
		{
			// Reserves one quad per character, newlines included, even though newlines add none.
			batch.EnsureBufferSpace(s.Length);

			x <<= Q; y <<= Q;
			var ox = x;

			for (int i = 0; i < s.Length - 1; i++)
			{
				var c = (uint)s[i];

				if (!IsNewline(c))
				{
					var ci = GetChar(c);
					// Rounds the pen to the nearest pixel before adding the pixel offset: x = 680
					// gives (680 + 32) >> 6 = 11; every quad uses the font's same width and
					// height.
					var px = (short)(((x + Round) >> Q) + offsetX);
					var py = (short)(((y + Round) >> Q) + offsetY);

					batch.AddCharacter(px, py, width, height, ci.CellX, ci.CellY, colour);

					x += ci.Advance;
					x += GetKerning(c, s[i + 1]);
				}
				else
				{
					x = ox;
					y = ((y + lineHeight + RoundUp) >> Q) << Q;
				}
			}

			if (s.Length > 0)
			{
				var c = (uint)s[s.Length - 1];

				if (!IsNewline(c))
				{
					var ci = GetChar(c);
					var px = (short)(((x + Round) >> Q) + offsetX);
					var py = (short)(((y + Round) >> Q) + offsetY);

					batch.AddCharacter(px, py, width, height, ci.CellX, ci.CellY, colour);
				}
			}
		}

		internal Vector2 GetCellSize()
		{
			return new Vector2(cellWidth, cellHeight);
		}

		internal Texture2D GetTexture()
		{
			return texture;
		}

		/// <summary>
		/// Left, Right and Advance are in 1/64 pixel; CellX and CellY locate the glyph's cell in
		/// the texture.
		/// </summary>
		struct CharInfo
		{
			public short Left;
			public short Right;
			public short Advance;
			public short CellX;
			public short CellY;
		}

		struct KernPair
		{
			public uint CharA;
			public uint CharB;
		}
	}
}
