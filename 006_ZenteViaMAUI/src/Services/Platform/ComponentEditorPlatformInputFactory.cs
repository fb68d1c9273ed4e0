namespace ZenteVia.MAUI.Services.Platform;

public static class ComponentEditorPlatformInputFactory
{
    public static IComponentEditorPlatformInput Create()
    {
        // Always returns the Windows implementation, whatever platform is running.
        return new WindowsComponentEditorInput();
    }
}
