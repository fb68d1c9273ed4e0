using System.ComponentModel;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Rendering;
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Presentation.Viewport;

namespace ZenteVia.MAUI.Views;

/// <summary>
/// The board canvas: paints the canvas view model through PCBCanvasRenderer and hands pointer,
/// tap, pan, pinch, wheel and drop input to it. Screen points are in device-independent units of
/// the canvas; the view model works in board (world) coordinates.
/// </summary>
public partial class PCBCanvasView : ContentView
{
    /// <summary>
    /// One wheel notch multiplies the zoom by 1.1 forward and by 1/1.1 (about 0.909) backward, so a
    /// notch in and a notch out restore the same zoom.
    /// </summary>
    private const float WheelZoomFactor = 1.1f;

    private readonly IPCBCanvasRenderer _renderer = new PCBCanvasRenderer();
    private readonly IPCBCanvasViewport _viewport = new PCBCanvasViewport();
    /// <summary>
    /// This field is not readonly because Unloaded disposes the input and replaces it, so a view
    /// that is loaded again attaches a fresh one.
    /// </summary>
    private IPCBCanvasPlatformInput _input = PCBCanvasPlatformInputFactory.Create();
    private PCBCanvasViewModel? _subscribedViewModel;
    private bool _isPanning;
    private Vector2? _lastPanPoint;
    private bool _isPinching;

