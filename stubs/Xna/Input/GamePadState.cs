// Stand-in for XNA 4.0's GamePadState, GamePadThumbSticks and GamePadTriggers (Microsoft.Xna.Framework.Input):
// a pad's state made from the set of buttons held down; sticks and triggers follow from those buttons.
namespace Microsoft.Xna.Framework.Input
{
	public struct GamePadState
	{
		private Buttons buttons;
		private bool connected;

		internal GamePadState(Buttons buttons)
		{
			this.buttons = buttons;
			connected = true;
		}

		public bool IsConnected { get { return connected; } }

		public bool IsButtonDown(Buttons button)
		{
			return (buttons & button) == button;
		}

		/// <summary>
		/// Stick axes are only -1, 0 or 1 and triggers only 0 or 1 here, while a real XNA pad
		/// reports values in between.
		/// </summary>
		public GamePadThumbSticks ThumbSticks
		{
			get
			{
				return new GamePadThumbSticks(
					Stick(Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickUp),
					Stick(Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight, Buttons.RightThumbstickDown, Buttons.RightThumbstickUp));
			}
		}

		public GamePadTriggers Triggers
		{
			get { return new GamePadTriggers(Axis(Buttons.LeftTrigger), Axis(Buttons.RightTrigger)); }
		}

		// Up is +Y, as in XNA.
		private Vector2 Stick(Buttons left, Buttons right, Buttons down, Buttons up)
		{
			return new Vector2(Axis(right) - Axis(left), Axis(up) - Axis(down));
		}

		private float Axis(Buttons button)
		{
			return IsButtonDown(button) ? 1f : 0f;
		}
	}

	public struct GamePadThumbSticks
	{
		private Vector2 left;
		private Vector2 right;

		internal GamePadThumbSticks(Vector2 left, Vector2 right)
		{
			this.left = left;
			this.right = right;
		}

		public Vector2 Left { get { return left; } }
		public Vector2 Right { get { return right; } }
	}

	public struct GamePadTriggers
	{
		private float left;
		private float right;

		internal GamePadTriggers(float left, float right)
		{
			this.left = left;
			this.right = right;
		}

		public float Left { get { return left; } }
		public float Right { get { return right; } }
	}
}
