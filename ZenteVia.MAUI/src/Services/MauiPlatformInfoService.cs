/*
 * Answers display-only platform questions for the presentation layer by reading MAUI DeviceInfo
 * and AppInfo on each property access, caching nothing, so every read reflects the current device
 * values.
 */
using ZenteVia.Presentation.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace ZenteVia.MAUI.Services;

/// <summary>
/// Resolves display-only platform metadata from MAUI <see cref="DeviceInfo"/> — kept per-platform in the MAUI app (not in Presentation).
/// </summary>
public sealed class MauiPlatformInfoService : IPlatformInfoService
{
    /// <summary>
    /// Checks WinUI first, then either Mac platform; every other platform falls through to the
    /// final glyph.
    /// </summary>
    public string PlatformIcon =>
        DeviceInfo.Platform == DevicePlatform.WinUI ? "\uE770" :
        (DeviceInfo.Platform == DevicePlatform.macOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst) ? "\uf179" :
        DeviceInfo.Idiom == DeviceIdiom.Tablet ? "\uE8EA" : "\uE8EA";

    public string PlatformName => DeviceInfo.Platform.ToString();

    public string AppVersion => AppInfo.Current.VersionString;

    public string OsVersionDescription
    {
        get
        {
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                var v = DeviceInfo.Version;
                // Windows 11 still reports major version 10, so build 22000 separates the two:
                // 10.0.22631 gives Windows 11, 10.0.19045 gives Windows 10.
                var label = (v.Major > 10 || (v.Major == 10 && v.Build >= 22000)) ? "Windows 11" : "Windows 10";
                return $"{label} (Build {DeviceInfo.VersionString})";
            }
            // Non-Windows platforms get the platform name plus the raw version string, such as
            // "iOS 17.2".
            return $"{DeviceInfo.Platform} {DeviceInfo.VersionString}";
        }
    }

    public bool IsApplePlatform =>
        DeviceInfo.Platform == DevicePlatform.MacCatalyst ||
        DeviceInfo.Platform == DevicePlatform.macOS ||
        DeviceInfo.Platform == DevicePlatform.iOS;

    public bool IsTablet => DeviceInfo.Idiom == DeviceIdiom.Tablet;

    public bool IsHardwareKeyboardAttached => true;

    public string KeyboardStatusDescription
    {
        get
        {
            // The Mac checks run before the tablet/iOS check, so Mac Catalyst gets the built-in
            // label rather than the tablet keyboard text.
            if (DeviceInfo.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Platform == DevicePlatform.macOS)
                return "Built-in Keyboard";
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet || DeviceInfo.Platform == DevicePlatform.iOS)
                return IsHardwareKeyboardAttached ? "Magic Keyboard / Smart Connector" : "No Keyboard";
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                return "Standard Keyboard";

            return "N/A";
        }
    }
}
