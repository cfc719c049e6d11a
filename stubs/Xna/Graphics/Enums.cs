// Stand-ins for XNA 4.0's graphics enums (Microsoft.Xna.Framework.Graphics): only the values the code uses.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum GraphicsProfile
	{
		Reach,
	}

	public enum SurfaceFormat
	{
		Color,
	}

	/// <summary>
	/// Depth16 is 0 here, unlike XNA, where DepthFormat.None is 0 and Depth16 is 1.
	/// </summary>
	public enum DepthFormat
	{
		Depth16,
		Depth24,
	}

	public enum PresentInterval
	{
		Default,
		One,
	}

	public enum RenderTargetUsage
	{
		PreserveContents,
	}

	[Flags]
	public enum ClearOptions
	{
		Target = 1,
		DepthBuffer = 2,
	}

	public enum PrimitiveType
	{
		TriangleList,
		LineList,
	}

	public enum BufferUsage
	{
		WriteOnly,
	}

	public enum IndexElementSize
	{
		SixteenBits,
	}

	public enum VertexElementFormat
	{
		Vector2,
		Vector3,
		Color,
		Short2,
	}

	public enum VertexElementUsage
	{
		Position,
		Color,
		TextureCoordinate,
	}

	public enum SpriteSortMode
	{
		Immediate,
	}

	public enum Blend
	{
		Zero,
		SourceColor,
	}
}
