// Stand-in for XNA 4.0's Vector3 (Microsoft.Xna.Framework): real maths, public fields, 12-byte sequential layout.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3(Vector2 v, float z)
		{
			X = v.X;
			Y = v.Y;
			Z = z;
		}

		public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 UnitY { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 UnitZ { get { return new Vector3(0f, 0f, 1f); } }

		public float LengthSquared()
		{
			return X * X + Y * Y + Z * Z;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3 Normalize(Vector3 v)
		{
			float inv = 1f / (float)Math.Sqrt(v.LengthSquared());
			return new Vector3(v.X * inv, v.Y * inv, v.Z * inv);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator -(Vector3 v)
		{
			return new Vector3(-v.X, -v.Y, -v.Z);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public bool Equals(Vector3 other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && this == (Vector3)obj;
		}

		public override int GetHashCode()
		{
			// XNA adds the three components' hashes; this mixes them with XOR and factors 31 and
			// 961, so the values differ from XNA's.
			return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 961);
		}

		public override string ToString()
		{
			return "{X:" + X + " Y:" + Y + " Z:" + Z + "}";
		}
	}
}
