/*
 * Supplies the fallback main-page platform behaviour: keyboard hooks, scroll-view setup and
 * drag-preview setup do nothing, screen scale is 1.0, and global cursor lookups return no data.
 * The one member that does real work is IsRightClick. It inspects pointer event arguments by
 * reflection, so it can read button flags without referencing platform types. Every member is
 * virtual, so a subclass can override only the parts it needs.
 */
using System;
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>默认实现（非 Windows）：空操作，避免引用不存在的平台类型。</summary>
public class DefaultMainPagePlatformHelper : IMainPagePlatformHelper
{
    public virtual void AttachKeyboardShortcuts(Window window, Action<int, bool, bool> onKeyAction) { }
    public virtual void DetachKeyboardShortcuts() { }
    public virtual bool IsRightClick(object eventArgs)
    {
        try
        {
            var argsType = eventArgs.GetType();
            // If the arguments expose a CurrentPoint property, its value is probed; otherwise the
            // arguments object itself is probed.
            var prop = argsType.GetProperty("CurrentPoint");
            var current = prop?.GetValue(eventArgs) ?? eventArgs;
            if (current == null) return false;

            var getProps = current.GetType().GetMethod("GetCurrentPoint");
            // Passes exactly one null argument. A GetCurrentPoint with any other parameter count
            // throws, and the catch then returns false.
            var props = getProps?.Invoke(current, new object?[1]);
            if (props != null)
            {
                var ppProp = props.GetType().GetProperty("Properties");
                var pp = ppProp?.GetValue(props);
                if (pp != null)
                {
                    var isRightButtonPressed = pp.GetType().GetProperty("IsRightButtonPressed")?.GetValue(pp) as bool?;
                    var isXButton1Pressed = pp.GetType().GetProperty("IsXButton1Pressed")?.GetValue(pp) as bool?;
                    // Either the right button or the first extra button counts as a right click.
                    if ((isRightButtonPressed ?? false) || (isXButton1Pressed ?? false))
                        return true;
                    var isLeft = pp.GetType().GetProperty("IsLeftButtonPressed")?.GetValue(pp) as bool?;
                    // A pressed left button settles the answer as false, without checking the
                    // fallback flags on current.
                    if (isLeft ?? false) return false;
                }
            }

            // Reached when there was no Properties object or none of its three flags were set.
            // Falls back to reading the same flags directly from current.
            var isRight = current.GetType().GetProperty("IsRightButtonPressed")?.GetValue(current) as bool?;
            var isXButton = current.GetType().GetProperty("IsXButton1Pressed")?.GetValue(current) as bool?;
            if ((isRight ?? false) || (isXButton ?? false)) return true;
        }
        catch { }

        // Any reflection failure ends here as not a right click, including the
        // NullReferenceException from a null eventArgs.
        return false;
    }
    public virtual double GetScreenScale() => 1.0;
    public virtual bool SupportsGlobalCursorPolling => false;
    public virtual (double X, double Y)? GetGlobalMouseLocation() => null;
    public virtual (double X, double Y)? MapGlobalPointToCanvasFallback((double X, double Y) pt, object? nativeCanvas, double canvasX, double canvasY, Action<string>? logAction = null) => null;
    public virtual void ConfigureScrollView(ScrollView scrollView) { }
    /// <summary>DragStarting 时 DragView 会显示为当前控件的截图；若为 GraphicsView 会显示导航栏上所有绘制的整块内容。设为不可见可消除拖拽时的幽灵图。</summary>
    public virtual void SetDragPreviewInvisible(DragStartingEventArgs e) { }
}
