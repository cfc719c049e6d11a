/*
 * Commands for a movie renderer: start, stop, or render a frame.
 */
namespace Boost
{
	enum RenderMovieAction
	{
		Start,
		Stop,
		Render
	}
}
