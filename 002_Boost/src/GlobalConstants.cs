namespace Boost
{
	/// <summary>
	/// The fixed 1280x720 target that the interface is laid out in, in pixels.
	/// </summary>
	static class GlobalConstants
	{
		public const int TargetWidth = 1280;
		public const int TargetHeight = 720;
	}
}
