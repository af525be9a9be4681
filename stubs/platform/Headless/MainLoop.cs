// Stands in for Android's main (UI) thread and its looper: one thread that runs, in order, what is
// posted to it, with a SynchronizationContext so that awaits started on it come back to it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Headless
{
	internal static class MainLoop
	{
		static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static Thread thread;
		static bool running;

		public static bool IsMainThread => Thread.CurrentThread == thread;

		public static void Post(Action action)
		{
			lock (gate)
			{
				EnsureStarted();
				queue.Enqueue(action);
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Runs the action on the main thread and waits for it; inline when already there.</summary>
		public static void Send(Action action, TimeSpan timeout)
		{
			if (IsMainThread)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { action(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				});
				if (!done.Wait(timeout))
					throw new TimeoutException("The main thread did not run the action within " + timeout + ".");
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>True once nothing is queued and nothing runs on the main thread.</summary>
		public static bool WaitIdle(TimeSpan timeout)
		{
			if (IsMainThread)
				throw new InvalidOperationException("WaitIdle cannot be called on the main thread.");
			DateTime end = DateTime.UtcNow + timeout;
			lock (gate)
			{
				EnsureStarted();
				while (queue.Count > 0 || running)
				{
					TimeSpan left = end - DateTime.UtcNow;
					if (left <= TimeSpan.Zero)
						return false;
					Monitor.Wait(gate, left);
				}
				return true;
			}
		}

		static void EnsureStarted()
		{
			if (thread != null)
				return;
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new MainContext());
			while (true)
			{
				Action action;
				lock (gate)
				{
					running = false;
					while (queue.Count == 0)
					{
						Monitor.PulseAll(gate);
						Monitor.Wait(gate);
					}
					action = queue.Dequeue();
					running = true;
				}
				try
				{
					action();
				}
				catch (Exception e)
				{
					// On a device an exception that reaches the looper ends the app; here it is
					// printed and kept (Ui.Errors), and the loop goes on.
					Ui.ReportCrash(e);
				}
				SynchronizationContext.SetSynchronizationContext(new MainContext());
			}
		}

		sealed class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state) => MainLoop.Send(() => d(state), Timeout.InfiniteTimeSpan);

			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
