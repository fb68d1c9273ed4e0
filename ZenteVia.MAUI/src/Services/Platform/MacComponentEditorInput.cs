using System;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

#if MACCATALYST
using CoreGraphics;
using UIKit;
#endif

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// Mac Catalyst input routing for the component editor.
/// Keeps Backspace / shortcuts working while focus sits in an Entry field, and wires
/// the shortcuts list scrolling and scroll-wheel pan to the shared editor UI.
/// </summary>
public sealed class MacComponentEditorInput : NullComponentEditorPlatformInput
{
    private ComponentEditorPage? _page;
    private SKCanvasView? _canvas;

    public override bool IsShiftDown
    {
        get => base.IsShiftDown || (MacPCBCanvasPlatformInput.GetCurrentModifierFlags() & 0x00020000u) != 0;
        set => base.IsShiftDown = value;
    }

    public override void Attach(ComponentEditorPage page, SKCanvasView canvas)
    {
        _page = page;
        _canvas = canvas;
        PCBCanvasView.EnsureMacNSEventMonitorInstalled();
    }

    public override void Detach()
    {
        _page = null;
        _canvas = null;
    }

    /// <summary>
    /// Hit-tests the pointer against the real editor canvas view instead of trusting
    /// the previously tracked state.
    /// </summary>
    public override bool CheckIsMouseInsideNative(object windowLoc)
    {
        try
        {
            if (windowLoc is CoreGraphics.CGPoint cg && _canvas?.Handler?.PlatformView is UIView uiView && uiView.Window != null)
            {
                System.Runtime.InteropServices.NFloat windowH = uiView.Window.Bounds.Height;
                var topLeft = new CoreGraphics.CGPoint(cg.X, windowH - cg.Y);
                var local = uiView.ConvertPointFromView(topLeft, null);

                if (uiView.Bounds.Contains(local))
                {
                    _page?.SetLastMouseDIP(new SkiaSharp.SKPoint((float)local.X, (float)local.Y));
                    IsMouseInside = true;
                    return true;
                }

                IsMouseInside = false;
                return false;
            }
        }
        catch { }

        return IsMouseInside;
    }

    public override bool IsActiveShortcutContext
    {
        get
        {
            try
            {
                if (IsMouseInside)
                    return true;

                if (_page != null && MainPage.ActiveInstance != null
                    && _page.Window == MainPage.ActiveInstance.Window)
                    return true;

                if (_page?.Window?.Handler?.PlatformView is UIWindow uiWindow && uiWindow.IsKeyWindow)
                    return true;

                if (_canvas?.Handler?.PlatformView is UIView uiView && uiView.Window?.IsKeyWindow == true)
                    return true;
            }
            catch { }

            return false;
        }
    }

