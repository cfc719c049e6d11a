/*
 * Lists the five kinds of level that can be played.
 */
namespace Boost
{
	enum LevelType
	{
		Singleplayer,
		Multiplayer,
		PracticeCube,
		Trial,
		Credits
	}
}
