/*
 * Keeps saved files in a dictionary keyed by file name and reopens the first stored entry,
 * ignoring the picker title, extensions and MIME types.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ZenteVia.Application.Services.Interfaces;

namespace ZenteVia.Presentation.Services;

public sealed class InMemoryFileStorageService : IFileStorageService
{
    private readonly Dictionary<string, byte[]> _storage = new();

    public Task<bool> SaveFileAsync(string defaultFileName, byte[] content, string contentType, string filter = "", string defaultExtension = "")
    {
        // A repeated name overwrites the earlier content, and the array is stored by reference,
        // not copied.
        _storage[defaultFileName] = content;
        return Task.FromResult(true);
    }

    public Task<FileOpenResult?> OpenFileAsync(string pickerTitle, string[] fileExtensions, string[] mimeTypes)
    {
        var first = System.Linq.Enumerable.FirstOrDefault(_storage);
        // On an empty store, FirstOrDefault yields a default pair with a null key, so null is
        // returned.
        if (first.Key != null)
        {
            return Task.FromResult<FileOpenResult?>(new FileOpenResult(first.Key, new MemoryStream(first.Value)));
        }
        return Task.FromResult<FileOpenResult?>(null);
    }
}
