using ZenteVia.Application.Services.Interfaces;
using ZenteVia.MAUI.Services.Platform;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZenteVia.MAUI.Services;

/// <summary>
/// Desktop file storage service implementation using platform-specific file pickers
/// </summary>
public class DesktopFileStorageService : IFileStorageService
{
    private readonly IPlatformFileStorageHelper _storageHelper;

    public DesktopFileStorageService(IPlatformFileStorageHelper? storageHelper = null)
    {
        // With no helper injected, the shared platform helper instance is used.
        _storageHelper = storageHelper ?? PlatformFileStorageHelperFactory.Instance;
    }

    public async Task<bool> SaveFileAsync(string defaultFileName, byte[] content, string contentType, string filter = "", string defaultExtension = "")
    {
        // First, try to use the platform-specific save file prompt
        string? path = await _storageHelper.SaveFilePromptAsync(defaultFileName, content, filter, defaultExtension);

        // An empty path means the user cancelled the dialog, so nothing is written.
        if (path == string.Empty) return false;
        if (path != null)
        {
            // Only write if file doesn't exist or is empty (SaveFilePromptAsync may have already created it)
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                await File.WriteAllBytesAsync(path, content);
            }
            return true;
        }
        
        // If no path returned (no dialog available), fall back to saving in Documents folder
        // Create: where the Documents folder does not exist yet (e.g. on Linux) the lookup would
        // give "" and the file would land in the working directory.
        string documentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), defaultFileName);
        await File.WriteAllBytesAsync(documentsPath, content);
        
        return true;
    }

    public async Task<ZenteVia.Application.Services.Interfaces.FileOpenResult?> OpenFileAsync(string pickerTitle, string[] fileExtensions, string[] mimeTypes)
    {
        var fileTypesDict = new Dictionary<DevicePlatform, IEnumerable<string>>();
        // The helper fills the per-platform extension or MIME lists that the picker filters on.
        _storageHelper.PopulatePlatformFileTypes(fileTypesDict, fileExtensions, mimeTypes);

        var pickOptions = new PickOptions
        {
            PickerTitle = pickerTitle,
            FileTypes = new FilePickerFileType(fileTypesDict)
        };

        var picked = await FilePicker.Default.PickAsync(pickOptions);
        if (picked == null) return null;

        // The caller owns the returned stream and must dispose it.
#if WINDOWS || MACCATALYST
        var stream = await picked.OpenReadAsync();
#else
        // MAUI's portable build cannot open a picked file (OpenReadAsync throws there), so the
        // picked path is read directly.
        Stream stream = File.OpenRead(picked.FullPath);
#endif
        return new ZenteVia.Application.Services.Interfaces.FileOpenResult(picked.FileName, stream);
    }
}
