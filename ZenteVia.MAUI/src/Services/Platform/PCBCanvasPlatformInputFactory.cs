namespace ZenteVia.MAUI.Services.Platform;

public static class PCBCanvasPlatformInputFactory
{
    public static IPCBCanvasPlatformInput Create()
    {
#if WINDOWS
        return new WindowsPCBCanvasPlatformInput();
#elif MACCATALYST
        return new MacPCBCanvasPlatformInput();
#else
        return new NullPCBCanvasPlatformInput();
#endif
    }
}
