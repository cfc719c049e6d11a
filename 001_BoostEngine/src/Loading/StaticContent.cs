/*
 * Loads a shared ContentBatch on the first AddRef by calling the load function with the current
 * callback; later AddRef calls add to its count instead. When content.Release returns true the
 * instance is dropped, so the next AddRef loads it again. The callback can change only while
 * nothing is loaded, and one lock guards all of this.
 */
using System;

namespace Boost.Engine.Loading
{
	class StaticContent<T> where T : ContentBatch
	{
		object contentLock;
		Func<LoadContentCallback, T> loadContent;
		LoadContentCallback loadCallback;
		T content;

		public StaticContent(Func<LoadContentCallback, T> l)
		{
			contentLock = new object();
			loadContent = l;
		}

		public LoadContentCallback LoadContentCallback
		{
			get
			{
				return loadCallback;
			}
			set
			{
				lock (contentLock)
				{
					if (content != null)
						throw new InvalidOperationException();
					loadCallback = value;
				}
			}
		}

		public T Content { get { return content; } }

		public void AddRef()
		{
			lock (contentLock)
			{
				if (content == null)
					content = loadContent(loadCallback);
				else
					content.AddRef();
			}
		}

		public void Release()
		{
			lock (contentLock)
			{
				if (content.Release())
					content = null;
			}
		}
	}
}
