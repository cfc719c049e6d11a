// Stand-in for XNA 4.0's TitleContainer (Microsoft.Xna.Framework): opens real files relative to the program's folder;
// '\' and '/' both work as separators.
using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
	public static class TitleContainer
	{
		public static Stream OpenStream(string name)
		{
			string relative = name.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
			return File.OpenRead(Path.Combine(AppContext.BaseDirectory, relative));
		}
	}
}
