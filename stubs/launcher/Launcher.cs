// Stands in for Android starting the app: finds the activity in Pelviria.dll marked
// [Activity(MainLauncher = true)], creates it and runs its OnCreate on the main thread (the
// activities it starts run after it), then keeps the app running until it quits. The stand-ins
// print each page shown ("[page] ...") and each dialog ("[alert] ...", answered from standard input).
//
//   mono stubs/launcher/bin/Debug/net48/Launcher.exe [--data <folder>]
//
// --data is the app's data folder (FileSystem.AppDataDirectory); default ./pelviria-data.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;

public static class Launcher
{
	/// <summary>Starts the app on a fresh phone whose data folder is dataFolder, and returns once
	/// the launcher activity's OnCreate, and the activities it starts, have run.</summary>
	public static void Start(string dataFolder)
	{
		Headless.Ui.Reset();
		Headless.Phone.AppDataDirectory = dataFolder;
		Type launcher = typeof(Pelviria.App).Assembly.GetTypes().Single(t =>
			typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
		Headless.Ui.StartActivity(launcher);
	}

	static int Main(string[] args)
	{
		string dataFolder = "pelviria-data";
		if (args.Length == 2 && args[0] == "--data")
			dataFolder = args[1];
		else if (args.Length != 0)
		{
			Console.Error.WriteLine("usage: Launcher.exe [--data <folder>]");
			return 2;
		}

		Start(dataFolder);
		while (Headless.Ui.IsRunning)
			Thread.Sleep(200);
		return 0;
	}
}
