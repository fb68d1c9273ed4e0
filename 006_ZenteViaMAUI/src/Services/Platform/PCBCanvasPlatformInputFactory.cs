namespace ZenteVia.MAUI.Services.Platform;

public static class PCBCanvasPlatformInputFactory
{
    public static IPCBCanvasPlatformInput Create()
    {
        // Always returns the Windows implementation.
        return new WindowsPCBCanvasPlatformInput();
    }
}
