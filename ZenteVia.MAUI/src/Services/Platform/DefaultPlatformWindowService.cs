/*
 * Fallback window service: configuring and activating a window both leave it unchanged.
 */
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

public sealed class DefaultPlatformWindowService : IPlatformWindowService
{
    public void ConfigureMainWindow(Window window)
    {
    }

    public void ActivateWindow(Window window)
    {
    }
}
