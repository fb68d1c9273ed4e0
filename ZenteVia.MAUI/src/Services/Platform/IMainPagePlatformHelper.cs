using System;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// Platform-specific helpers for the main page: native keyboard shortcuts, right-click detection,
/// display scale, global cursor polling and screen-to-canvas mapping. GetGlobalMouseLocation
/// returns null where SupportsGlobalCursorPolling is false, so callers should check that flag
/// first. Attach and Detach of keyboard shortcuts are expected to be called in pairs.
/// </summary>
public interface IMainPagePlatformHelper
{
    /// <summary>
    /// 挂载应用级原生键盘快捷键监听
    /// </summary>
    void AttachKeyboardShortcuts(Window window, Action<int, bool, bool> onKeyAction);

    /// <summary>
    /// 释放应用级原生键盘快捷键监听
    /// </summary>
    void DetachKeyboardShortcuts();

    /// <summary>
    /// 判断当前指针/交互事件是否为右键点击
    /// </summary>
    bool IsRightClick(object eventArgs);

    /// <summary>
    /// 获取当前物理显示缩放比例
    /// </summary>
    double GetScreenScale();

    /// <summary>
    /// 判断当前平台是否支持全局鼠标轮询 (如 Mac 绕过 WKWebView 吞噬)
    /// </summary>
    bool SupportsGlobalCursorPolling { get; }

    /// <summary>
    /// 获取全局鼠标绝对屏幕坐标 (仅在支持全局轮询的平台返回非空)
    /// </summary>
    (double X, double Y)? GetGlobalMouseLocation();

    /// <summary>
    /// 在特定平台下执行屏幕绝对坐标到画布绝对坐标的回退转换换算
    /// </summary>
    (double X, double Y)? MapGlobalPointToCanvasFallback(
        (double X, double Y) pt, 
        object nativeCanvas, 
        double canvasX, 
        double canvasY,
        Action<string>? logAction = null);

    /// <summary>
    /// 配置主页面快捷键滚动视图的平台特性（例如 Windows 隐藏滚动条、Mac 配置惯性滚动）
    /// </summary>
    void ConfigureScrollView(ScrollView scrollView);

    /// <summary>
    /// 在拖拽开始前，注入或设置平台原生隐藏透明拖拽预览覆盖（用于彻底抹除系统拖拽影像，保证拖拽操作平滑）
    /// </summary>
    void SetDragPreviewInvisible(DragStartingEventArgs e);
}
