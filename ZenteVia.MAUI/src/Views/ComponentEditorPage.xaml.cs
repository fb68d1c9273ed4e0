using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.Services;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Rendering;
using ZenteVia.Presentation.Shapes;
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Presentation.Viewport;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace ZenteVia.MAUI.Views;

/// <summary>
/// The component (footprint) editor: a Skia canvas drawn by the renderer, pointer input turned
/// into world points by the viewport and handed to the tool controller, keyboard actions from the
/// platform input mapped to the view model's commands.
/// </summary>
public partial class ComponentEditorPage : ContentPage, IDisposable
{
    private readonly ComponentEditorViewModel _viewModel;
    private readonly IComponentEditorViewport _viewport;
    private readonly IComponentEditorRenderer _renderer;
    private readonly IComponentEditorToolController _toolController;
    private readonly IComponentEditorPlatformInput _input;
    private INotifyCollectionChanged? _observedShapes;
    private SKPoint _lastMouseDip;
    private bool _isPanning;
    private bool _isDisposed;

    /// <summary>
    /// The editor page on screen, if any; the Mac key and mouse monitor routes its events here.
    /// </summary>
    public static ComponentEditorPage? ActiveInstance { get; private set; }

    public ComponentEditorPage(
        ComponentEditorViewModel viewModel,
        IComponentEditorViewport viewport,
        IComponentEditorRenderer renderer,
        IComponentEditorToolController toolController,
        IComponentEditorPlatformInput input)
    {
        _viewModel = viewModel;
        _viewport = viewport;
        _renderer = renderer;
        _toolController = toolController;
        _input = input;

        InitializeComponent();
        Title = LocalizationResourceManager.Instance["ComponentEditor_Title"];
        BindableLayout.SetItemTemplate(ToolSectionsLayout, new DataTemplate(CreateToolSectionContent));
        BindingContext = viewModel;

        Canvas.PaintSurface += OnPaintSurface;
        Canvas.EnableTouchEvents = true;
        Canvas.Touch += OnCanvasTouch;
        _toolController.StateChanged += OnToolStateChanged;
        _viewport.ViewportChanged += OnViewportChanged;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        _viewModel.SelectedShapes.CollectionChanged += OnShapesCollectionChanged;
        ObserveShapes();
        _viewModel.ZoomRequested += OnZoomRequested;
        _viewModel.ResetZoomRequested += _viewport.ResetZoom;
        _viewModel.ZoomToFitRequested += _viewport.Reset;
        _viewModel.CloseRequested += OnCloseRequested;

        _input.Attach(this, Canvas);
        _input.ConfigureShortcutsScrollView(ShortcutsScrollView);
    }

    public IComponentEditorViewport Viewport => _viewport;

    public bool IsShortcutsModalOpen => _viewModel.IsShortcutsOpen;

    public bool IsActiveShortcutContext => _input.IsActiveShortcutContext;

    private float DipWidth => _input.ActualDIPWidth ?? (float)Canvas.Width;

    private float DipHeight => _input.ActualDIPHeight ?? (float)Canvas.Height;

