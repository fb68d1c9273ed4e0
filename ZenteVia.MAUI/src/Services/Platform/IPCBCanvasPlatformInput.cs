using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.Views;
using Microsoft.Maui.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// PCB 画布跨平台输入与光标管理抽象接口 (PCB Canvas Platform Input Service Abstraction)
/// 提供对鼠标右键判定、键盘修饰键（shift）、中键/Mac 双指平移拦截，以及光标状态修改，使各平台行为一致
/// </summary>
public interface IPCBCanvasPlatformInput : IDisposable
{
    /// <summary>
    /// 绑定平台服务到指定的画布和网格层
    /// </summary>
    void Attach(PCBCanvasView canvasView, Grid inputOverlay, SKCanvasView canvasControl);

    /// <summary>
    /// 从画布和网格层卸载及释放平台服务资源
    /// </summary>
    void Detach();

    /// <summary>
    /// 获取一个值，表示是否由平台直接处理指针输入 (例如 Mac Catalyst)，若为 true，则视图的代码后置不再处理该事件
    /// </summary>
    bool HandlesPointerEventsDirectly { get; }

    /// <summary>
    /// 获取中键平移激活状态
    /// </summary>
    bool IsMiddlePanActive { get; }

    /// <summary>
    /// 获取 Shift 键按下状态
    /// </summary>
    bool IsShiftDown { get; }

    /// <summary>
    /// 判断当前事件是否为鼠标右键点击
    /// </summary>
    bool IsRightClick(PointerEventArgs? e);

    /// <summary>
    /// 检查并处理 Mac 下的原生物理鼠标 Pan 状态机 (返回 true 表示正在双击 Pan，拦截当前事件)
    /// </summary>
    bool CheckAndHandleMacPan(SKPoint currentPoint);

    /// <summary>
    /// 设置游标图标
    /// </summary>
    void SetCursor(CanvasCursorType cursorType);

    /// <summary>
    /// 判断是否由于平台系统异常导致需要阻流左键，阻止虚假事件位移
    /// </summary>
    bool ShouldBlockLeftPan();

    /// <summary>
    /// 获取当前是否有平移按键（如空格键、Ctrl或中键）被按下
    /// </summary>
    bool IsPanButtonPressed();

    /// <summary>
    /// 检查指定窗口坐标是否落在画布的可见范围内
    /// </summary>
    bool IsWindowPointInside(double windowX, double windowY, SKCanvasView canvasView, bool fallback);

    /// <summary>
    /// 将系统窗口坐标转换为画布内部逻辑坐标
    /// </summary>
    Vector2? GetCanvasPointFromWindow(double windowX, double windowY, SKCanvasView canvasView);
}
