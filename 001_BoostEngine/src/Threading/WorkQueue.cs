/*
 * A first-in first-out queue shared between threads, guarded by a lock on the inner Queue. Enqueue
 * signals notEmpty after unlocking; TryDequeue returns false and default(T) when the queue is
 * empty.
 */
using System.Collections.Generic;

namespace Boost.Engine.Threading
{
	public class WorkQueue<T>
	{
		Queue<T> queue;
		ConditionVariable notEmpty;

		public WorkQueue()
		{
			queue = new Queue<T>();
			notEmpty = new ConditionVariable();
		}

		public void Enqueue(T item)
		{
			lock (queue)
			{
				queue.Enqueue(item);
			}
			notEmpty.Signal();
		}

		public bool TryDequeue(out T item)
		{
			lock (queue)
			{
				if (queue.Count == 0)
				{
					item = default(T);
					return false;
				}

				item = queue.Dequeue();
				return true;
			}
		}

		public T WaitDequeue()
		{
			lock (queue)
			{
				// Checks the count again after every wake, so a wake that still finds the queue
				// empty goes back to waiting.
				while (queue.Count == 0)
					notEmpty.Wait(queue);

				return queue.Dequeue();
			}
		}
	}
}
