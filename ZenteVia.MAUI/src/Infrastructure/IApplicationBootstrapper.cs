namespace ZenteVia.MAUI.Infrastructure;

/// <summary>
/// 应用启动器接口 (Application Bootstrapper Interface)
/// 负责定义应用程序启动过程中与平台相关的配置行为
/// </summary>
public interface IApplicationBootstrapper : IDisposable
{
    /// <summary>
    /// 配置平台特定的处理器
    /// </summary>
    void ConfigurePlatformHandlers();

    /// <summary>
    /// 获取平台默认的组件存储目录
    /// </summary>
    string GetDefaultComponentsDirectory();

    /// <summary>
    /// 记录当前平台的诊断日志
    /// </summary>
    void LogPlatformDiagnostics();
}
