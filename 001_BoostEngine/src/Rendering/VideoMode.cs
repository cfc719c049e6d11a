/*
 * Holds a window mode, a size in pixels and a title-safe rectangle. An explicit size makes the
 * safe area the whole size. A DisplayMode always gives Fullscreen, and a Viewport supplies its own
 * safe area.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boost.Engine.Rendering
{
	public struct VideoMode
	{
		public static readonly VideoMode ApplicationWindow = new VideoMode(WindowMode.ApplicationWindow, 1, 1);

		public WindowMode WindowMode { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public Rectangle TitleSafeArea { get; private set; }

		/// <summary>
		/// Calling this() zeroes the struct first, which lets the constructor assign the struct's
		/// auto-properties.
		/// </summary>
		public VideoMode(WindowMode wm, int width, int height)
			: this()
		{
			WindowMode = wm;
			Width = width;
			Height = height;
			TitleSafeArea = new Rectangle(0, 0, width, height);
		}

		public VideoMode(DisplayMode mode)
			: this()
		{
			WindowMode = WindowMode.Fullscreen;
			Width = mode.Width;
			Height = mode.Height;
			TitleSafeArea = mode.TitleSafeArea;
		}

		public VideoMode(WindowMode wm, Viewport viewport)
			: this()
		{
			WindowMode = wm;
			Width = viewport.Width;
			Height = viewport.Height;
			TitleSafeArea = viewport.TitleSafeArea;
		}
	}
}
