// The stand-ins' own device controls for tests and the launcher (no outside API): run code on the
// main thread, wait for the app, see the current activity and page, start and reset the "phone".
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Headless
{
	public static class Ui
	{
		static readonly TimeSpan DefaultWait = TimeSpan.FromSeconds(20);
		static readonly TimeSpan RunLimit = TimeSpan.FromMinutes(2);
		static readonly List<Exception> errors = new List<Exception>();

		/// <summary>Changes on each Reset; work queued for an earlier app is dropped.</summary>
		internal static int Generation { get; private set; }

		/// <summary>False once every activity has finished (back out of the app, or Application.Quit).</summary>
		public static bool IsRunning => Activities.Alive;

		/// <summary>Exceptions that reached the main loop (on a device each would end the app).</summary>
		public static IReadOnlyList<Exception> Errors
		{
			get { lock (errors) return errors.ToArray(); }
		}

		/// <summary>Runs the action on the main thread and waits for it; its exception is rethrown.</summary>
		public static void Run(Action action) => MainLoop.Send(action, RunLimit);

		/// <summary>Runs the function on the main thread and returns its result.</summary>
		public static T Run<T>(Func<T> function)
		{
			T result = default(T);
			MainLoop.Send(() => result = function(), RunLimit);
			return result;
		}

		/// <summary>Starts the async function on the main thread and waits until its task completes
		/// (its awaits go on on the main thread); its exception is rethrown.</summary>
		public static void Await(Func<Task> function, TimeSpan? timeout = null)
		{
			Task task = Run(function);
			if (!((IAsyncResult)task).AsyncWaitHandle.WaitOne(timeout ?? DefaultWait))
				throw new TimeoutException("The task did not complete within " + (timeout ?? DefaultWait) + ".");
			task.GetAwaiter().GetResult();
		}

		/// <summary>Waits until the condition, evaluated on the main thread, holds (an exception counts
		/// as false). Default timeout 20 s. Not on the main thread.</summary>
		public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
		{
			if (MainLoop.IsMainThread)
				throw new InvalidOperationException("WaitUntil cannot be called on the main thread.");
			DateTime end = DateTime.UtcNow + (timeout ?? DefaultWait);
			while (true)
			{
				bool holds;
				try { holds = Run(condition); }
				catch (Exception) { holds = false; }
				if (holds)
					return true;
				if (DateTime.UtcNow >= end)
					return false;
				Thread.Sleep(25);
			}
		}

		/// <summary>Waits until nothing is queued on the main thread (work awaiting the network or a
		/// timer is not queued). Default timeout 20 s. Not on the main thread.</summary>
		public static bool WaitIdle(TimeSpan? timeout = null) => MainLoop.WaitIdle(timeout ?? DefaultWait);

		/// <summary>The host starts an activity: creates it and runs its OnCreate on the main thread.
		/// Returns once the activities that OnCreate starts have run their OnCreate too, the app they
		/// load has started and its page is shown, and the main thread is idle (at most 20 s more).</summary>
		public static Android.App.Activity StartActivity(Type activityType)
		{
			Android.App.Activity activity = Run(() => Activities.Launch(activityType));
			Run(() => { });  // the activities it started
			Run(() => { });  // what their OnCreate posted: the app's start, the first page
			WaitIdle();
			return activity;
		}

		/// <summary>A fresh phone, as after the app's process ended: every activity, the application
		/// and its page gone, MessagingCenter subscriptions, the dialog log, queued barcodes and the
		/// errors cleared, timers stopped, the network back to Internet. Dialogs.Handler and the data
		/// folder are kept.</summary>
		public static void Reset()
		{
			Run(() =>
			{
				Generation++;
				Activities.Clear();
				Screen.Clear();
				Application.ClearCurrent();
				typeof(MessagingCenter).GetMethod("ClearSubscribers",
					System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.Invoke(null, null);
				Dialogs.ClearLog();
				Phone.Reset();
				lock (errors)
					errors.Clear();
			});
		}

		/// <summary>Application.Quit: every activity finishes.</summary>
		internal static void Quit()
		{
			while (Activities.Current != null)
				Activities.Current.Finish();
		}

		internal static void ReportCrash(Exception e)
		{
			lock (errors)
				errors.Add(e);
			Output.Error("[crash] " + e);
		}
	}

	/// <summary>Lines the stand-ins print, one writer at a time.</summary>
	internal static class Output
	{
		static readonly object gate = new object();

		public static void Line(string text)
		{
			lock (gate)
			{
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
		}

		public static void Error(string text)
		{
			lock (gate)
			{
				Console.Error.WriteLine(text);
				Console.Error.Flush();
			}
		}
	}
}
