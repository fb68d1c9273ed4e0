/*
 * Exports a byte array through the system document picker on Mac Catalyst and iOS, and builds the
 * type identifiers used by file pickers there. Saving writes the bytes to a temp file, then awaits
 * a TaskCompletionSource that the picker's cancel or pick events complete. Type lists combine the
 * given MIME types with identifiers derived from each extension.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

using System.Runtime.Versioning;

using Foundation;
using UIKit;

namespace ZenteVia.MAUI.Services.Platform;

[SupportedOSPlatform("MacCatalyst")]
[SupportedOSPlatform("iOS")]
public sealed class MacPlatformFileStorageHelper : IPlatformFileStorageHelper
{
    public async Task<string?> SaveFilePromptAsync(string defaultFileName, byte[] content, string filter, string defaultExtension)
    {
        // The name comes straight from defaultFileName, so an existing temp file of that name is
        // overwritten.
        string tempPath = Path.Combine(Path.GetTempPath(), defaultFileName);
        await File.WriteAllBytesAsync(tempPath, content);

        NSUrl fileUrl = NSUrl.CreateFileUrl(tempPath);

        // TrySetResult lets a second picker event arrive without throwing.
        var tcs = new TaskCompletionSource<bool>();

        var picker = new UIDocumentPickerViewController([fileUrl], UIDocumentPickerMode.ExportToService);
        picker.WasCancelled += (s, e) => tcs.TrySetResult(false);
        // A pick counts as success only when at least one URL came back.
        picker.DidPickDocumentAtUrls += (s, e) => tcs.TrySetResult(e.Urls.Length > 0);

        UIViewController? vc = Microsoft.Maui.ApplicationModel.Platform.GetCurrentUIViewController();
        // Returning here matters, since the picker is never shown and the task would otherwise
        // never complete.
        if (vc is null)
            return null;

        vc.PresentViewController(picker, true, null);

        // A cancelled dialog gives an empty path, so the caller writes no fallback copy.
        bool result = await tcs.Task;
        return result ? tempPath : string.Empty;
    }

    public void PopulatePlatformFileTypes(Dictionary<DevicePlatform, IEnumerable<string>> dict, string[] fileExtensions, string[] mimeTypes)
    {
        List<string> uiTypes = [];

        if (mimeTypes.Length > 0)
            uiTypes.AddRange(mimeTypes);

        foreach (string extension in fileExtensions)
        {
            // Leading dots are stripped and case is ignored, so ".JPG" matches jpg.
            string ext = extension.TrimStart('.');

            if (ext.Equals(Constants.jpg, StringComparison.OrdinalIgnoreCase))
            {
                uiTypes.Add(Constants.publicJpegMime);
                uiTypes.Add(Constants.publicJpeg);
            }
            else if (ext.Equals(Constants.txt, StringComparison.OrdinalIgnoreCase))
            {
                uiTypes.Add(Constants.publicPlainText);
            }

            // Every extension, including jpg and txt, also gets the dynTagClass prefix plus its
            // bare form.
            uiTypes.Add(Constants.dynTagClass + ext);
        }

        // Both platform keys share this same list instance.
        dict[DevicePlatform.MacCatalyst] = uiTypes;

        // the UTType equivalents for Mac also work for iOS
        dict[DevicePlatform.iOS] = uiTypes;
    }
}
