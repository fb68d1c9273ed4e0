namespace ZenteVia.MAUI.Services.Platform;

public static class ComponentEditorPlatformInputFactory
{
    public static IComponentEditorPlatformInput Create()
    {
#if WINDOWS
        return new WindowsComponentEditorInput();
#elif MACCATALYST
        return new MacComponentEditorInput();
#else
        return new NullComponentEditorPlatformInput();
#endif
    }
}
