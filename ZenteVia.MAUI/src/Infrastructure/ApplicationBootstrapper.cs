using ZenteVia.MAUI.Services.Platform;

namespace ZenteVia.MAUI.Infrastructure;

/// <summary>
/// Application bootstrapper: forwards the start-up steps to the bootstrapper of the platform the
/// app runs on (PlatformAppBootstrapperFactory).
/// </summary>
public sealed class ApplicationBootstrapper : IApplicationBootstrapper
{
    private readonly IPlatformAppBootstrapper _platformBootstrapper = PlatformAppBootstrapperFactory.Create();

    public void ConfigurePlatformHandlers() => _platformBootstrapper.ConfigurePlatformHandlers();

    public string GetDefaultComponentsDirectory() => _platformBootstrapper.GetDefaultComponentsDirectory();

    public void LogPlatformDiagnostics() => _platformBootstrapper.LogPlatformDiagnostics();

    /// <summary>
    /// The platform bootstrappers hold no resources, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
