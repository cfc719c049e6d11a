// Stand-in for XNA 4.0's GraphicsAdapter (Microsoft.Xna.Framework.Graphics): one default adapter, nothing else.
namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class GraphicsAdapter
	{
		static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

		GraphicsAdapter()
		{
		}

		public static GraphicsAdapter DefaultAdapter
		{
			get { return defaultAdapter; }
		}
	}
}
