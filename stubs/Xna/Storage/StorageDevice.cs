// Stand-in for XNA 4.0's StorageDevice (Microsoft.Xna.Framework.Storage): one device, a folder on disk named by the
// environment variable BOOST_STORAGE (default: "storage" under the working directory). Every Begin* completes at once.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
	public sealed class StorageDevice
	{
		private string folder;

		private StorageDevice(string folder)
		{
			this.folder = folder;
		}

		public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
		{
			string folder = Environment.GetEnvironmentVariable("BOOST_STORAGE");
			if (string.IsNullOrEmpty(folder))
				folder = Path.Combine(Directory.GetCurrentDirectory(), "storage");
			return Completed.Finish(new StorageDevice(folder), callback, state);
		}

		public static StorageDevice EndShowSelector(IAsyncResult result)
		{
			return (StorageDevice)((Completed)result).Result;
		}

		// The container is a sub-folder named after displayName, created when needed.
		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			string path = Path.Combine(folder, displayName);
			Directory.CreateDirectory(path);
			return Completed.Finish(new StorageContainer(path), callback, state);
		}

		public StorageContainer EndOpenContainer(IAsyncResult result)
		{
			return (StorageContainer)((Completed)result).Result;
		}

		// An operation that has already finished, with a signalled wait handle.
		private sealed class Completed : IAsyncResult
		{
			public object Result;
			private object state;
			private WaitHandle handle = new ManualResetEvent(true);

			public static IAsyncResult Finish(object result, AsyncCallback callback, object state)
			{
				Completed completed = new Completed();
				completed.Result = result;
				completed.state = state;
				if (callback != null)
					callback(completed);
				return completed;
			}

			public object AsyncState { get { return state; } }
			public WaitHandle AsyncWaitHandle { get { return handle; } }
			public bool CompletedSynchronously { get { return true; } }
			public bool IsCompleted { get { return true; } }
		}
	}
}
