/*
 * Sets the main window's minimum and starting size, then hides the scene titlebar's title and
 * toolbar once a native UIWindow exists. ActivateWindow asks UIKit to activate an existing
 * window's scene session.
 */
using AppKit;
using UIKit;

namespace ZenteVia.MAUI.Services.Platform;

public sealed class MacPlatformWindowService : IPlatformWindowService
{
    public void ConfigureMainWindow(Microsoft.Maui.Controls.Window window)
    {
        window.MinimumWidth = 1024;
        window.MinimumHeight = 768;
        window.Width = 1366;
        window.Height = 1024;

        if (window.Handler != null)
        {
            ApplyMacTitlebarSettings();
        }
        else
        {
            // Without a handler there is no native window yet, so titlebar settings wait for
            // HandlerChanged; this subscription stays attached and reapplies on each change.
            window.HandlerChanged += (_, _) => ApplyMacTitlebarSettings();
        }

        void ApplyMacTitlebarSettings()
        {
            if (window.Handler?.PlatformView is UIWindow nativeWindow)
            {
                var titlebar = nativeWindow.WindowScene?.Titlebar;

                if (titlebar != null)
                {
                    titlebar.TitleVisibility = UITitlebarTitleVisibility.Hidden;
                    titlebar.Toolbar = null;
                }
            }
        }
    }

    public void ActivateWindow(Microsoft.Maui.Controls.Window window)
    {
        // Does nothing when the window has no native UIWindow or scene session.
        if (window.Handler?.PlatformView is UIWindow nativeWindow &&
            nativeWindow.WindowScene?.Session is { } session)
        {
            UIApplication.SharedApplication.RequestSceneSessionActivation(session, null, null, null);
        }
    }
}
