/*
 * Runs queued delegates one at a time, in order, on one thread-pool worker that waits on this
 * object's monitor while the queue is empty; exceptions from a delegate are swallowed, and Dispose
 * ends the worker, dropping anything still queued.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal class BackgroundWorkQueue : IDisposable
{
	private Queue<QueuedAction> queue;

	internal BackgroundWorkQueue()
	{
		queue = new Queue<QueuedAction>();
		ThreadPool.QueueUserWorkItem(ProcessQueue);
	}

	private void ProcessQueue(object state)
	{
		while (true)
		{
			QueuedAction action;
			lock (this)
			{
				Queue<QueuedAction> pending = queue;
				if (pending == null)
				{
					break;
				}
				if (pending.Count == 0)
				{
					Monitor.Wait(this);
					continue;
				}
				action = pending.Dequeue();
			}
			try
			{
				action();
			}
			catch
			{
			}
		}
	}

	internal void Enqueue(QueuedAction action)
	{
		lock (this)
		{
			queue.Enqueue(action);
			// The worker waits only when the queue is empty, so a pulse is needed only when this
			// item brings the count to one.
			if (queue.Count == 1)
			{
				Monitor.Pulse(this);
			}
		}
	}

	public void Dispose()
	{
		lock (this)
		{
			queue = null;
			Monitor.Pulse(this);
		}
	}
}
