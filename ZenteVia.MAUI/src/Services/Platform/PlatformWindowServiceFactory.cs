namespace ZenteVia.MAUI.Services.Platform;

public static class PlatformWindowServiceFactory
{
    private static IPlatformWindowService? _instance;

    /// <summary>
    /// Created on first access unless SetInstance ran earlier; not synchronized.
    /// </summary>
    public static IPlatformWindowService Instance => _instance ??= CreateInstance();

    /// <summary>
    /// Replaces the instance that later Instance reads return.
    /// </summary>
    public static void SetInstance(IPlatformWindowService instance) => _instance = instance;

#if WINDOWS
    private static IPlatformWindowService CreateInstance() => new WindowsPlatformWindowService();
#elif MACCATALYST
    private static IPlatformWindowService CreateInstance() => new MacPlatformWindowService();
#else
    private static IPlatformWindowService CreateInstance() => new DefaultPlatformWindowService();
#endif
}