    public PCBCanvasView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded;
        Unloaded += OnViewUnloaded;
    }

    public PCBCanvasViewModel? ViewModel => BindingContext as PCBCanvasViewModel;

    private void OnViewLoaded(object? sender, EventArgs e)
    {
        _input.Attach(this, InputOverlay, CanvasView);
    }

    private void OnViewUnloaded(object? sender, EventArgs e)
    {
        _input.Detach();
        _input.Dispose();
        // A new input is made here so the next Loaded has one to attach; the disposed input is
        // never used again.
        _input = PCBCanvasPlatformInputFactory.Create();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // The old view model is unsubscribed first, so a replaced view model can no longer trigger
        // repaints of this canvas.
        if (_subscribedViewModel is not null)
        {
            _subscribedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _subscribedViewModel = ViewModel;
        if (_subscribedViewModel is not null)
        {
            _subscribedViewModel.PropertyChanged += OnViewModelPropertyChanged;
            // A new view model gets the current canvas size at once instead of waiting for the
            // next size change.
            UpdateCanvasSize();
        }

        CanvasView.InvalidateSurface();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PCBCanvasViewModel.BoardOutlinePath))
        {
            // The renderer caches the board outline, and the cache must be dropped or the old path
            // keeps being drawn.
            _renderer.ClearBoardOutlineCache();
        }
        else if (e.PropertyName == nameof(PCBCanvasViewModel.CursorType) && ViewModel is { } vm)
        {
            _input.SetCursor(vm.CursorType);
        }

        CanvasView.InvalidateSurface();
    }

    private void OnCanvasSizeChanged(object? sender, EventArgs e)
    {
        UpdateCanvasSize();
    }

    private void UpdateCanvasSize()
    {
        // Before layout the size is not positive, and such a size is never passed to the view
        // model.
        if (CanvasView.Width > 0 && CanvasView.Height > 0)
        {
            ViewModel?.UpdateCanvasSize((float)CanvasView.Width, (float)CanvasView.Height);
        }
    }

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        if (ViewModel is not { } vm)
        {
            // With no view model the surface is still cleared, so stale pixels are not left on
            // screen.
            e.Surface.Canvas.Clear(SKColors.Black);
            return;
        }

        _renderer.Render(e.Surface.Canvas, e.Info, (float)CanvasView.Width, vm);
    }

    /// <summary>Converts a point on the canvas (device-independent units) to board coordinates.</summary>
    public Vector2 ScreenToWorld(Vector2 screenPoint) =>
        ViewModel is { } vm ? _viewport.ScreenToWorld(screenPoint, vm.Viewport) : screenPoint;

    /// <summary>
    /// Positions are taken relative to InputOverlay. A null position makes every caller drop the
    /// event.
    /// </summary>
    private Vector2? GetScreenPoint(Func<Element?, Point?> getPosition) =>
        getPosition(InputOverlay) is { } point ? new Vector2((float)point.X, (float)point.Y) : null;

    private void OnPointerEntered(object? sender, PointerEventArgs e)
    {
        if (ViewModel is { } vm)
        {
            vm.IsMouseInside = true;
        }
    }

    private void OnPointerExited(object? sender, PointerEventArgs e)
    {
        if (ViewModel is { } vm)
        {
            vm.IsMouseInside = false;
        }
    }

    /// <summary>
    /// Right button, middle-button pan or the pan tool pan the view; any other press goes to the
    /// view model.
    /// </summary>
    private void OnPointerPressed(object? sender, PointerEventArgs e)
    {
        // When the platform input takes pointer events itself, these handlers do nothing, so no
        // event is handled twice. During a pinch, pointer events are ignored so the fingers don't
        // also drag.
        if (_input.HandlesPointerEventsDirectly || _isPinching || ViewModel is not { } vm || GetScreenPoint(e.GetPosition) is not { } screen)
        {
            return;
        }

        if (_input.IsRightClick(e) || _input.IsMiddlePanActive || vm.InteractionMode == InteractionMode.Pan)
        {
            _isPanning = true;
            // The press point is stored so the first move pans by its distance from here, not from
            // an older point.
            _lastPanPoint = screen;
            return;
        }

        // Shift is read again on every event, so a change between press and release is seen.
        vm.IsShiftDown = _input.IsShiftDown;
        vm.HandlePointerDown(ScreenToWorld(screen));
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_input.HandlesPointerEventsDirectly || _isPinching || ViewModel is not { } vm || GetScreenPoint(e.GetPosition) is not { } screen)
        {
            return;
        }

        if (_isPanning)
        {
            // Panning happens only while the pan button is still held and the pan is not blocked.
            // The last point is updated either way, so panning that resumes does not jump.
            if (_lastPanPoint is { } last && _input.IsPanButtonPressed() && !_input.ShouldBlockLeftPan())
            {
                vm.PanViewport(screen - last);
            }

            _lastPanPoint = screen;
            return;
        }

        vm.IsShiftDown = _input.IsShiftDown;
        vm.HandlePointerMove(ScreenToWorld(screen));
    }

    private void OnPointerReleased(object? sender, PointerEventArgs e)
    {
        // A pan ends on release before any other check, so it ends even with no view model or
        // position. The release is not passed on, since the press was not.
        if (_isPanning)
        {
            EndMacPan();
            return;
        }

        if (_input.HandlesPointerEventsDirectly || _isPinching || ViewModel is not { } vm || GetScreenPoint(e.GetPosition) is not { } screen)
        {
            return;
        }

        vm.IsShiftDown = _input.IsShiftDown;
        vm.HandlePointerUp(ScreenToWorld(screen));
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        if (ViewModel is { } vm && GetScreenPoint(e.GetPosition) is { } screen)
        {
            vm.HandleTap(ScreenToWorld(screen));
        }
    }

    private void OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (ViewModel is { } vm && GetScreenPoint(e.GetPosition) is { } screen)
        {
            vm.HandleDoubleTap(ScreenToWorld(screen));
        }
    }

    private void OnPinchUpdated(object? sender, PinchGestureUpdatedEventArgs e)
    {
        // ScaleOrigin is a fraction of the overlay. For example, (0.5, 0.5) on an 800 × 600
        // overlay gives (400, 300).
        var center = new Vector2((float)(e.ScaleOrigin.X * InputOverlay.Width), (float)(e.ScaleOrigin.Y * InputOverlay.Height));
        switch (e.Status)
        {
            case GestureStatus.Started:
                BeginPinch(center);
                break;
            case GestureStatus.Running:
                // e.Scale is the change since the last update, so each update multiplies the zoom
                // again.
                UpdatePinch((float)e.Scale, center);
                break;
            // Completed, Canceled and any other status all end the pinch.
            default:
                EndPinch();
                break;
        }
    }

    /// <summary>The mouse wheel zooms around the pointer.</summary>
    private void OnCanvasTouch(object? sender, SKTouchEventArgs e)
    {
        if (e.ActionType != SKTouchAction.WheelChanged || e.WheelDelta == 0 || ViewModel is not { } vm)
        {
            return;
        }

        // Touch locations are in canvas pixels; the view model zooms around a point in
        // device-independent units.
        var pixelsPerUnit = CanvasView.Width > 0 && CanvasView.CanvasSize.Width > 0
            ? CanvasView.CanvasSize.Width / (float)CanvasView.Width
            : 1f;
        // For example, a canvas 1600 pixels wide shown 800 units wide gives 2 pixels per unit, so
        // a touch at x = 400 pixels becomes 200. Before layout the ratio falls back to 1.
        var center = new Vector2(e.Location.X / pixelsPerUnit, e.Location.Y / pixelsPerUnit);
        vm.ZoomViewport(e.WheelDelta > 0 ? WheelZoomFactor : 1f / WheelZoomFactor, center);
        e.Handled = true;
    }

    /// <summary>A library item dropped on the board is placed where it lands.</summary>
    private void OnDrop(object? sender, DropEventArgs e)
    {
        // A drop is placed only when its data holds a string under FootprintIdDragKey; every other
        // drop is ignored.
        if (ViewModel is { } vm
            && e.Data.Properties.TryGetValue(MainPage.FootprintIdDragKey, out var value)
            && value is string footprintId
            && GetScreenPoint(e.GetPosition) is { } screen)
        {
            vm.PlaceComponentAtPoint(footprintId, ScreenToWorld(screen));
        }
    }

    // Calls from the platform inputs (Mac Catalyst), which take the pointer events themselves.

    public bool IsPinOrRoutingAtScreen(Vector2 screenPoint, out Vector2 worldPoint)
    {
        worldPoint = ScreenToWorld(screenPoint);
        return ViewModel?.IsPinOrRoutingHit(worldPoint) ?? false;
    }

    /// <summary>
    /// Unlike the pointer handlers, these take world points directly and do not update IsShiftDown.
    /// </summary>
    public void HandleImmediatePointerDown(Vector2 worldPoint) => ViewModel?.HandlePointerDown(worldPoint);

    public void HandleImmediatePointerMove(Vector2 worldPoint) => ViewModel?.HandlePointerMove(worldPoint);

    public void HandleImmediatePointerUp(Vector2 worldPoint) => ViewModel?.HandlePointerUp(worldPoint);

    public void HandleImmediatePointerCancel() => ViewModel?.CancelDrag(restoreSelection: true);

    public void CancelMultiTouchAction() => ViewModel?.CancelDrag(restoreSelection: true);

    public void BeginMacPan()
    {
        _isPanning = true;
        // The last point is null, so the first HandleMacPanMove only records a point and pans
        // nothing.
        _lastPanPoint = null;
    }

    public void HandleMacPanMove(SKPoint currentPoint)
    {
        var point = new Vector2(currentPoint.X, currentPoint.Y);
        if (_lastPanPoint is { } last)
        {
            ViewModel?.PanViewport(point - last);
        }

        _lastPanPoint = point;
    }

    /// <summary>
    /// The deltas are applied as they come; no last point is needed.
    /// </summary>
    public void OnMacDeltaPan(float deltaX, float deltaY) => ViewModel?.PanViewport(new Vector2(deltaX, deltaY));

    public void EndMacPan()
    {
        _isPanning = false;
        _lastPanPoint = null;
    }

    /// <summary>
    /// While this flag is set, the pointer handlers ignore all input.
    /// </summary>
    public void BeginPinch(Vector2 center) => _isPinching = true;

    public void UpdatePinch(float incrementalScale, Vector2 center) => ViewModel?.ZoomViewport(incrementalScale, center);

    public void EndPinch() => _isPinching = false;

    public void DeleteSelected() => ViewModel?.DeleteSelectedCommand.Execute(null);

    public bool IsWindowPointInside(double windowX, double windowY) =>
        _input.IsWindowPointInside(windowX, windowY, CanvasView, false);

    public void ZoomAtWindowPoint(float factor, double windowX, double windowY)
    {
        // When the window point cannot be mapped onto the canvas, nothing zooms.
        if (_input.GetCanvasPointFromWindow(windowX, windowY, CanvasView) is { } screen)
        {
            ViewModel?.ZoomViewport(factor, screen);
        }
    }
}