    /// <summary>
    /// Canvas pixels per DIP; 1 while the canvas has no size yet.
    /// </summary>
    private float PixelScale => DipWidth > 0 && Canvas.CanvasSize.Width > 0 ? Canvas.CanvasSize.Width / DipWidth : 1f;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ActiveInstance = this;
    }

    /// <summary>
    /// Runs a keyboard action sent by the platform input.
    /// </summary>
    public void ExecuteAction(ComponentEditorAction action)
    {
        switch (action)
        {
            case ComponentEditorAction.Undo:
                Execute(_viewModel.UndoCommand);
                break;
            case ComponentEditorAction.Redo:
                Execute(_viewModel.RedoCommand);
                break;
            case ComponentEditorAction.Save:
                Execute(_viewModel.SaveCommand);
                break;
            case ComponentEditorAction.Duplicate:
                Execute(_viewModel.DuplicateSelectedShapeCommand);
                break;
            case ComponentEditorAction.SelectAll:
                _viewModel.SetMultiSelection(_viewModel.Shapes.ToList());
                break;
            case ComponentEditorAction.ZoomIn:
                _viewModel.ZoomIn();
                break;
            case ComponentEditorAction.ZoomOut:
                _viewModel.ZoomOut();
                break;
            case ComponentEditorAction.ResetZoom:
                _viewport.ResetZoom();
                break;
            case ComponentEditorAction.ResetView:
                _viewport.Reset();
                break;
            case ComponentEditorAction.Escape:
                _toolController.CancelInteraction(_viewModel);
                Execute(_viewModel.SelectToolCommand);
                break;
            case ComponentEditorAction.DeleteSelected:
                Execute(_viewModel.DeleteSelectedShapeCommand);
                break;
            case ComponentEditorAction.RotateSelected:
                Execute(_viewModel.RotateSelectedShapeCommand);
                break;
            case >= ComponentEditorAction.SelectTool1 and <= ComponentEditorAction.SelectTool9:
                _viewModel.SelectToolByIndex(action - ComponentEditorAction.SelectTool1 + 1);
                break;
        }
    }

    /// <summary>
    /// Zooms about a point given in canvas DIPs (mouse wheel).
    /// </summary>
    public void ZoomAtPoint(float factor, SKPoint pivotDip)
    {
        _viewport.ZoomAtPoint(factor, pivotDip.X, pivotDip.Y, Canvas.CanvasSize.Width, Canvas.CanvasSize.Height, DipWidth, DipHeight);
    }

    /// <summary>
    /// A press with the middle or right button, or with Space held, pans the view; any other press
    /// goes to the tool controller.
    /// </summary>
    public void HandlePointerDown(SKPoint dip, bool isMiddleOrRight)
    {
        _lastMouseDip = dip;
        _isPanning = isMiddleOrRight || _input.IsSpaceDown;
        if (!isMiddleOrRight)
        {
            _toolController.HandlePointerDown(ToWorld(dip), _input.IsSpaceDown, _viewModel);
        }
    }

    public void HandlePointerMove(SKPoint dip, bool isMiddleOrRight)
    {
        var world = ToWorld(dip);
        _viewModel.MousePositionX = world.X;
        _viewModel.MousePositionY = world.Y;
        if (_isPanning)
        {
            _viewport.Pan((dip.X - _lastMouseDip.X) * PixelScale, (dip.Y - _lastMouseDip.Y) * PixelScale);
            _lastMouseDip = dip;
            return;
        }

        _lastMouseDip = dip;
        _toolController.HandlePointerMove(world, _viewModel);
    }

    public void HandlePointerUp(SKPoint dip, bool isMiddleOrRight)
    {
        _lastMouseDip = dip;
        if (_isPanning)
        {
            _isPanning = false;
            return;
        }

        _toolController.HandlePointerUp(ToWorld(dip), _viewModel);
    }

    public void SetLastMouseDIP(SKPoint pt) => _lastMouseDip = pt;

    public bool HandleMacKeyDown(ushort keyCode, nuint modifiers) => _input.HandleMacKeyDown(keyCode, modifiers);

    public void ScrollShortcutsByDelta(float deltaY) => _input.ScrollShortcutsByDelta(ShortcutsScrollView, deltaY);

    public bool TryGetCanvasPoint(double windowX, double windowY, out SKPoint canvasPoint) => _input.TryGetCanvasPoint(windowX, windowY, out canvasPoint);

    public bool IsWindowPointInside(double windowX, double windowY) => _input.IsWindowPointInside(windowX, windowY);

    public void OnMacDeltaPan(float deltaX, float deltaY) => _input.OnMacDeltaPan(deltaX, deltaY);

    private Vector2 ToWorld(SKPoint dip)
    {
        return _viewport.ScreenToWorld(dip.X, dip.Y, Canvas.CanvasSize.Width, Canvas.CanvasSize.Height, DipWidth);
    }

    private static void Execute(ICommand command, object? parameter = null)
    {
        if (command.CanExecute(parameter))
        {
            command.Execute(parameter);
        }
    }

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        _renderer.Render(e.Surface.Canvas, e.Info, _viewport, _viewModel, _toolController.State);
    }

    /// <summary>
    /// Pointer input where the platform input does not take it directly: locations arrive in canvas
    /// pixels and are turned into DIPs.
    /// </summary>
    private void OnCanvasTouch(object? sender, SKTouchEventArgs e)
    {
        if (_input.HandlesPointerEventsDirectly)
        {
            return;
        }

        var dip = new SKPoint(e.Location.X / PixelScale, e.Location.Y / PixelScale);
        var isMiddleOrRight = e.MouseButton is SKMouseButton.Middle or SKMouseButton.Right;
        switch (e.ActionType)
        {
            case SKTouchAction.Entered:
                _input.IsMouseInside = true;
                break;
            case SKTouchAction.Pressed:
                HandlePointerDown(dip, isMiddleOrRight);
                break;
            case SKTouchAction.Moved:
                HandlePointerMove(dip, isMiddleOrRight);
                break;
            case SKTouchAction.Released:
                HandlePointerUp(dip, isMiddleOrRight);
                break;
            case SKTouchAction.Cancelled:
                _isPanning = false;
                _toolController.CancelInteraction(_viewModel);
                break;
            case SKTouchAction.Exited:
                _input.IsMouseInside = false;
                _toolController.HandlePointerExited();
                break;
            case SKTouchAction.WheelChanged when e.WheelDelta != 0:
                ZoomAtPoint(e.WheelDelta > 0 ? ComponentEditorConstants.Viewport.WheelZoomInFactor : ComponentEditorConstants.Viewport.WheelZoomOutFactor, dip);
                break;
        }

        e.Handled = true;
    }

    private void OnToolStateChanged(object? sender, EventArgs e)
    {
        _input.SetCursor(_toolController.State.CursorType);
        Canvas.InvalidateSurface();
    }

    private void OnViewportChanged(object? sender, EventArgs e)
    {
        // The view model shows the zoom in percent of the default zoom.
        _viewModel.ZoomLevel = _viewport.ZoomLevel / ComponentEditorConstants.Viewport.DefaultZoom * 100f;
        Canvas.InvalidateSurface();
    }

    private void OnZoomRequested(float factor)
    {
        _viewport.ZoomAtPoint(factor, null, null, Canvas.CanvasSize.Width, Canvas.CanvasSize.Height, DipWidth, DipHeight);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ComponentEditorViewModel.Shapes):
                ObserveShapes();
                Canvas.InvalidateSurface();
                break;
            case "GeneratedFootprint":
            case nameof(ComponentEditorViewModel.SelectedShape):
            case nameof(ComponentEditorViewModel.SelectedTool):
            case nameof(ComponentEditorViewModel.GridSize):
            case nameof(ComponentEditorViewModel.IsGridVisible):
            case nameof(ComponentEditorViewModel.ShowOriginCrosshairs):
                Canvas.InvalidateSurface();
                break;
        }
    }

    private void ObserveShapes()
    {
        if (_observedShapes is not null)
        {
            _observedShapes.CollectionChanged -= OnShapesCollectionChanged;
        }

        _observedShapes = _viewModel.Shapes;
        _observedShapes.CollectionChanged += OnShapesCollectionChanged;
    }

    private void OnShapesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Canvas.InvalidateSurface();

    private void OnShapeItemTapped(object? sender, TappedEventArgs e)
    {
        if (sender is BindableObject { BindingContext: ComponentEditorShape shape })
        {
            _viewModel.SelectedShape = shape;
        }
    }

    /// <summary>
    /// Closes the editor: pops it when it was shown as a modal page, otherwise closes its own
    /// window.
    /// </summary>
    private async void OnCloseRequested()
    {
        await PopupWindowService.ClosePageAsync(this);
        Dispose();
    }

    /// <summary>
    /// Builds one toolbox button for a ComponentEditorToolButton; the active tool is highlighted.
    /// </summary>
    private object CreateEditorButton()
    {
        var button = new Button();
        button.SetBinding(Button.TextProperty, nameof(ComponentEditorToolButton.Icon));
        button.SetBinding(Button.CommandProperty, nameof(ComponentEditorToolButton.Command));
        button.SetBinding(Button.CommandParameterProperty, nameof(ComponentEditorToolButton.ToolName));
        button.SetBinding(ToolTipProperties.TextProperty, nameof(ComponentEditorToolButton.ToolTip));

        var activeTrigger = new DataTrigger(typeof(Button))
        {
            Binding = new Binding(nameof(ComponentEditorToolButton.IsActive)),
            Value = true,
        };
        activeTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#2D6A4F") });
        activeTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.FromArgb("#F3FFF7") });
        activeTrigger.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromArgb("#6FBF91") });
        button.Triggers.Add(activeTrigger);

        return button;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        if (ActiveInstance == this)
        {
            ActiveInstance = null;
        }

        Canvas.PaintSurface -= OnPaintSurface;
        Canvas.Touch -= OnCanvasTouch;
        _toolController.StateChanged -= OnToolStateChanged;
        _viewport.ViewportChanged -= OnViewportChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _viewModel.SelectedShapes.CollectionChanged -= OnShapesCollectionChanged;
        if (_observedShapes is not null)
        {
            _observedShapes.CollectionChanged -= OnShapesCollectionChanged;
        }

        _viewModel.ZoomRequested -= OnZoomRequested;
        _viewModel.ResetZoomRequested -= _viewport.ResetZoom;
        _viewModel.ZoomToFitRequested -= _viewport.Reset;
        _viewModel.CloseRequested -= OnCloseRequested;
        _input.Detach();
        _input.Dispose();
        _renderer.Dispose();
    }
}
