// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using Microsoft.Maui.Storage;

namespace ZenteVia.Host;

/// <summary>
/// App-data and cache folders under the folder the host is given; the app package is the folder
/// the program runs from.
/// </summary>
internal sealed class HostFileSystem : IFileSystem
{
    public HostFileSystem(string rootFolder)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(rootFolder, "AppData")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(rootFolder, "Cache")).FullName;
    }

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
