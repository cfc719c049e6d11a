/*
 * Defines numeric collision categories, registers each with the physics world, then declares which
 * category pairs are linked. Players are linked with every other category and with each other.
 * Dynamic level bodies are linked with static, kinematic and other dynamic bodies. No other pairs
 * are linked here, such as static with kinematic or sensor with dynamic.
 */
namespace Boost
{
	internal static class CollisionFilter
	{
		public const int None = 0;
		public const int Player = 1;
		public const int LevelStatic = 2;
		public const int LevelSensor = 3;
		public const int LevelKinematic = 4;
		public const int LevelDynamic = 5;
		public const int ScreenBorder = 6;

		public static void SetupCollision(Box2D.XNA.World physics)
		{
			// None is registered as a category too, even though no link below refers to it.
			physics.CreateCategory(CollisionFilter.None);

			physics.CreateCategory(CollisionFilter.Player);
			physics.CreateCategory(CollisionFilter.LevelStatic);
			physics.CreateCategory(CollisionFilter.LevelSensor);
			physics.CreateCategory(CollisionFilter.LevelKinematic);
			physics.CreateCategory(CollisionFilter.LevelDynamic);
			physics.CreateCategory(CollisionFilter.ScreenBorder);

			physics.CreateLink(CollisionFilter.Player, CollisionFilter.Player);
			physics.CreateLink(CollisionFilter.Player, CollisionFilter.LevelStatic);
			physics.CreateLink(CollisionFilter.Player, CollisionFilter.LevelSensor);
			physics.CreateLink(CollisionFilter.Player, CollisionFilter.LevelKinematic);
			physics.CreateLink(CollisionFilter.Player, CollisionFilter.LevelDynamic);
			physics.CreateLink(CollisionFilter.Player, CollisionFilter.ScreenBorder);

			// Dynamic level bodies get no link to sensors or the screen border; only players have
			// those.
			physics.CreateLink(CollisionFilter.LevelDynamic, CollisionFilter.LevelStatic);
			physics.CreateLink(CollisionFilter.LevelDynamic, CollisionFilter.LevelKinematic);
			physics.CreateLink(CollisionFilter.LevelDynamic, CollisionFilter.LevelDynamic);
		}
	}
}
