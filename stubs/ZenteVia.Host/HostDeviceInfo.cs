// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using System.Runtime.InteropServices;
using Microsoft.Maui.Devices;

namespace ZenteVia.Host;

/// <summary>
/// The machine the host runs on, as the operating system reports it.
/// </summary>
internal sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => RuntimeInformation.OSDescription;

    public string Manufacturer => "Unknown";

    public string Name => Environment.MachineName;

    public string VersionString => Version.ToString();

    public Version Version => Environment.OSVersion.Version;

    public DevicePlatform Platform => DevicePlatform.Create(
        OperatingSystem.IsLinux() ? "Linux"
        : OperatingSystem.IsMacOS() ? "macOS"
        : OperatingSystem.IsWindows() ? "Windows"
        : RuntimeInformation.OSDescription);

    public DeviceIdiom Idiom => DeviceIdiom.Desktop;

    public DeviceType DeviceType => DeviceType.Unknown;
}
