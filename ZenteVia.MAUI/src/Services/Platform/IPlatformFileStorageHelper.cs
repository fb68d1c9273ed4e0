using Microsoft.Maui.Devices;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// 平台存储助手接口（Platform File Storage Helper Interface）
/// 隔离各平台底层的系统文件保存对话框和存储文件类型定义差异
/// </summary>
public interface IPlatformFileStorageHelper
{
    /// <summary>
    /// 调用平台原生的系统保存文件对话框
    /// </summary>
    Task<string?> SaveFilePromptAsync(string defaultFileName, byte[] content, string filter, string defaultExtension);

    /// <summary>
    /// 填充特定平台的保存文件类型
    /// </summary>
    void PopulatePlatformFileTypes(Dictionary<DevicePlatform, IEnumerable<string>> dict, string[] fileExtensions, string[] mimeTypes);
}
