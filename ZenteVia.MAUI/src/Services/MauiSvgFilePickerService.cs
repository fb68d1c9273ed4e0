/*
 * Lets the user pick a file filtered by platform-specific types and returns its entire contents as
 * one string. If the picker produces no result, it returns null.
 */
using ZenteVia.Presentation.Services;

namespace ZenteVia.MAUI.Services;

public sealed class MauiSvgFilePickerService : ISvgFilePickerService
{
    public async Task<string?> PickSvgContentAsync()
    {
        // Each platform gets a filter value from the lookup table, and iOS and Mac Catalyst share
        // the same value.
        var fileTypes = new FilePickerFileType(
            new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.WinUI, new[] { Localization.LookupTable.Kp() } },
                { DevicePlatform.MacCatalyst, new[] { Localization.LookupTable.KQ() } },
                { DevicePlatform.iOS, new[] { Localization.LookupTable.KQ() } },
                { DevicePlatform.Android, new[] { Localization.LookupTable.Kq() } }
            });

        var options = new PickOptions
        {
            PickerTitle = Localization.LookupTable.KR(),
            FileTypes = fileTypes
        };

        var result = await FilePicker.Default.PickAsync(options);

        if (result is not null)
        {
            // The stream and reader are disposed when the method returns, after the whole text has
            // been read.
            using var stream = await result.OpenReadAsync();
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }

        return null;
    }
}
