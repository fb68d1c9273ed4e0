using ZenteVia.Domain.Models;
using ZenteVia.MAUI.Views;
using Microsoft.Maui.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// 组件编辑器跨平台输入与光标管理抽象接口 (Component Editor Platform Input Service Abstraction)
/// 各平台实现此接口，负责处理平台特定的鼠标事件、键盘状态、原生光标和 Mac 平移监听等
/// </summary>
public interface IComponentEditorPlatformInput : IDisposable
{
    /// <summary>
    /// 获取或设置鼠标是否在画布内部
    /// </summary>
    bool IsMouseInside { get; set; }

    /// <summary>
    /// 获取当前是否可以由快捷键上下文处理按键 (当前窗体激活且当前页处于编辑器或弹窗页上)
    /// </summary>
    bool IsActiveShortcutContext { get; }

    /// <summary>
    /// 获取或设置空格键按下状态
    /// </summary>
    bool IsSpaceDown { get; set; }

    /// <summary>
    /// 获取或设置 Shift 键按下状态
    /// </summary>
    bool IsShiftDown { get; set; }

    /// <summary>
    /// 获取一个值，表示是否由平台直接处理 PointerDown/Up 输入事件 (例如 Mac Catalyst)，若为 true，则视图的代码后置不再处理该事件
    /// </summary>
    bool HandlesPointerEventsDirectly { get; }

    /// <summary>
    /// 获取从平台服务捕获的实际画布物理宽度 (DIP)
    /// </summary>
    float? ActualDIPWidth { get; }

    /// <summary>
    /// 获取从平台服务捕获的实际画布物理高度 (DIP)
    /// </summary>
    float? ActualDIPHeight { get; }

    /// <summary>
    /// 将平台服务挂载到指定画布和页面
    /// </summary>
    void Attach(ComponentEditorPage page, SkiaSharp.Views.Maui.Controls.SKCanvasView canvas);

    /// <summary>
    /// 从画布和页面卸载及释放平台服务资源
    /// </summary>
    void Detach();

    /// <summary>
    /// 设置游标图标
    /// </summary>
    void SetCursor(CanvasCursorType cursorType);

    /// <summary>
    /// 处理由于平台隔离但自研的 Mac 键盘按键 (返回 true 表示已拦截按键)
    /// </summary>
    bool HandleMacKeyDown(ushort keyCode, nuint modifiers);

    /// <summary>
    /// 检查原生平台鼠标是否悬停在内部 (例如 Mac CGRect, WinUI Bounds)
    /// </summary>
    /// <param name="windowLoc">窗口坐标</param>
    bool CheckIsMouseInsideNative(object windowLoc);

    /// <summary>
    /// 在 Mac 下执行增量平移
    /// </summary>
    void OnMacDeltaPan(float deltaX, float deltaY);

    /// <summary>
    /// 根据位移量滚动快捷键滚动视图 (Windows 平台专用，mac 平台空操作)
    /// </summary>
    void ScrollShortcutsByDelta(ScrollView shortcutsScrollView, float deltaY);

    /// <summary>
    /// 初始化并配置平台相关快捷键滚动视图模式 (Windows 平台尝试隐藏默认滚动条，mac 平台开启移动惯性)
    /// </summary>
    void ConfigureShortcutsScrollView(ScrollView shortcutsScrollView);

    /// <summary>
    /// 尝试将窗口像素坐标转换为 Canvas 2D 坐标
    /// </summary>
    bool TryGetCanvasPoint(double windowX, double windowY, out SKPoint canvasPoint);

    /// <summary>
    /// 检查窗口坐标是否落在视图内
    /// </summary>
    bool IsWindowPointInside(double windowX, double windowY);

    /// <summary>
    /// 更新最后鼠标 DIP 坐标
    /// </summary>
    void SetLastMouseDIP(SKPoint pt);
}
