namespace ZenteVia.MAUI.Services.Platform;

public static class PlatformAppBootstrapperFactory
{
    public static IPlatformAppBootstrapper Create()
    {
#if WINDOWS
        return new WindowsPlatformAppBootstrapper();
#elif MACCATALYST
        return new MacPlatformAppBootstrapper();
#else
        return new DefaultPlatformAppBootstrapper();
#endif
    }
}
