/*
 * Supplies the component editor's input layer where no native hooks exist. Attach, Detach and the
 * native key and pan hooks do nothing, and mapping a window point to the canvas always reports
 * failure. Input state lives only in plain settable flags. IsMouseInside alone drives both the
 * shortcut context and window hit tests.
 */
using System;
using SkiaSharp;
using Microsoft.Maui.Controls;
using ZenteVia.MAUI.Views;
using ZenteVia.Domain.Models;
using SkiaSharp.Views.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

public class NullComponentEditorPlatformInput : IComponentEditorPlatformInput
{
    public virtual bool IsMouseInside { get; set; } = false;
    public virtual bool IsActiveShortcutContext => IsMouseInside;
    public virtual bool IsSpaceDown { get; set; } = false;
    public virtual bool IsShiftDown { get; set; } = false;
    /// <summary>
    /// Reported false: this layer processes no pointer events itself.
    /// </summary>
    public virtual bool HandlesPointerEventsDirectly => false;
    public virtual float? ActualDIPWidth => null;
    public virtual float? ActualDIPHeight => null;
    
    public virtual void Attach(ComponentEditorPage page, SKCanvasView canvas) { }
    public virtual void Detach() { }
    
    public CanvasCursorType CurrentCursor { get; set; }

    public virtual void SetCursor(CanvasCursorType cursorType)
    {
        CurrentCursor = cursorType;
    }
    
    public virtual bool HandleMacKeyDown(ushort keyCode, nuint modifiers) => false;
    public virtual bool CheckIsMouseInsideNative(object? windowLoc) => false;
    public virtual void OnMacDeltaPan(float deltaX, float deltaY) { }
    public virtual void ScrollShortcutsByDelta(ScrollView? shortcutsScrollView, float deltaY) 
    {
        if (shortcutsScrollView == null) return;
        try
        {
            // Subtracts the delta from ScrollY and clamps the result at 0, so a positive delta
            // scrolls up. At ScrollY 30 with delta 50 the target is 0.
            double newY = Math.Max(0, shortcutsScrollView.ScrollY - deltaY);
            // The returned task is not awaited, and the scroll is not animated. Only exceptions
            // thrown synchronously reach the catch.
            shortcutsScrollView.ScrollToAsync(0, newY, false);
        }
        catch { }
    }
    public virtual void ConfigureShortcutsScrollView(ScrollView shortcutsScrollView) { }
    
    public virtual bool TryGetCanvasPoint(double windowX, double windowY, out SKPoint canvasPoint)
    {
        // Empty point paired with false; callers must check the return value before using
        // canvasPoint.
        canvasPoint = SKPoint.Empty;
        return false;
    }
    
    public virtual bool IsWindowPointInside(double windowX, double windowY) => IsMouseInside;
    public virtual void SetLastMouseDIP(SkiaSharp.SKPoint pt) { }

    public virtual void Dispose() { }
}
