#if WINDOWS
using ZenteVia.Domain.Models;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Services;
using Microsoft.UI.Xaml.Input;
using System.Runtime.InteropServices;
using WindowsPlatform = Microsoft.UI.Xaml;

namespace ZenteVia.MAUI.Services.Platform;

public sealed class WindowsComponentEditorInput : NullComponentEditorPlatformInput
{
    private WindowsPlatform.UIElement? _platformView;

    private ComponentEditorPage? _testPage;
    private SkiaSharp.Views.Maui.Controls.SKCanvasView? _testCanvas;
    private WindowsPlatform.UIElement? _windowRoot;

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    public override bool HandlesPointerEventsDirectly => _platformView != null;

    public override float? ActualDIPWidth =>
        _platformView is WindowsPlatform.FrameworkElement fe && fe.ActualWidth > 0 ? (float)fe.ActualWidth : (float?)null;

    public override float? ActualDIPHeight =>
        _platformView is WindowsPlatform.FrameworkElement fe && fe.ActualHeight > 0 ? (float)fe.ActualHeight : (float?)null;

    public override void Attach(ComponentEditorPage page, SkiaSharp.Views.Maui.Controls.SKCanvasView canvas)
    {
        _testPage = page;
        _testCanvas = canvas;
        AttachToCanvas();
        AttachToWindowRoot();
        if (_testCanvas != null)
            _testCanvas.HandlerChanged += OnTestCanvasHandlerChanged;
    }

    private void OnTestCanvasHandlerChanged(object? sender, EventArgs e)
    {
        AttachToCanvas();
        AttachToWindowRoot();
    }

    public override void Detach()
    {
        if (_testCanvas != null)
            _testCanvas.HandlerChanged -= OnTestCanvasHandlerChanged;

        DetachFromCanvas();
        DetachFromWindowRoot();
        _testPage = null;
        _testCanvas = null;
    }

    private void AttachToCanvas()
    {
        try
        {
            var element = _testCanvas?.Handler?.PlatformView as WindowsPlatform.UIElement;
            if (element != null)
            {
                DetachFromCanvas();
                _platformView = element;
                _platformView.PointerPressed += OnPointerDown;
                _platformView.PointerMoved += OnPointerMove;
                _platformView.PointerReleased += OnPointerUp;
                _platformView.PointerWheelChanged += OnPointerWheelChanged;
            }
        }
        catch { }
    }

    private void DetachFromCanvas()
    {
        if (_platformView != null)
        {
            _platformView.PointerPressed -= OnPointerDown;
            _platformView.PointerMoved -= OnPointerMove;
            _platformView.PointerReleased -= OnPointerUp;
            _platformView.PointerWheelChanged -= OnPointerWheelChanged;
            _platformView = null;
        }
    }

    private void AttachToWindowRoot()
    {
        try
        {
            var mauiWindow = _testPage?.Window;
            if (mauiWindow?.Handler?.PlatformView is WindowsPlatform.Window nativeWindow)
            {
                var root = nativeWindow.Content;
                if (root != null)
                {
                    DetachFromWindowRoot();
                    _windowRoot = root;
                    _windowRoot.KeyDown += OnWindowKeyDown;
                    _windowRoot.KeyUp += OnWindowKeyUp;
                }
            }
        }
        catch { }
    }

    private void DetachFromWindowRoot()
    {
        if (_windowRoot != null)
        {
            _windowRoot.KeyDown -= OnWindowKeyDown;
            _windowRoot.KeyUp -= OnWindowKeyUp;
            _windowRoot = null;
        }
    }


    private void OnPointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (sender is not WindowsPlatform.UIElement element || _testPage is null)
                return;

            var pointerPoint = e.GetCurrentPoint(element);
            var delta = pointerPoint.Properties.MouseWheelDelta;

