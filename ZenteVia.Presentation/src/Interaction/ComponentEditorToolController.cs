using SkiaSharp;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Localization;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Shapes;
using ZenteVia.Presentation.ViewModels;
using Metrics = ZenteVia.Presentation.Constants.ComponentEditorConstants.Metrics;

namespace ZenteVia.Presentation.Interaction;

/// <summary>
/// Pointer handling of the editor canvas. A drawing tool places its shape on a click and sizes it
/// on a drag; the Select tool (or no tool) grabs a curve handle, moves the shape under the pointer
/// with the rest of the selection, or box-selects on empty canvas. Every change goes through the
/// view model, and each move or handle drag is one undo step.
/// </summary>
public sealed class ComponentEditorToolController : IComponentEditorToolController
{
    private readonly IComponentEditorGeometryService _geometryService;
    private readonly IComponentEditorShapeRegistry _shapeRegistry;

    private Vector2 _dragStartWorld;
    private List<ComponentEditorShape>? _moveOriginals;
    private List<ComponentEditorShape>? _moveCurrent;
    private bool _moveStarted;
    private ComponentEditorShape? _handleOriginal;
    private ComponentEditorShape? _handleCurrent;

    public ComponentEditorToolController(IComponentEditorGeometryService geometryService, IComponentEditorShapeRegistry shapeRegistry)
    {
        _geometryService = geometryService;
        _shapeRegistry = shapeRegistry;
    }

    public ComponentEditorToolState State { get; private set; } = ComponentEditorToolState.Empty;

    public event EventHandler? StateChanged;

    public void HandlePointerDown(Vector2 world, bool isSpaceDown, ComponentEditorViewModel viewModel)
    {
        // With space held the page pans; the tool does nothing.
        if (isSpaceDown) return;

        State = State with { HoverWorld = world, IsMouseInside = true };
        if (!IsSelectMode(viewModel))
        {
            State = State with { IsCreatingShape = true, CreateStartWorld = world };
            RaiseStateChanged();
            return;
        }

        var handle = _geometryService.HitTestCurveHandle(viewModel.Shapes, world, Metrics.HandleHitRadius);
        if (handle is { } hit)
        {
            viewModel.SelectedShape = hit.Shape;
            _handleOriginal = _handleCurrent = hit.Shape;
            _dragStartWorld = world;
            State = State with { DraggingCurveHandle = hit.Handle, HoveredCurveHandle = hit };
            RaiseStateChanged();
            return;
        }

        var shape = _geometryService.HitTest(viewModel.Shapes, world, Metrics.HitSlop);
        if (shape != null)
        {
            // A shape already in the selection moves with the whole selection; any other shape
            // becomes the only selected one.
            if (!viewModel.SelectedShapes.Contains(shape))
            {
                viewModel.SelectedShape = shape;
            }
            _dragStartWorld = world;
            _moveOriginals = viewModel.SelectedShapes.Count > 0 ? viewModel.SelectedShapes.ToList() : new List<ComponentEditorShape> { shape };
            _moveCurrent = _moveOriginals.ToList();
            _moveStarted = false;
            State = State with { HoveredShape = shape };
            RaiseStateChanged();
            return;
        }

        State = State with { IsBoxSelecting = true, BoxSelectStartWorld = world, BoxSelectCurrentWorld = world };
        RaiseStateChanged();
    }

    public void HandlePointerMove(Vector2 world, ComponentEditorViewModel viewModel)
    {
        State = State with { HoverWorld = world, IsMouseInside = true };

        if (State.IsCreatingShape)
        {
            // The renderer draws the preview from CreateStartWorld to HoverWorld.
        }
        else if (_handleCurrent != null && _handleOriginal != null)
        {
            DragHandle(world, viewModel);
        }
        else if (_moveOriginals != null && _moveCurrent != null)
        {
            MoveSelection(world, viewModel);
        }
        else if (State.IsBoxSelecting)
        {
            State = State with { BoxSelectCurrentWorld = world };
        }
        else
        {
            UpdateHover(world, viewModel);
        }

        RaiseStateChanged();
    }

