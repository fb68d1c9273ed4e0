using System.IO.Compression;
using System.Text;

namespace ZenteVia.Application.Services.Interfaces;

/// <summary>The fabrication files of one board: top copper, board outline and Excellon drill.</summary>
public sealed class GerberExportBundle
{
    public string CopperGerber { get; init; } = string.Empty;
    public string OutlineGerber { get; init; } = string.Empty;
    public string DrillFile { get; init; } = string.Empty;

    /// <summary>
    /// Zips the files as {baseName}.GTL (copper), {baseName}.GKO (outline) and {baseName}.DRL
    /// (drill).
    /// </summary>
    public byte[] CreateZipArchive(string baseName)
    {
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            AddEntry(zip, $"{baseName}.GTL", CopperGerber);
            AddEntry(zip, $"{baseName}.GKO", OutlineGerber);
            AddEntry(zip, $"{baseName}.DRL", DrillFile);
        }

        return buffer.ToArray();
    }

    private static void AddEntry(ZipArchive zip, string name, string content)
    {
        var entry = zip.CreateEntry(name);
        using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
        writer.Write(content);
    }
}
