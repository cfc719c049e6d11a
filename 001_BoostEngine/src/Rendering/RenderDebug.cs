/*
 * Draws debug lines and text by filling pooled buffers from Services.RenderingService and handing
 * them back to it to render. Callers set the effect and camera, then call Begin, any MoveTo and
 * LineTo calls, and End. LineTo appends segment endpoints to the current DebugBuffer and queues it
 * when it is full. DrawText queues one DebugText per call, drawn with the SpriteBatch that
 * SpriteBatchService creates. Each buffer takes its own reference on the effect in Reset and
 * releases it after rendering, so the effect stays alive while queued buffers wait.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Boost.Engine.Lifetime;

namespace Boost.Engine.Rendering
{
	public class RenderDebug : IDisposable
	{
		DebugEffect content;
		IRenderCamera camera;
		DebugBuffer currentBuffer;
		Vector3 currentPosition;

		public RenderDebug()
		{
			// DebugText.Render looks up the SpriteBatch by this type.
			Services.RenderingService.AddService(typeof(SpriteBatchService), new SpriteBatchService());
		}

		public void Dispose()
		{
			SafeRelease.Release(ref content);
		}

		public void SetContent(DebugEffect content)
		{
			// Releases the old effect before taking a reference on the new one; passing null
			// leaves no effect held.
			SafeRelease.Release(ref this.content);
			this.content = content;
			SafeAddRef.AddRef(this.content);
		}

		public void SetCamera(IRenderCamera camera)
		{
			this.camera = camera;
		}

		public void Begin()
		{
			// LineTo writes into currentBuffer, so Begin must come first; the pen also starts at
			// the origin here.
			currentBuffer = Services.RenderingService.GetBuffer<DebugBuffer>();
			currentBuffer.Reset(content, camera);
			currentPosition = Vector3.Zero;
		}

		public void MoveTo(float x, float y)
		{
			MoveTo(new Vector3(x, y, 0));
		}

		public void MoveTo(float x, float y, float z)
		{
			MoveTo(new Vector3(x, y, z));
		}

		public void MoveTo(Vector2 position)
		{
			MoveTo(new Vector3(position, 0));
		}

		public void MoveTo(Vector3 position)
		{
			currentPosition = position;
		}

		public void LineTo(float x, float y, Color color)
		{
			LineTo(new Vector3(x, y, 0), color);
		}

		public void LineTo(float x, float y, float z, Color color)
		{
			LineTo(new Vector3(x, y, z), color);
		}

		public void LineTo(Vector2 position, Color color)
		{
			LineTo(new Vector3(position, 0), color);
		}

		public void LineTo(Vector3 position, Color color)
		{
			// Flushes once two more vertices would reach 256, so a buffer holds at most 254
			// vertices, or 127 segments: at Count 254 the test is 256 >= 256.
			if (currentBuffer.Count + 2 >= DebugBuffer.VerticesPerBuffer)
			{
				Services.RenderingService.Render(currentBuffer);
				currentBuffer = Services.RenderingService.GetBuffer<DebugBuffer>();
				currentBuffer.Reset(content, camera);
			}

			// Each segment stores both of its endpoints, and moving the pen to the end chains
			// successive LineTo calls into a polyline.
			currentBuffer.Vertices[currentBuffer.Count++] = new DebugVertex(currentPosition, color);
			currentBuffer.Vertices[currentBuffer.Count++] = new DebugVertex(position, color);
			MoveTo(position);
		}

		public void End()
		{
			// An empty buffer is queued too, so it drops its effect reference and is recycled; it
			// draws nothing.
			if (currentBuffer != null)
			{
				Services.RenderingService.Render(currentBuffer);
				currentBuffer = null;
			}
		}

		public void DrawText(float x, float y, string text, Color color)
		{
			DrawText(new Vector2(x, y), text, color);
		}

		public void DrawText(Vector2 position, string text, Color color)
		{
			// Queued at once, so text needs no Begin or End and uses the effect and camera current
			// at the call.
			var debugText = Services.RenderingService.GetBuffer<DebugText>();
			debugText.Reset(content, camera);
			debugText.Position = position;
			debugText.String = text;
			debugText.Color = color;
			Services.RenderingService.Render(debugText);
		}

		struct DebugVertex
		{
			public Vector3 Position;
			public Color Color;

			public DebugVertex(Vector3 position, Color color)
			{
				Position = position;
				Color = color;
			}
		}

		class SpriteBatchService : IRenderService, IDisposable
		{
			public SpriteBatch SpriteBatch;

			public void Attach(IServiceProvider services, GraphicsDevice graphics)
			{
				// The SpriteBatch exists only after the rendering service attaches this service
				// with a device.
				SpriteBatch = new SpriteBatch(graphics);
			}

			public void Dispose()
			{
				SafeDispose.Dispose(ref SpriteBatch);
			}
		}

		class DebugBuffer : IRenderBuffer
		{
			public const int VerticesPerBuffer = 256;

			public DebugVertex[] Vertices;
			public int Count;

			DebugEffect content;
			IRenderCamera camera;

			public DebugBuffer()
			{
				Vertices = new DebugVertex[VerticesPerBuffer];
			}

			public void Reset(DebugEffect content, IRenderCamera camera)
			{
				// Takes a reference that Render later drops; old vertices stay in the array but
				// Count hides them.
				this.content = content;
				SafeAddRef.AddRef(this.content);
				this.camera = camera;
				Count = 0;
			}

			public void Render(IServiceProvider services, GraphicsDevice graphics)
			{
				// Unloaded effects and empty buffers draw nothing but still drop the reference;
				// content is then null, so rendering this buffer again draws nothing until the
				// next Reset.
				if (content != null && content.IsLoaded && Count > 0)
				{
					content.Effect.Parameters["World"].SetValue(Matrix.Identity);
					content.Effect.Parameters["View"].SetValue(camera.ViewMatrix);
					content.Effect.Parameters["Projection"].SetValue(camera.ProjectionMatrix);
					content.Effect.Techniques[0].Passes[0].Apply();

					graphics.DrawUserPrimitives(PrimitiveType.LineList, Vertices, 0, Count/2, content.Vdecl);
				}

				SafeRelease.Release(ref content);
			}
		}

		class DebugText : IRenderBuffer
		{
			public Vector2 Position;
			public string String;
			public Color Color;

			DebugEffect content;
			IRenderCamera camera;

			public void Reset(DebugEffect content, IRenderCamera camera)
			{
				this.content = content;
				SafeAddRef.AddRef(this.content);
				this.camera = camera;
			}

			public void Render(IServiceProvider services, GraphicsDevice graphics)
			{
				if (content != null && content.IsLoaded)
				{
					var spriteBatch = services.GetService<SpriteBatchService>().SpriteBatch;

					// Maps clip space to pixels as x * hw + hw and -y * hh + hh: on a 1280 by 720
					// back buffer, clip (0, 0) lands at (640, 360) and clip (1, 1) at (1280, 0).
					// Vector2.Transform does no divide by w, so this matches the screen when w is
					// 1.
					var hw = graphics.PresentationParameters.BackBufferWidth * 0.5f;
					var hh = graphics.PresentationParameters.BackBufferHeight * 0.5f;

					var worldToScreen = camera.ViewMatrix * camera.ProjectionMatrix;
					worldToScreen *= new Matrix(hw, 0, 0, 0, 0, -hh, 0, 0, 0, 0, 1, 0, hw, hh, 0, 1);

					spriteBatch.Begin();
					var screenPosition = Vector2.Transform(Position, worldToScreen);
					spriteBatch.DrawString(content.Font, String, screenPosition, Color);
					spriteBatch.End();
				}

				SafeRelease.Release(ref content);
			}
		}
	}
}
