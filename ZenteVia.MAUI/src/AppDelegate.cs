/*
 * Registers the app delegate that builds the MAUI app, logging each startup step.
 */
using Foundation;
using UIKit;

namespace ZenteVia.MAUI;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp()
	{
		try
		{
			System.Diagnostics.Debug.WriteLine("[App] CreateMauiApp start");
			var app = MauiProgram.CreateMauiApp();
			System.Diagnostics.Debug.WriteLine("[App] CreateMauiApp done");
			return app;
		}
		catch (Exception ex)
		{
			System.Diagnostics.Debug.WriteLine("[App] CreateMauiApp FAILED: " + ex);
			// Rethrows after logging so startup still fails with the original stack.
			throw;
		}
	}
}
