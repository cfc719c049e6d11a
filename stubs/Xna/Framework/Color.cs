// Stand-in for XNA 4.0's Color (Microsoft.Xna.Framework): 4 bytes R,G,B,A in memory order; ctors clamp.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Color : IEquatable<Color>
	{
		byte r;
		byte g;
		byte b;
		byte a;

		public Color(int r, int g, int b)
			: this(r, g, b, 255)
		{
		}

		public Color(int r, int g, int b, int a)
		{
			this.r = ClampByte(r);
			this.g = ClampByte(g);
			this.b = ClampByte(b);
			this.a = ClampByte(a);
		}

		public Color(float r, float g, float b)
			: this(r, g, b, 1f)
		{
		}

		// Channels in 0..1, clamped, rounded to the nearest byte.
		public Color(float r, float g, float b, float a)
		{
			this.r = UnitToByte(r);
			this.g = UnitToByte(g);
			this.b = UnitToByte(b);
			this.a = UnitToByte(a);
		}

		public Color(Vector4 v)
			: this(v.X, v.Y, v.Z, v.W)
		{
		}

		public byte A { get { return a; } }

		public static Color Black { get { return new Color(0, 0, 0, 255); } }
		public static Color Blue { get { return new Color(0, 0, 255, 255); } }
		public static Color Green { get { return new Color(0, 128, 0, 255); } }
		public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
		public static Color LightSkyBlue { get { return new Color(135, 206, 250, 255); } }
		public static Color Red { get { return new Color(255, 0, 0, 255); } }
		public static Color SteelBlue { get { return new Color(70, 130, 180, 255); } }
		public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255, 255); } }
		public static Color WhiteSmoke { get { return new Color(245, 245, 245, 255); } }

		public Vector4 ToVector4()
		{
			return new Vector4(r / 255f, g / 255f, b / 255f, a / 255f);
		}

		// Per channel, amount clamped to 0..1, in 16.16 fixed point rounded down.
		public static Color Lerp(Color from, Color to, float amount)
		{
			amount = MathHelper.Clamp(amount, 0f, 1f);
			int t = (int)(amount * 65536f);
			return new Color(
				from.r + (((to.r - from.r) * t) >> 16),
				from.g + (((to.g - from.g) * t) >> 16),
				from.b + (((to.b - from.b) * t) >> 16),
				from.a + (((to.a - from.a) * t) >> 16));
		}

		// Scales every channel (alpha too), clamped to 0..255; a scale of 1 gives the same colour.
		public static Color operator *(Color c, float scale)
		{
			return new Color(
				(int)(c.r * scale),
				(int)(c.g * scale),
				(int)(c.b * scale),
				(int)(c.a * scale));
		}

		public static bool operator ==(Color x, Color y)
		{
			return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
		}

		public static bool operator !=(Color x, Color y)
		{
			return !(x == y);
		}

		public bool Equals(Color other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Color && this == (Color)obj;
		}

		public override int GetHashCode()
		{
			return r | (g << 8) | (b << 16) | (a << 24);
		}

		public override string ToString()
		{
			return "{R:" + r + " G:" + g + " B:" + b + " A:" + a + "}";
		}

		static byte ClampByte(int v)
		{
			if (v < 0)
				return 0;
			if (v > 255)
				return 255;
			return (byte)v;
		}

		static byte UnitToByte(float v)
		{
			if (!(v > 0f))
				return 0;
			if (v >= 1f)
				return 255;
			return (byte)(v * 255f + 0.5f);
		}
	}
}
