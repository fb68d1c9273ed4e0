namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Platform choices for text drawn on the canvases: Apple systems use Menlo and the ⌘ key, the
/// others Consolas and Ctrl.
/// </summary>
public static class CanvasGridRenderer
{
    private static bool IsApple => OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS();

    public static string GetPlatformMonospaceFontName() => IsApple ? "Menlo" : "Consolas";

    public static string GetPlatformModifierKeyPrefix() => IsApple ? "⌘" : "Ctrl";
}
