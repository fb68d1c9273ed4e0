using Foundation;
using UIKit;

namespace ZenteVia.MAUI;

public class Program
{
	// This is the main entry point of the application.
	static void Main(string[] args)
	{
		try
		{
			System.Diagnostics.Debug.WriteLine("[App] UIApplication.Main entering");
			// Log every first-chance exception, with extra stack detail when UIKit
			// is touched from a background thread.
			AppDomain.CurrentDomain.FirstChanceException += (s, e) =>
			{
				// Only UIKit thread violations get the full stack plus the current thread's stack,
				// since the exception trace alone may not show the caller.
				if (e.Exception is UIKitThreadAccessException)
					System.Diagnostics.Debug.WriteLine($"[App] FirstChance: {e.Exception}\nStack:\n{e.Exception.StackTrace}\nCurrent:\n{Environment.StackTrace}");
				else
					System.Diagnostics.Debug.WriteLine("[App] FirstChance: " + e.Exception);
			};

			// if you want to use a different Application Delegate class from "AppDelegate"
			// you can specify it here.
			UIApplication.Main(args, null, typeof(AppDelegate));
			System.Diagnostics.Debug.WriteLine("[App] UIApplication.Main returned");
		}
		catch (Exception ex)
		{
			System.Diagnostics.Debug.WriteLine("[App] UIApplication.Main threw: " + ex);
			Console.WriteLine(ex);
			// Writes crash.log in the user's home folder, overwriting any earlier file.
			var path = System.IO.Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "crash.log");
			System.IO.File.WriteAllText(path, ex.ToString());
			// Rethrow so the process still terminates after the crash details are saved.
			throw;
		}
	}
}
