/*
 * Gives platforms without their own bootstrapper a baseline: no handler registration, no
 * diagnostics, and a components folder under the app data directory.
 */
using System;
using System.IO;
using ZenteVia.Domain.Common;
using Microsoft.Maui.Storage;

namespace ZenteVia.MAUI.Services.Platform;

public class DefaultPlatformAppBootstrapper : IPlatformAppBootstrapper
{
    public virtual void ConfigurePlatformHandlers()
    {
        // Baseline/mobile platforms do not require custom handler registration here.
    }

    public virtual string GetDefaultComponentsDirectory()
    {
        try
        {
            return Path.Combine(FileSystem.AppDataDirectory, ZenteVia.Domain.Common.PlatformServices.PackageInstaller.ComponentFolderName);
        }
        catch (Exception)
        {
            // If FileSystem.AppDataDirectory throws, the same folder name is placed under
            // AppContext.BaseDirectory instead.
            return Path.Combine(AppContext.BaseDirectory, ZenteVia.Domain.Common.PlatformServices.PackageInstaller.ComponentFolderName);
        }
    }

    public virtual void LogPlatformDiagnostics()
    {
        // Default no-op.
    }
}
