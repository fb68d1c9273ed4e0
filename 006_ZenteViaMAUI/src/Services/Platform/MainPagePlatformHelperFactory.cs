namespace ZenteVia.MAUI.Services.Platform;

public static class MainPagePlatformHelperFactory
{
    public static IMainPagePlatformHelper Create()
    {
        // Always returns the Windows implementation.
        return new WindowsMainPagePlatformHelper();
    }
}
