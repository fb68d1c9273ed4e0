using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// 平台窗口服务接口（Platform Window Service Interface）
/// 隔离各平台底层窗口（Window）的标题、尺寸以及激活和拉起逻辑
/// </summary>
public interface IPlatformWindowService
{
    /// <summary>
    /// 配置主窗口（标题、尺寸等平台特定设置）
    /// </summary>
    void ConfigureMainWindow(Window window);

    /// <summary>
    /// 激活/拉起主窗口
    /// </summary>
    void ActivateWindow(Window window);
}