    public void HandlePointerUp(Vector2 world, ComponentEditorViewModel viewModel)
    {
        State = State with { HoverWorld = world };

        if (State.IsCreatingShape)
        {
            State = State with { IsCreatingShape = false };
            CreateShape(State.CreateStartWorld, world, viewModel);
        }
        else if (_handleCurrent != null || _moveOriginals != null)
        {
            EndDrag(viewModel);
        }
        else if (State.IsBoxSelecting)
        {
            var start = State.BoxSelectStartWorld;
            State = State with { IsBoxSelecting = false };
            // A box smaller than the threshold is a click on empty canvas, which clears the
            // selection.
            viewModel.SetMultiSelection(Vector2.Distance(start, world) < Metrics.BoxSelectDistanceThreshold
                ? Array.Empty<ComponentEditorShape>()
                : _geometryService.FindShapesInBox(viewModel.Shapes, new SKRect(start.X, start.Y, world.X, world.Y)));
        }

        RaiseStateChanged();
    }

    public void HandlePointerExited()
    {
        State = State with { IsMouseInside = false, HoveredShape = null, HoveredCurveHandle = null };
        RaiseStateChanged();
    }

    public void CancelInteraction(ComponentEditorViewModel viewModel)
    {
        // A move or handle drag in progress puts the shapes back as they were before it.
        if (_handleCurrent != null && _handleOriginal != null)
        {
            ReplaceShape(viewModel, _handleCurrent, _handleOriginal);
            viewModel.UpdateSelectedShapeLive(_handleOriginal);
            EndDrag(viewModel);
        }
        else if (_moveOriginals != null && _moveCurrent != null)
        {
            for (var i = 0; i < _moveOriginals.Count; i++)
                ReplaceShape(viewModel, _moveCurrent[i], _moveOriginals[i]);
            EndDrag(viewModel);
        }

        State = ComponentEditorToolState.Empty with { HoverWorld = State.HoverWorld, IsMouseInside = State.IsMouseInside };
        RaiseStateChanged();
    }

    private static bool IsSelectMode(ComponentEditorViewModel viewModel)
        => string.IsNullOrWhiteSpace(viewModel.SelectedTool)
           || string.Equals(viewModel.SelectedTool, LibraryConstants.ToolNameSelect, StringComparison.OrdinalIgnoreCase);

    private Vector2 Snap(Vector2 point, ComponentEditorViewModel viewModel)
        => viewModel.IsGridSnapped ? _geometryService.Snap(point, viewModel.GridSize) : point;

    private void CreateShape(Vector2 startWorld, Vector2 endWorld, ComponentEditorViewModel viewModel)
    {
        // The same snapped points and extents as the renderer's creation preview.
        var start = Snap(startWorld, viewModel);
        var end = Snap(endWorld, viewModel);
        var dx = Math.Abs(end.X - start.X);
        var dy = Math.Abs(end.Y - start.Y);
        var dist = MathF.Sqrt(dx * dx + dy * dy);
        var handler = string.IsNullOrWhiteSpace(viewModel.SelectedTool) ? null : _shapeRegistry.FindByToolName(viewModel.SelectedTool);
        if (dist < Metrics.MinDragDistance || handler == null)
        {
            viewModel.PlaceShape(startWorld);
            return;
        }

        viewModel.SaveUndoState();
        handler.CreateFromDrag(viewModel, start, end, new Vector2((start.X + end.X) / 2f, (start.Y + end.Y) / 2f), dx, dy, dist);
    }

