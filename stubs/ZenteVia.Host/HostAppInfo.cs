// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;

namespace ZenteVia.Host;

/// <summary>
/// Name and version of the app the host runs, read from its assembly.
/// </summary>
internal sealed class HostAppInfo : IAppInfo
{
    private readonly Assembly _appAssembly;

    public HostAppInfo(Assembly appAssembly)
    {
        _appAssembly = appAssembly;
    }

    public string PackageName => _appAssembly.GetName().Name ?? string.Empty;

    public string Name => _appAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? PackageName;

    public string VersionString => Version.ToString(3);

    public Version Version => _appAssembly.GetName().Version ?? new Version(0, 0, 0);

    public string BuildString => Version.Revision.ToString();

    public AppTheme RequestedTheme => AppTheme.Unspecified;

    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI() =>
        throw new NotSupportedException("The host stand-in has no settings screen.");
}
