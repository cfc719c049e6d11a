// Stand-in for XNA 4.0's GraphicsDevice (Microsoft.Xna.Framework.Graphics): keeps its settings and draws nothing.
// Present() with PresentInterval.One waits out the rest of a 1/60 s frame, like vsync; tests can set
// GraphicsDevice.WaitForVerticalSync = false to turn that wait off.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Graphics
{
	public class GraphicsDevice : IDisposable
	{
		// When false, Present() returns at once.
		public static bool WaitForVerticalSync = true;

		PresentationParameters presentationParameters;
		Viewport viewport;
		VertexBuffer vertexBuffer;
		RenderTarget2D renderTarget;
		long nextFrame;

		public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile, PresentationParameters presentationParameters)
		{
			this.presentationParameters = presentationParameters;
			viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		public event EventHandler<EventArgs> DeviceResetting;
		public event EventHandler<EventArgs> DeviceReset;
		public event EventHandler<EventArgs> Disposing;

		public Viewport Viewport
		{
			get { return viewport; }
		}

		public PresentationParameters PresentationParameters
		{
			get { return presentationParameters; }
		}

		// The display is taken to be the size of the back buffer.
		public DisplayMode DisplayMode
		{
			get { return new DisplayMode(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight); }
		}

		public IndexBuffer Indices { get; set; }

		public void Reset(PresentationParameters presentationParameters)
		{
			if (DeviceResetting != null)
				DeviceResetting(this, EventArgs.Empty);
			this.presentationParameters = presentationParameters;
			SetRenderTarget(renderTarget);
			if (DeviceReset != null)
				DeviceReset(this, EventArgs.Empty);
		}

		public void Clear(ClearOptions options, Color color, float depth, int stencil)
		{
		}

		public void Present()
		{
			if (!WaitForVerticalSync || presentationParameters.PresentationInterval != PresentInterval.One)
				return;
			long frame = Stopwatch.Frequency / 60;
			long now = Stopwatch.GetTimestamp();
			// More than a frame late: start counting frames again from now.
			if (now - nextFrame > frame)
				nextFrame = now;
			while (true)
			{
				long left = nextFrame - Stopwatch.GetTimestamp();
				if (left <= 0)
					break;
				if (left * 1000 / Stopwatch.Frequency >= 2)
					Thread.Sleep(1);
				else
					Thread.Yield();
			}
			nextFrame += frame;
		}

		public void SetVertexBuffer(VertexBuffer vertexBuffer)
		{
			this.vertexBuffer = vertexBuffer;
		}

		// The viewport follows the target: the render target's size, or the back buffer's for null.
		public void SetRenderTarget(RenderTarget2D renderTarget)
		{
			this.renderTarget = renderTarget;
			if (renderTarget != null)
				viewport = new Viewport(0, 0, renderTarget.Width, renderTarget.Height);
			else
				viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
		{
		}

		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount, VertexDeclaration vertexDeclaration) where T : struct
		{
		}

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount, VertexDeclaration vertexDeclaration) where T : struct
		{
		}

		public void Dispose()
		{
			if (Disposing != null)
				Disposing(this, EventArgs.Empty);
		}
	}
}
