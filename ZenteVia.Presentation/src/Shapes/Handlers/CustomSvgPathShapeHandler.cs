/*
 * Renders shapes whose Label holds SVG path data, recentered so the path's bounds sit on the
 * shape's X, Y, and exports that path data unchanged. With no tool definition, these shapes cannot
 * be drawn from a tool here. They are also not resizable, and their label is not editable in the
 * editor.
 */
using System.Collections.Generic;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Presentation.Geometry;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

public sealed class CustomSvgPathShapeHandler : ComponentEditorShapeHandlerBase
{
    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.CustomSvgPath;
    public override ComponentEditorToolDefinition? ToolDefinition => null;
    public override bool IsCircleOrHole => false;
    public override bool IsPin => false;
    public override bool IsResizable => false;
    public override bool CanEditLabel => false;

    public override string GetDisplayName(ComponentEditorShape shape) => ComponentEditorStrings.ShapeSvg;
    public override string GetFullDisplayName(ComponentEditorShape shape) => ComponentEditorStrings.ShapeSvg;
    public override string GetCanvasLabel(ComponentEditorShape shape) => ComponentEditorStrings.LabelSvgObject;

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        // A blank label has no path data to draw, so nothing is drawn.
        if (string.IsNullOrWhiteSpace(shape.Label)) return;
                            // The path is parsed again on each draw and disposed afterward; a
                            // parse result that is null or empty draws nothing.
                            using var svgPath = SKPath.ParseSvgPathData(shape.Label);
        if (svgPath is not null && !svgPath.IsEmpty)
        {
            var bounds = svgPath.Bounds;
            // The offset moves the bounds center onto the shape's position; for example, bounds
            // centered at (10,10) with the shape at (2,3) shift the path by (-8,-7).
            float dx = shape.X - bounds.MidX;
            float dy = shape.Y - bounds.MidY;
            svgPath.Offset(dx, dy);
            context.Canvas.DrawPath(svgPath, context.FillPaint);
            context.Canvas.DrawPath(svgPath, context.StrokePaint);
        }
    }

    public override void AddDrawingShapes(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, List<DrawingShape> targetList)
    {
        // The export passes the label's path text as is in Points, unfilled, along with rotation,
        // color and stroke width.
        targetList.Add(new DrawingShape { Type = DrawingShapeType.Path, Points = shape.Label, Fill = false, Rotation = shape.Rotation, Color = shape.Color, StrokeWidth = shape.StrokeWidth });
    }
}
