// Stand-in for XNA 4.0's Video and MediaState (Microsoft.Xna.Framework.Media): a placeholder movie, no file read,
// that lasts a few seconds.
using System;

namespace Microsoft.Xna.Framework.Media
{
	public sealed class Video
	{
		// ContentManager.Load<Video> creates it through this constructor.
		internal Video()
		{
		}

		internal TimeSpan Length { get { return TimeSpan.FromSeconds(3); } }
	}

	public enum MediaState
	{
		Stopped,
		Playing,
	}
}
