namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// 跨平台引导接口（Platform App Bootstrapper Interface）
/// 定义应用在启动和配置初始化阶段与平台相关操作的标准契约
/// </summary>
public interface IPlatformAppBootstrapper
{
    /// <summary>
    /// 配置平台特定的处理器（如自定义 Handlers 注册）
    /// </summary>
    void ConfigurePlatformHandlers();

    /// <summary>
    /// 获取平台默认的组件存储目录路径
    /// </summary>
    string GetDefaultComponentsDirectory();

    /// <summary>
    /// 记录当前平台特定的诊断和调试日志
    /// </summary>
    void LogPlatformDiagnostics();
}
