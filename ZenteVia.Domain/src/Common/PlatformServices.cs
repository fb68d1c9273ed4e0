namespace ZenteVia.Domain.Common;

public static class PlatformServices
{
    public static class PackageInstaller
    {
        /// <summary>Folder under the app-data directory that holds the user's component files.</summary>
        public const string ComponentFolderName = "Components";
    }
}