    private void DragHandle(Vector2 world, ComponentEditorViewModel viewModel)
    {
        var original = _handleOriginal!;
        if (!_moveStarted)
        {
            // As with a move, a press that has not travelled the minimum distance stays a click
            // and adds no undo step.
            if (Vector2.Distance(_dragStartWorld, world) < Metrics.MinDragDistance) return;
            viewModel.SaveUndoState();
            viewModel.IsDragging = true;
            _moveStarted = true;
        }

        var point = Snap(world, viewModel);
        if (original.Rotation != 0f)
        {
            // Handles live in the shape's unrotated frame.
            point = _geometryService.RotatePoint(point, _geometryService.GetShapeCenter(original), -original.Rotation);
        }

        var start = new Vector2(original.X, original.Y);
        var end = new Vector2(original.LineEndX, original.LineEndY);
        var updated = State.DraggingCurveHandle switch
        {
            CurveHandle.StartPoint => original with { X = point.X, Y = point.Y, Width = end.X - point.X, Height = end.Y - point.Y },
            CurveHandle.EndPoint => original with { Width = point.X - start.X, Height = point.Y - start.Y },
            CurveHandle.Start => original with { C1Offset = point - start },
            CurveHandle.End => original with { C2Offset = point - end },
            _ => original
        };

        ReplaceShape(viewModel, _handleCurrent!, updated);
        viewModel.UpdateSelectedShapeLive(updated);
        _handleCurrent = updated;
        State = State with { HoveredCurveHandle = (updated, State.DraggingCurveHandle) };
    }

    private void MoveSelection(Vector2 world, ComponentEditorViewModel viewModel)
    {
        if (!_moveStarted)
        {
            // A press that has not travelled the minimum distance stays a click.
            if (Vector2.Distance(_dragStartWorld, world) < Metrics.MinDragDistance) return;
            viewModel.SaveUndoState();
            viewModel.IsDragging = true;
            _moveStarted = true;
        }

        // The offset is snapped, so shapes that sit on the grid stay on it.
        var delta = Snap(world - _dragStartWorld, viewModel);
        for (var i = 0; i < _moveOriginals!.Count; i++)
        {
            var original = _moveOriginals[i];
            var moved = original with { X = original.X + delta.X, Y = original.Y + delta.Y };
            var current = _moveCurrent![i];
            var wasPrimary = current == viewModel.SelectedShape;
            ReplaceShape(viewModel, current, moved);
            if (wasPrimary) viewModel.UpdateSelectedShapeLive(moved);
            _moveCurrent[i] = moved;
        }
    }

    private void UpdateHover(Vector2 world, ComponentEditorViewModel viewModel)
    {
        if (!IsSelectMode(viewModel))
        {
            State = State with { HoveredShape = null, HoveredCurveHandle = null, CursorType = CanvasCursorType.Cross, BadgeType = CanvasCursorBadgeType.Plus };
            return;
        }

        var handle = _geometryService.HitTestCurveHandle(viewModel.Shapes, world, Metrics.HandleHitRadius);
        var shape = handle == null ? _geometryService.HitTest(viewModel.Shapes, world, Metrics.HitSlop) : null;
        State = State with
        {
            HoveredCurveHandle = handle,
            HoveredShape = shape,
            CursorType = handle != null ? CanvasCursorType.Hand : shape != null ? CanvasCursorType.SizeAll : CanvasCursorType.Default,
            BadgeType = CanvasCursorBadgeType.None
        };
    }

    /// <summary>
    /// Swaps a shape for its new copy in the shape list and in the selection.
    /// </summary>
    private static void ReplaceShape(ComponentEditorViewModel viewModel, ComponentEditorShape current, ComponentEditorShape updated)
    {
        var index = viewModel.Shapes.IndexOf(current);
        if (index >= 0) viewModel.Shapes[index] = updated;
        var selectedIndex = viewModel.SelectedShapes.IndexOf(current);
        if (selectedIndex >= 0) viewModel.SelectedShapes[selectedIndex] = updated;
    }

    private void EndDrag(ComponentEditorViewModel viewModel)
    {
        if (_moveStarted)
        {
            // Ending the drag raises the muted notifications once; the inspector then reads the
            // final shape.
            viewModel.IsDragging = false;
            viewModel.RefreshSelectionInspector();
        }

        _moveOriginals = _moveCurrent = null;
        _moveStarted = false;
        _handleOriginal = _handleCurrent = null;
        State = State with { DraggingCurveHandle = CurveHandle.None };
    }

    private void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);
}
