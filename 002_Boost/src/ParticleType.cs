/*
 * Lists particle kinds, with boost and death pairs; Count equals 10.
 */
namespace Boost
{
	enum ParticleType
	{
		BlueBoost,
		BlueDeath,
		GreenBoost,
		GreenDeath,
		RedBoost,
		RedDeath,
		YellowBoost,
		YellowDeath,
		GasSphereSmoke,

		HealthPowerup,

		Count
	}
}
