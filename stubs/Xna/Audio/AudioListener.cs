// Stand-in for XNA 4.0's AudioListener and AudioEmitter (Microsoft.Xna.Framework.Audio): plain holders of 3D values.
namespace Microsoft.Xna.Framework.Audio
{
	public class AudioListener
	{
		public Vector3 Position { get; set; }
		public Vector3 Velocity { get; set; }
		public Vector3 Forward { get; set; }
		public Vector3 Up { get; set; }
	}

	public class AudioEmitter
	{
		public Vector3 Position { get; set; }
		public Vector3 Velocity { get; set; }
		public Vector3 Forward { get; set; }
		public Vector3 Up { get; set; }
		public float DopplerScale { get; set; }
	}
}
