using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;

namespace ZenteVia.MAUI.Services.Platform;

public sealed class DefaultPlatformFileStorageHelper : IPlatformFileStorageHelper
{
    /// <summary>
    /// Always completes with null: no dialog is available, so the caller saves to Documents.
    /// </summary>
    public Task<string?> SaveFilePromptAsync(string defaultFileName, byte[] content, string filter, string defaultExtension)
        => Task.FromResult<string?>(null);

    /// <summary>
    /// Leaves the dictionary unchanged.
    /// </summary>
    public void PopulatePlatformFileTypes(Dictionary<DevicePlatform, IEnumerable<string>> dict, string[] fileExtensions, string[] mimeTypes)
    {
        // Platform has no OS-specific file type registration. Keeps PickerService host logic cross-platform.
    }
}
