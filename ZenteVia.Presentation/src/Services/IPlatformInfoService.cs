namespace ZenteVia.Presentation.Services;

/// <summary>
/// Exposes runtime platform information such as the OS family icon and display name.
/// </summary>
public interface IPlatformInfoService
{
    /// <summary>Unicode symbol representing the current operating system.</summary>
    string PlatformIcon { get; }

    /// <summary>Human-readable platform name, e.g. "macOS", "Windows", "Android", "iOS", "Linux".</summary>
    string PlatformName { get; }

    /// <summary>The semantic app version read from the assembly InformationalVersion.</summary>
    string AppVersion { get; }

    /// <summary>Detailed description of host OS (e.g. "Darwin 23.4.0 (arm64)" or "Android API 31").</summary>
    string OsVersionDescription => PlatformName;

    /// <summary>Whether the current platform is Apple (Mac or iOS) where Command (⌘) is used.</summary>
    bool IsApplePlatform => false;

    /// <summary>Whether the current platform is a tablet device.</summary>
    bool IsTablet => false;
    
    /// <summary>Whether a hardware keyboard is currently attached or recently used on this platform.</summary>
    bool IsHardwareKeyboardAttached => true;

    /// <summary>Localized status description of the hardware keyboard input.</summary>
    string KeyboardStatusDescription => "Keyboard Active";
}
