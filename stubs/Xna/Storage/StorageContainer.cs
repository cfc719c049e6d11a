// Stand-in for XNA 4.0's StorageContainer (Microsoft.Xna.Framework.Storage): a folder; files in it are real files.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	public sealed class StorageContainer : IDisposable
	{
		private string folder;

		internal StorageContainer(string folder)
		{
			this.folder = folder;
		}

		public bool FileExists(string file)
		{
			return File.Exists(Path.Combine(folder, file));
		}

		public Stream OpenFile(string file, FileMode fileMode, FileAccess fileAccess)
		{
			return File.Open(Path.Combine(folder, file), fileMode, fileAccess);
		}

		public void Dispose()
		{
		}
	}
}
