namespace Boost
{
	/// <summary>
	/// The instruction topics in menu order. Demo comes first, so it is the default.
	/// </summary>
	enum InstructionsItems
	{
		Demo,
		Controls,
		Gates,
		PowerAttacks,
		Checkpoints,
		Hazards
	}
}
