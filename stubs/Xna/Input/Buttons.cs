// Stand-in for XNA 4.0's Buttons and GamePadDeadZone enums (Microsoft.Xna.Framework.Input): the names the game uses.
using System;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// From LeftShoulder on, the bit values differ from XNA's, and some XNA names, such as
	/// LeftStick, are missing.
	/// </summary>
	[Flags]
	public enum Buttons
	{
		DPadUp = 1 << 0,
		DPadDown = 1 << 1,
		DPadLeft = 1 << 2,
		DPadRight = 1 << 3,
		Start = 1 << 4,
		Back = 1 << 5,
		LeftShoulder = 1 << 6,
		RightShoulder = 1 << 7,
		A = 1 << 8,
		B = 1 << 9,
		X = 1 << 10,
		Y = 1 << 11,
		LeftTrigger = 1 << 12,
		RightTrigger = 1 << 13,
		LeftThumbstickUp = 1 << 14,
		LeftThumbstickDown = 1 << 15,
		LeftThumbstickLeft = 1 << 16,
		LeftThumbstickRight = 1 << 17,
		RightThumbstickUp = 1 << 18,
		RightThumbstickDown = 1 << 19,
		RightThumbstickLeft = 1 << 20,
		RightThumbstickRight = 1 << 21,
	}

	public enum GamePadDeadZone
	{
		Circular,
	}
}
