// Stands in for Android's activity manager: creates activities and runs their OnCreate on the main
// thread, keeps the task's back stack, applies the launch mode of [Activity], and finishes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Headless
{
	internal static class Activities
	{
		static readonly List<Activity> stack = new List<Activity>();
		static int pendingStarts;

		public static Activity Current
		{
			get { lock (stack) return stack.LastOrDefault(); }
		}

		/// <summary>True while an activity runs or is about to start.</summary>
		public static bool Alive
		{
			get { lock (stack) return stack.Count > 0 || pendingStarts > 0; }
		}

		/// <summary>Creates the activity and runs its OnCreate (on the main thread).</summary>
		public static Activity Launch(Type type)
		{
			AppPackage.Install(type);
			LaunchMode mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
			Activity existing = stack.LastOrDefault(a => a.GetType() == type);
			if (existing != null && (mode == LaunchMode.SingleTask || (mode == LaunchMode.SingleTop && existing == Current)))
			{
				// The running instance gets the intent instead of a new activity being made; for
				// SingleTask the activities above it are finished.
				foreach (Activity above in stack.Skip(stack.IndexOf(existing) + 1).ToList())
					above.Finish();
				existing.PerformNewIntent(new Intent(null));
				return existing;
			}

			var activity = (Activity)Activator.CreateInstance(type);
			lock (stack)
				stack.Add(activity);
			activity.PerformCreate();
			return activity;
		}

		/// <summary>Activity.StartActivity: the new activity starts after the current callback returns.</summary>
		public static void Start(Type type)
		{
			lock (stack)
				pendingStarts++;
			MainLoop.Post(() =>
			{
				lock (stack)
					pendingStarts--;
				Launch(type);
			});
		}

		public static void Finish(Activity activity)
		{
			bool removed;
			lock (stack)
				removed = stack.Remove(activity);
			if (removed)
				activity.PerformFinish();
		}

		/// <summary>The process ends: every activity goes without callbacks.</summary>
		public static void Clear()
		{
			lock (stack)
			{
				stack.Clear();
				pendingStarts = 0;
			}
		}
	}
}
