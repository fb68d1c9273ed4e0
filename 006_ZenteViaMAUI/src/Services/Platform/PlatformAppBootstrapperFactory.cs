namespace ZenteVia.MAUI.Services.Platform;

public static class PlatformAppBootstrapperFactory
{
    public static IPlatformAppBootstrapper Create()
    {
        // Always returns the Windows bootstrapper.
        return new WindowsPlatformAppBootstrapper();
    }
}
