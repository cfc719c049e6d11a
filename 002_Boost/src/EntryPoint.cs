using Boost.Engine;
using Boost.Engine.Calculate;
using Boost.Engine.Loading;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Diagnostics;

namespace Boost
{
#if WINDOWS || XBOX
	//
	// class EntryPoint
	// contains the entry point to the program
	//
	static class EntryPoint
	{
		/// <summary>
		/// May be used by the game to profile execution time
		/// </summary>
		public static long UpdateTicks;
		public static long AudioTicks;
		public static long BeginFrameTicks;
		public static long RenderTicks;
		public static long EndFrameTicks;
		public static long TotalTicks;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		public static int Main(string[] arguments)
		{
			// throw an exception when NaN is detected
			ThrowNaN.Enable();

			// initialize the rendering and loading services
			using (RenderingService renderer = Services.RenderingService = new RenderingService())
			using (LoadingService loader = Services.LoadingService = new LoadingService())
			using (AudioService audio = Globals.AudioService = new AudioService())
			using (BoostGame game = Globals.Game = new BoostGame())
			{
				// initialize XNA services
				XnaFramework.Initialize();
				XnaGamerServices.Initialize();

				// calculate accurate DT
				Stopwatch timer = new Stopwatch();
				timer.Start();

				// loop until exited
				while (!Globals.Game.IsQuitting && !Services.RenderingService.IsGameWindowClosed)
				{
					// run the XNA framework game loop
					XnaFramework.Update();

					// run the XNA gamer services game loop
					XnaGamerServices.Update();

					// read total ticks
					TotalTicks = timer.ElapsedTicks;

					// seconds elapsed
					double time = timer.Elapsed.TotalSeconds;

					// restart timer
					timer.Reset(); timer.Start();

					// update storage
					if (Globals.Storage != null)
						Globals.Storage.Update();

					// call game update method
					Globals.Game.Update(time);

					// now profile time
					UpdateTicks = timer.ElapsedTicks;

					// invoke audio update ourselves just-in-time for rendering
					Globals.AudioService.AudioFrame();

					// profile audio
					AudioTicks = timer.ElapsedTicks - UpdateTicks;

					// begin a rendering frame
					Services.RenderingService.BeginFrame(Color.Black);

					// profile begin rendering
					BeginFrameTicks = timer.ElapsedTicks - UpdateTicks - AudioTicks;

					// call game render method
					Globals.Game.Render(time);

					// profile render
					RenderTicks = timer.ElapsedTicks - UpdateTicks - AudioTicks - BeginFrameTicks;

					// end the rendering frame
					Services.RenderingService.EndFrame();

					// profile end rendering
					EndFrameTicks = timer.ElapsedTicks - UpdateTicks - AudioTicks - BeginFrameTicks - RenderTicks;
				}
			}

			// exit normally
			return 0;
		}
	}
#endif
}