    public override void OnMacDeltaPan(float deltaX, float deltaY)
    {
        if (_page == null || _canvas == null)
            return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            float canvasWidth = _canvas.CanvasSize.Width;
            float visualWidth = (float)_canvas.Width;
            float scaleX = visualWidth > 0 ? canvasWidth / visualWidth : 1f;
            _page.Viewport.Pan(deltaX * scaleX, deltaY * scaleX);
            _canvas.InvalidateSurface();
        });
    }

    public override bool HandleMacKeyDown(ushort keyCode, nuint modifiers)
    {
        try
        {
            bool cmd = ((ulong)modifiers & (ulong)UIKeyModifierFlags.Command) != 0;
            bool control = ((ulong)modifiers & (ulong)UIKeyModifierFlags.Control) != 0;
            bool shift = ((ulong)modifiers & (ulong)UIKeyModifierFlags.Shift) != 0;
            bool primary = cmd || control;

            // While a text field owns the keyboard, only allow primary-modified shortcuts
            // so Backspace, Space, arrows, etc. keep working inside Entry controls.
            if (PropertyInputFocusTracker.IsAnyInputFocused && !primary)
                return false;

            var action = HandleMacKeyDown(keyCode, primary, shift);
            if (action.HasValue && _page != null)
            {
                _page.ExecuteAction(action.Value);
                return true;
            }
        }
        catch { }

        return false;
    }

    internal static ComponentEditorAction? HandleMacKeyDown(ushort macKeyCode, bool primary, bool shift)
    {
        // Backspace
        if (macKeyCode == 51 || macKeyCode == 117)
            return ComponentEditorAction.DeleteSelected;

        // Escape
        if (macKeyCode == 53)
            return ComponentEditorAction.Escape;

        // Cmd+S / Ctrl+S.
        if (primary && macKeyCode == 1)
            return ComponentEditorAction.Save;

        // Cmd+D / Ctrl+D.
        if (primary && macKeyCode == 2)
            return ComponentEditorAction.Duplicate;

        // Plain R.
        if (!primary && macKeyCode == 15)
            return ComponentEditorAction.RotateSelected;

        // Plain-key reset zoom shortcuts.
        if (!primary)
        {
            switch (macKeyCode)
            {
                case 29:  // 0
                case 82:  // Keypad 0
                case 3:   // F
                case 4:   // H
                case 115: // Home
                    return ComponentEditorAction.ResetZoom;
            }
        }

        // Zoom keys work with or without a modifier.
        if (macKeyCode == 24 || macKeyCode == 69) // = / + and Keypad +
            return ComponentEditorAction.ZoomIn;
        if (macKeyCode == 27 || macKeyCode == 78) // - and Keypad -
            return ComponentEditorAction.ZoomOut;

        // Command key shortcuts.
        if (primary)
        {
            switch (macKeyCode)
            {
                case 6:  // Z
                    return shift ? ComponentEditorAction.Redo : ComponentEditorAction.Undo;
                case 16: // Y
                    return ComponentEditorAction.Redo;
                case 0:  // A
                    return ComponentEditorAction.SelectAll;
            }
        }
        // Plain digit keys 1-9 (no Command modifier).
        else
        {
            switch (macKeyCode)
            {
                case 18: return ComponentEditorAction.SelectTool1;    // 1
                case 19: return ComponentEditorAction.SelectTool2;   // 2
                case 20: return ComponentEditorAction.SelectTool3;      // 3
                case 21: return ComponentEditorAction.SelectTool4;    // 4
                case 23: return ComponentEditorAction.SelectTool5; // 5
                case 22: return ComponentEditorAction.SelectTool6;   // 6
                case 26: return ComponentEditorAction.SelectTool7;    // 7
                case 28: return ComponentEditorAction.SelectTool8; // 8
                case 25: return ComponentEditorAction.SelectTool9;      // 9
            }
        }

        return null;
    }

    public override void ScrollShortcutsByDelta(ScrollView? shortcutsScrollView, float deltaY)
    {
        try
        {
            if (shortcutsScrollView?.Handler?.PlatformView is UIScrollView native
                && native.ContentSize.Height > native.Bounds.Height)
            {
                double maxOffset = Math.Max(0d, (double)(native.ContentSize.Height - native.Bounds.Height));
                double newOffset = Math.Clamp((double)(native.ContentOffset.Y - deltaY), 0d, maxOffset);
                native.SetContentOffset(new CoreGraphics.CGPoint(0d, newOffset), false);
                return;
            }
        }
        catch { }

        base.ScrollShortcutsByDelta(shortcutsScrollView, deltaY);
    }

    public override void ConfigureShortcutsScrollView(ScrollView? shortcutsScrollView)
    {
        try
        {
            if (shortcutsScrollView?.Handler?.PlatformView is UIScrollView native)
            {
                native.ShowsVerticalScrollIndicator = true;
                native.AlwaysBounceVertical = true;
                native.ScrollEnabled = true;
            }
        }
        catch { }
    }

    public override bool TryGetCanvasPoint(double windowX, double windowY, out SKPoint canvasPoint)
    {
        canvasPoint = SKPoint.Empty;

        try
        {
            if (_canvas?.Handler?.PlatformView is UIView uiView && uiView.Window != null)
            {
                System.Runtime.InteropServices.NFloat windowH = uiView.Window.Bounds.Height;
                var topLeft = new CoreGraphics.CGPoint(windowX, (double)windowH - windowY);
                var point = uiView.ConvertPointFromView(topLeft, null);

                if (uiView.Bounds.Contains(point))
                {
                    canvasPoint = new SkiaSharp.SKPoint((float)point.X, (float)point.Y);
                    _page?.SetLastMouseDIP(canvasPoint);
                    IsMouseInside = true;
                    return true;
                }
            }
        }
        catch { }

        return false;
    }

    public override bool IsWindowPointInside(double windowX, double windowY)
    {
        try
        {
            if (((_canvas?.Handler?.PlatformView ?? _page?.Handler?.PlatformView) is UIView uiView)
                && uiView.Window != null)
            {
                System.Runtime.InteropServices.NFloat windowH = uiView.Window.Bounds.Height;
                var topLeft = new CoreGraphics.CGPoint(windowX, (double)windowH - windowY);
                var point = uiView.ConvertPointFromView(topLeft, null);
                return uiView.Bounds.Contains(point);
            }
        }
        catch { }

        return IsMouseInside;
    }
}
