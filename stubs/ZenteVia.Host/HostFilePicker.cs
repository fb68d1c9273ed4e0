// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using Microsoft.Maui.Storage;

namespace ZenteVia.Host;

/// <summary>
/// The file dialog: it hands back the file its caller names in ChosenFile (the user's choice), or
/// nothing (the user cancelled) when none is named.
/// </summary>
public sealed class HostFilePicker : IFilePicker
{
    public string? ChosenFile { get; set; }

    public Task<FileResult?> PickAsync(PickOptions? options = null) =>
        Task.FromResult(ChosenFile is null ? null : new FileResult(ChosenFile));

    public async Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null)
    {
        var file = await PickAsync(options);
        return file is null ? Array.Empty<FileResult>() : new[] { file };
    }
}
