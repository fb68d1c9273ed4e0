/*
 * Contract for saving byte content under a suggested file name and opening a file through a titled
 * picker.
 */
namespace ZenteVia.Application.Services.Interfaces;

public interface IFileStorageService
{
    Task<bool> SaveFileAsync(string defaultFileName, byte[] content, string contentType, string filter = "", string defaultExtension = "");
    Task<FileOpenResult?> OpenFileAsync(string pickerTitle, string[] fileExtensions, string[] mimeTypes);
}