            if (delta != 0)
            {
                var scale = delta > 0 ? 1.15f : 0.87f;
                var pivot = new SkiaSharp.SKPoint((float)pointerPoint.Position.X, (float)pointerPoint.Position.Y);
                _testPage.ZoomAtPoint(scale, pivot);
                e.Handled = true;
            }
        }
        catch { }
    }

    private void OnPointerDown(object sender, PointerRoutedEventArgs e)
    {
        if (sender is not WindowsPlatform.UIElement element || _testPage is null)
            return;

        var pointerPoint = e.GetCurrentPoint(element);
        var point = new SkiaSharp.SKPoint((float)pointerPoint.Position.X, (float)pointerPoint.Position.Y);
        var isMiddle = pointerPoint.Properties.IsRightButtonPressed || pointerPoint.Properties.IsMiddleButtonPressed;

        _testPage.HandlePointerDown(point, isMiddle);
        e.Handled = true;
    }

    private void OnPointerMove(object sender, PointerRoutedEventArgs e)
    {
        if (sender is not WindowsPlatform.UIElement element || _testPage is null)
            return;

        var pointerPoint = e.GetCurrentPoint(element);
        var point = new SkiaSharp.SKPoint((float)pointerPoint.Position.X, (float)pointerPoint.Position.Y);
        var isMiddle = pointerPoint.Properties.IsRightButtonPressed || pointerPoint.Properties.IsMiddleButtonPressed;

        _testPage.HandlePointerMove(point, isMiddle);
        e.Handled = true;
    }

    private void OnPointerUp(object sender, PointerRoutedEventArgs e)
    {
        if (sender is not WindowsPlatform.UIElement element || _testPage is null)
            return;

        var pointerPoint = e.GetCurrentPoint(element);
        var point = new SkiaSharp.SKPoint((float)pointerPoint.Position.X, (float)pointerPoint.Position.Y);
        var isMiddle = pointerPoint.Properties.IsRightButtonPressed || pointerPoint.Properties.IsMiddleButtonPressed;

        _testPage.HandlePointerUp(point, isMiddle);
        e.Handled = true;
    }

    private void OnWindowKeyDown(object sender, KeyRoutedEventArgs e)
    {
        try
        {
            if (sender is WindowsPlatform.UIElement element)
            {
                var focusedElement = WindowsPlatform.Input.FocusManager.GetFocusedElement(element.XamlRoot);

                var isControlDown = (GetAsyncKeyState(0x11) & 0x8000) != 0;
                if (!isControlDown)
                {
                    if (focusedElement is WindowsPlatform.Controls.TextBox || PropertyInputFocusTracker.IsAnyInputFocused)
                    {
                        var key = (int)e.Key;
                        if (key == 0xBB || key == 0x6B) 
                        {
                            if (PropertyInputFocusTracker.IsNumericInputFocused)
                            {
                                PropertyInputFocusTracker.StepNumericValue(true);
                                e.Handled = true;
                                return;
                            }
                        }
                        else if (key == 0xBD || key == 0x6D) 
                        {
                            if (PropertyInputFocusTracker.IsNumericInputFocused)
                            {
                                PropertyInputFocusTracker.StepNumericValue(false);
                                e.Handled = true;
                                return;
                            }
                        }
                        return;
                    }
                }
            }

            var vKey = (int)e.Key;

            if (vKey == 32) { IsSpaceDown = true; return; }
            if (vKey == 16) { IsShiftDown = true; return; }

            var isControlDownVal = (GetAsyncKeyState(0x11) & 0x8000) != 0;
            var isShiftDownVal = (GetAsyncKeyState(0x10) & 0x8000) != 0 || IsShiftDown;

            var action = MapShortcut(vKey, isControlDownVal, isShiftDownVal);

            if (action.HasValue && _testPage is not null)
            {
                _testPage.ExecuteAction(action.Value);
                e.Handled = true;
            }
        }
        catch { }
    }

    public override bool IsActiveShortcutContext => IsMouseInside || (_windowRoot != null
            && _windowRoot.FocusState != WindowsPlatform.FocusState.Unfocused);

    internal static ComponentEditorAction? MapShortcut(int vKey, bool isControl, bool isShift)
    {
        if (isControl && isShift && vKey == 90)
            return ComponentEditorAction.Redo;
        if (isControl && vKey == 90)
            return ComponentEditorAction.Undo;
        if (isControl && vKey == 89)
            return ComponentEditorAction.Redo;
        if (isControl && vKey == 83)
            return ComponentEditorAction.Save;
        if (isControl && vKey == 68)
            return ComponentEditorAction.Duplicate;
        if (isControl && vKey == 65)
            return ComponentEditorAction.SelectAll;

        if (vKey == 0xBB || vKey == 0x6B) return ComponentEditorAction.ZoomIn;
        if (vKey == 0xBD || vKey == 0x6D) return ComponentEditorAction.ZoomOut;
        if (vKey == 0x30 || vKey == 0x60 || vKey == 0x46 || vKey == 0x48 || vKey == 0x24)
            return ComponentEditorAction.ResetView;
        if (vKey == 0x1B)
            return ComponentEditorAction.Escape;
        if (vKey == 0x2E || vKey == 0x08)
            return ComponentEditorAction.DeleteSelected;
        if (vKey == 0x52)
            return ComponentEditorAction.RotateSelected;

        if (!isControl && !isShift && vKey >= 0x31 && vKey <= 0x39)
            return ComponentEditorAction.SelectTool1 + (vKey - 0x31);

        return null;
    }

    private void OnWindowKeyUp(object sender, KeyRoutedEventArgs e)
    {
        try
        {
            var vKey = (int)e.Key;
            if (vKey == 32) IsSpaceDown = false;
            else if (vKey == 16) IsShiftDown = false;
        }
        catch { }
    }

    public override void SetCursor(CanvasCursorType cursorType)
    {
        WindowsCursorHelper.SetCursor(_platformView, cursorType);
    }

    public override void Dispose()
    {
        Detach();
    }
}
#endif
