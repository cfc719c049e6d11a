// Stand-in for XNA 4.0's Vector2 (Microsoft.Xna.Framework): real maths, public fields, 8-byte sequential layout.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 Zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 UnitX { get { return new Vector2(1f, 0f); } }

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public float LengthSquared()
		{
			return X * X + Y * Y;
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static Vector2 Normalize(Vector2 v)
		{
			float inv = 1f / v.Length();
			return new Vector2(v.X * inv, v.Y * inv);
		}

		// Row vector times matrix (the translation row M41, M42 applies).
		public static Vector2 Transform(Vector2 v, Matrix m)
		{
			return new Vector2(
				v.X * m.M11 + v.Y * m.M21 + m.M41,
				v.X * m.M12 + v.Y * m.M22 + m.M42);
		}

		// Rotates v by q. Safe when v and result are the same variable.
		public static void Transform(ref Vector2 v, ref Quaternion q, out Vector2 result)
		{
			float x = v.X;
			float y = v.Y;
			float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			float xy = q.X * q.Y, wz = q.W * q.Z;
			float rx = x * (1f - 2f * (yy + zz)) + y * (2f * (xy - wz));
			float ry = x * (2f * (xy + wz)) + y * (1f - 2f * (xx + zz));
			result.X = rx;
			result.Y = ry;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static Vector2 operator -(Vector2 v)
		{
			return new Vector2(-v.X, -v.Y);
		}

		public static Vector2 operator *(Vector2 v, float s)
		{
			return new Vector2(v.X * s, v.Y * s);
		}

		public static Vector2 operator *(float s, Vector2 v)
		{
			return new Vector2(v.X * s, v.Y * s);
		}

		public static Vector2 operator /(Vector2 v, float s)
		{
			return new Vector2(v.X / s, v.Y / s);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector2 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			// XNA adds the two components' hashes; this mixes them with XOR and a factor of 31, so
			// the values differ from XNA's.
			return X.GetHashCode() ^ (Y.GetHashCode() * 31);
		}

		public override string ToString()
		{
			return "{X:" + X + " Y:" + Y + "}";
		}
	}
}
