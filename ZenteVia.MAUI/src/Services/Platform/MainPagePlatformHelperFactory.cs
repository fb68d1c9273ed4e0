namespace ZenteVia.MAUI.Services.Platform;

public static class MainPagePlatformHelperFactory
{
    public static IMainPagePlatformHelper Create()
    {
#if WINDOWS
        return new WindowsMainPagePlatformHelper();
#elif MACCATALYST
        return new MacMainPagePlatformHelper();
#else
        return new DefaultMainPagePlatformHelper();
#endif
    }
}
