/*
 * Chooses whether a sprite is drawn stretched or tiled.
 */
namespace Boost
{
	enum SpriteType
	{
		Stretch,
		Tile
	}
}
