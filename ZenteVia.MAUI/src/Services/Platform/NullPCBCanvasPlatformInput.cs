/*
 * Fallback input layer for the PCB canvas. It handles no pointer events directly and never reports
 * right clicks, middle-button pan or Shift. It cannot map window points to canvas coordinates, and
 * the only state it keeps is CurrentCursor.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using Microsoft.Maui.Controls;
using ZenteVia.MAUI.Views;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp;

namespace ZenteVia.MAUI.Services.Platform;

public class NullPCBCanvasPlatformInput : IPCBCanvasPlatformInput
{
    public virtual bool HandlesPointerEventsDirectly => false;
    public virtual bool IsMiddlePanActive => false;
    public virtual bool IsShiftDown => false;
    public CanvasCursorType CurrentCursor { get; set; }

    public virtual void Attach(PCBCanvasView canvasView, Grid inputOverlay, SKCanvasView canvasControl) { }
    public virtual void Detach() { }

    public virtual bool IsRightClick(PointerEventArgs e) => false;

    public virtual bool CheckAndHandleMacPan(SKPoint currentPoint) => false;

    public virtual void SetCursor(CanvasCursorType cursorType)
    {
        CurrentCursor = cursorType;
    }
    
    public virtual bool ShouldBlockLeftPan() => false;
    
    /// <summary>
    /// Unlike the other queries here, this answers true, so a caller that gates panning on it is
    /// never blocked.
    /// </summary>
    public virtual bool IsPanButtonPressed() => true; // MAUI 默认
    
    /// <summary>
    /// With no native hit test, the caller-supplied fallback is returned unchanged.
    /// </summary>
    public virtual bool IsWindowPointInside(double windowX, double windowY, SKCanvasView canvasView, bool fallback) => fallback;
    
    public virtual Vector2? GetCanvasPointFromWindow(double windowX, double windowY, SKCanvasView canvasView) => null;

    public virtual void Dispose() { }
}
