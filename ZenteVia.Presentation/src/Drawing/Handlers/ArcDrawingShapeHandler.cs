using System.Linq;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Drawing.Handlers;

/// <summary>
/// Arc → Canvas.DrawArc. EditorShape: NotchCircle for the
/// standard IC 180° arc, Curve for other 180° arcs, BodyCutCircle for 300° arcs.
/// </summary>
public sealed class ArcDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Arc;

    /// <summary>
    /// X, Y, W and H describe the arc's bounding ellipse, so its center is the middle of that
    /// rectangle.
    /// </summary>
    public override (float X, float Y) GetCenter(DrawingShape shape)
        => (shape.X + shape.W / 2f, shape.Y + shape.H / 2f);

    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
        => (shape.X, shape.X + shape.W, shape.Y, shape.Y + shape.H);

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        var arcRect = new SKRect(shape.X, shape.Y, shape.X + shape.W, shape.Y + shape.H);
        // useCenter is false, so only the open arc is stroked, with no wedge lines to the center.
        // Angles are in degrees, clockwise from +X.
        canvas.DrawArc(arcRect, shape.StartAngle, shape.SweepAngle, false, strokePaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // For the default outline the 300-degree envelope arc is excluded from EditorShapes
        // so it doesn't override or overlap the user-editable 180-degree NotchCircle and Curve shapes.
        if (string.Equals(outline, ZenteVia.Domain.ChangeMarkers.DefaultOutline, StringComparison.OrdinalIgnoreCase) &&
            Math.Abs(shape.SweepAngle - 300f) < 5f)
        {
            return;
        }

        var rotation = shape.Rotation;
        var color = ResolveColor(shape);
        var strokeWidth = ResolveStrokeWidth(shape);

        // Order matters: the 180° notch case is checked before the 300° one, with ±1° tolerance on
        // start and sweep. Other 180° arcs take the Bézier fallback below.
        if (Math.Abs(shape.SweepAngle - 180f) < 1f && Math.Abs(shape.StartAngle + 90f) < 1f)
        {
            targetList.Add(ComponentEditorShape.IcNotch(shape.X + shape.W / 2f, shape.Y + shape.H / 2f, shape.W, shape.H, rotation, color, strokeWidth));
        }
        else if (Math.Abs(shape.SweepAngle - 300f) < 5f)
        {
            var diameter = Math.Max(shape.W, shape.H);
            targetList.Add(ComponentEditorShape.BodyCutCircle(shape.X + shape.W / 2f, shape.Y + shape.H / 2f, diameter, rotation, color, strokeWidth));
        }
        else
        {
            // Fallback: approximate other arcs as a cubic Bézier curve in the editor.
            var cx = shape.X + shape.W / 2f;
            var cy = shape.Y + shape.H / 2f;
            var rx = shape.W / 2f;
            var ry = shape.H / 2f;

            var startRad = shape.StartAngle * (MathF.PI / 180f);
            var endRad = (shape.StartAngle + shape.SweepAngle) * (MathF.PI / 180f);

            var startX = cx + rx * MathF.Cos(startRad);
            var startY = cy + ry * MathF.Sin(startRad);
            var endX = cx + rx * MathF.Cos(endRad);
            var endY = cy + ry * MathF.Sin(endRad);

            var sweepRad = shape.SweepAngle * (MathF.PI / 180f);
            // Standard cubic approximation factor for a circular arc. Example: a 90° sweep gives
            // 4/3·tan(22.5°) ≈ 0.5523.
            var kappa = 4f / 3f * MathF.Tan(sweepRad / 4f);

            // c1 and c2 are tangent vectors scaled by kappa, kept as offsets from the start and
            // end points rather than absolute positions.
            var c1 = new Vector2(
                kappa * (-rx * MathF.Sin(startRad)),
                kappa * (ry * MathF.Cos(startRad))
            );

            var c2 = new Vector2(
                -kappa * (-rx * MathF.Sin(endRad)),
                -kappa * (ry * MathF.Cos(endRad))
            );

            targetList.Add(ComponentEditorShape.BezierCurve(startX, startY, endX, endY, c1, c2, color, strokeWidth));
        }
    }
}
