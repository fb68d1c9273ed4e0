/*
 * Per-kind behaviour of an editor shape: display names and labels, trait flags the editor branches
 * on, placing by click or creating by drag, drawing in several states, and export to drawing
 * shapes and pins. A nullable ToolDefinition lets a handler either offer a tool or not.
 */
using SkiaSharp;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.ViewModels;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Shapes;

public interface IComponentEditorShapeHandler
{
    ComponentEditorShapeKind Kind { get; }
    ComponentEditorToolDefinition? ToolDefinition { get; }

    string GetDisplayName(ComponentEditorShape shape);
    string GetFullDisplayName(ComponentEditorShape shape);
    string GetCanvasLabel(ComponentEditorShape shape);
    bool IsCircleOrHole { get; }
    bool IsBody { get; }
    bool IsPin { get; }
    bool IsResizable { get; }
    bool CanEditLabel { get; }

    void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint);
    /// <summary>
    /// The drag arrives as start, end, mid, dx, dy and dist; DrawCreationPreview takes the same
    /// set, so the preview can match the shape this creates.
    /// </summary>
    void CreateFromDrag(ComponentEditorViewModel viewModel, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist);

    /// <summary>
    /// All drawing members share a ShapeRenderContext; the ghost is drawn at a snapped point, and
    /// the creation preview takes the drag values.
    /// </summary>
    void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected);
    void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected);
    void DrawSelectionHighlight(ShapeRenderContext context, ComponentEditorShape shape);
    void DrawGhost(ShapeRenderContext context, Vector2 snapped, ComponentEditorViewModel viewModel);
    void DrawCreationPreview(ShapeRenderContext context, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist, ComponentEditorViewModel viewModel);

    /// <summary>
    /// Appends domain drawing shapes for this editor shape to targetList, with the geometry service
    /// for derived points.
    /// </summary>
    void AddDrawingShapes(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, System.Collections.Generic.List<DrawingShape> targetList);
    /// <summary>
    /// A null result means this shape yields no pin; index and defaultHoleDiameter go into the pin
    /// that is built.
    /// </summary>
    Pin? CreatePin(ComponentEditorShape shape, int index, double defaultHoleDiameter);

    /// <summary>
    /// The four extents are passed by ref, so one running set can be widened across many shapes in
    /// turn.
    /// </summary>
    void AutoCenterBounds(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, ref float minX, ref float maxX, ref float minY, ref float maxY);
}
