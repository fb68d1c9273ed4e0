namespace ZenteVia.MAUI.Services.Platform;

public static class PlatformFileStorageHelperFactory
{
    private static IPlatformFileStorageHelper? _instance;
    /// <summary>
    /// Built lazily on first access; the lazy creation is not synchronized across threads.
    /// </summary>
    public static IPlatformFileStorageHelper Instance => _instance ??= CreateInstance();
    /// <summary>
    /// Replaces the shared instance, including one already handed out by Instance.
    /// </summary>
    public static void SetInstance(IPlatformFileStorageHelper instance) => _instance = instance;
#if WINDOWS
    private static IPlatformFileStorageHelper CreateInstance() => new WindowsPlatformFileStorageHelper();
#elif MACCATALYST
    private static IPlatformFileStorageHelper CreateInstance() => new MacPlatformFileStorageHelper();
#else
    private static IPlatformFileStorageHelper CreateInstance() => new DefaultPlatformFileStorageHelper();
#endif
}
