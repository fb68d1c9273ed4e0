namespace ZenteVia.MAUI.Resources.Strings;

/// <summary>
/// Window titles of the popup pages.
/// </summary>
public static class AppResources
{
    public static string About => "About";
    public static string DrcCheck => "DRC Check";
    public static string KeyboardShortcuts => "Keyboard Shortcuts";
    public static string Settings => "Settings";
}
