namespace ZenteVia.Application.Services.Interfaces;

/// <summary>A file the user picked: its name and an open stream, which the caller disposes.</summary>
public sealed class FileOpenResult(string fileName, Stream stream)
{
    public string FileName { get; } = fileName;
    public Stream Stream { get; } = stream;
}
