using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using SkiaSharp;

namespace ZenteVia.Presentation.Helpers;

/// <summary>
/// Helper class for rendering pins with proper colors and sizes
/// </summary>
public static class PinRenderingHelper
{
    /// <summary>
    /// Smallest drill hole radius in world units (mm)
    /// </summary>
    public const float DefaultHoleRadius = 0.25f;

    /// <summary>
    /// Default pad radius in world units (mm), a 1.6 mm pad
    /// </summary>
    public const float DefaultPadRadius = 0.8f;

    /// <summary>
    /// Calculates pad and hole dimensions from pin and footprint data
    /// </summary>
    public static (float holeRadius, float padRadius) CalculatePinDimensions(Pin pin, ComponentDefinition? footprint = null)
    {
        // Calculate hole radius from specific hole data
        var holeDiameter = pin.HoleDiameter > 0 ? (float)pin.HoleDiameter!.Value : 0.1f;
        // The hole radius is never below DefaultHoleRadius. Diameter 0.3 gives 0.15, raised to
        // 0.25; diameter 0.8 gives 0.4. The 0.1 fallback therefore always ends at 0.25.
        var holeRadius = Math.Max((float)(holeDiameter / 2.0), DefaultHoleRadius);

        // Calculate pad radius from specific pad data
        float padRadius;
        // An explicit pad keeps at least a 0.15 ring around the hole: pad 0.6 with hole radius 0.4
        // gives max(0.3, 0.55) = 0.55. Without one, hole radius 0.7 gives max(0.8, 0.9) = 0.9.
        if (pin.PadDiameter > 0)
            padRadius = (float)Math.Max(pin.PadDiameter / 2.0, holeRadius + 0.15f);
        else
            padRadius = Math.Max(DefaultPadRadius, holeRadius + 0.2f);

        return (holeRadius, padRadius);
    }

    /// <summary>
    /// Resolves component color from hex string with fallback
    /// </summary>
    public static SKColor ResolveComponentColor(string? componentColor, SKColor? defaultColor = null)
    {
        // The fallback is used for null, blank or unparsable input, and a caller's default
        // overrides the theme colour.
        var fallback = defaultColor ?? SkiaPalette.BrandEmerald;
        
        if (!string.IsNullOrWhiteSpace(componentColor))
        {
            // A missing '#' is added so bare hex such as "FF0000" still parses.
            if (SKColor.TryParse(componentColor.Trim().StartsWith("#") ? componentColor.Trim() : "#" + componentColor.Trim(), out var color))
            {
                return color;
            }
        }
        
        return fallback;
    }

    /// <summary>
    /// Resolves pin color with alpha transparency for pad fill
    /// </summary>
    public static (SKColor padColor, SKColor outlineColor, bool hasPinColor) ResolvePinColors(Pin pin, SKColor defaultPadColor, SKColor defaultOutlineColor)
    {
        if (!string.IsNullOrWhiteSpace(pin.Color))
        {
            if (SKColor.TryParse(pin.Color.Trim().StartsWith("#") ? pin.Color.Trim() : "#" + pin.Color.Trim(), out var pinColor))
            {
                // Alpha 180 of 255 keeps the pad fill partly see-through, while the outline keeps
                // the parsed alpha.
                var semiTransparentColor = pinColor.WithAlpha(180);
                return (semiTransparentColor, pinColor, true);
            }
        }
        
        // hasPinColor false tells the caller that the defaults were returned.
        return (defaultPadColor, defaultOutlineColor, false);
    }

    /// <summary>
    /// Calculates the body bounds of a component footprint (for highlight overlay)
    /// Priority: 1) First rectangle/circle shape in shapes array, 2) Estimated from size
    /// </summary>
    public static SKRect CalculateBodyBounds(ComponentDefinition footprint, float compWidth, float compHeight)
    {
        // Default to size-based bounds
        var halfWidth = compWidth > 0 ? compWidth / 2.0f : (float)footprint.Size.Width / 2.0f;
        // A positive comp size overrides the footprint size. These halves are only used when no
        // body shape is found.
        var halfHeight = compHeight > 0 ? compHeight / 2.0f : (float)footprint.Size.Height / 2.0f;

        // Check for first rectangle or circle shape in shapes array
        var shapes = footprint.Symbol?.Shapes;
        if (shapes != null && shapes.Count > 0)
        {
            // Find first rectangle or circle shape
            var bodyShape = shapes.FirstOrDefault(s => 
                s.Type == DrawingShapeType.Rect || 
                s.Type == DrawingShapeType.Circle);
            
            // The first matching shape in list order wins. Its coordinates are returned as drawn,
            // not centred, and comp size is ignored.
            if (bodyShape != null)
            {
                switch (bodyShape.Type)
                {
                    case DrawingShapeType.Rect:
                        // Rectangle: use x, y, w, h
                        return new SKRect(
                            bodyShape.X, 
                            bodyShape.Y,
                            bodyShape.X + bodyShape.W,
                            bodyShape.Y + bodyShape.H);
                    
                    // A single radius R makes the ellipse bounds square.
                    case DrawingShapeType.Circle:
                        // Circle: center cx, cy with radius r
                        return new SKRect(
                            bodyShape.Cx - bodyShape.R,
                            bodyShape.Cy - bodyShape.R,
                            bodyShape.Cx + bodyShape.R,
                            bodyShape.Cy + bodyShape.R);
                }
            }
        }

        // Fallback: estimate from size (centered at origin)
        // Bounds: left, top, right, bottom
        // SKRect constructor: (left, top, right, bottom)
        return new SKRect(-halfWidth, -halfHeight, halfWidth, halfHeight);
    }

    /// <summary>
    /// Calculates the visual footprint bounds (body + pads) for preview scaling.
    /// This is different from selection body bounds, which should stay stable for drag math.
    /// </summary>
    public static SKRect CalculateFootprintBounds(ComponentDefinition footprint, float compWidth, float compHeight)
    {
        // Starting from the body bounds keeps them inside the result, including the size-based
        // fallback.
        var bounds = CalculateBodyBounds(footprint, compWidth, compHeight);
        var left = bounds.Left;
        var right = bounds.Right;
        var top = bounds.Top;
        var bottom = bounds.Bottom;

        var shapes = footprint.Symbol?.Shapes;
        if (shapes != null && shapes.Count > 0)
        {
            foreach (var shape in shapes)
            {
                switch (shape.Type)
                {
                    case DrawingShapeType.Rect:
                        left = System.Math.Min(left, shape.X);
                        right = System.Math.Max(right, shape.X + shape.W);
                        top = System.Math.Min(top, shape.Y);
                        bottom = System.Math.Max(bottom, shape.Y + shape.H);
                        break;
                    case DrawingShapeType.Circle:
                        left = System.Math.Min(left, shape.Cx - shape.R);
                        right = System.Math.Max(right, shape.Cx + shape.R);
                        top = System.Math.Min(top, shape.Cy - shape.R);
                        bottom = System.Math.Max(bottom, shape.Cy + shape.R);
                        break;
                    case DrawingShapeType.Line:
                        left = System.Math.Min(left, System.Math.Min(shape.X1, shape.X2));
                        right = System.Math.Max(right, System.Math.Max(shape.X1, shape.X2));
                        top = System.Math.Min(top, System.Math.Min(shape.Y1, shape.Y2));
                        bottom = System.Math.Max(bottom, System.Math.Max(shape.Y1, shape.Y2));
                        break;
                    // A path adds only its X/Y point, not its full outline.
                    case DrawingShapeType.Path:
                        left = System.Math.Min(left, shape.X);
                        right = System.Math.Max(right, shape.X);
                        top = System.Math.Min(top, shape.Y);
                        bottom = System.Math.Max(bottom, shape.Y);
                        break;
                }
            }
        }

        var pins = footprint.Pins;
        if (pins != null && pins.Count > 0)
        {
            foreach (var pin in pins)
            {
                // Each pad counts as a square whose half-side is at least 0.3: PadWidth 0.6 and
                // PadHeight 1.0 give 0.5.
                var padRadius = (float)System.Math.Max(0.3, System.Math.Max(pin.PadDiameter / 2.0, System.Math.Max(pin.PadWidth / 2.0, pin.PadHeight / 2.0)));
                left = System.Math.Min(left, pin.LocalPos.X - padRadius);
                right = System.Math.Max(right, pin.LocalPos.X + padRadius);
                top = System.Math.Min(top, pin.LocalPos.Y - padRadius);
                bottom = System.Math.Max(bottom, pin.LocalPos.Y + padRadius);
            }
        }

        return new SKRect(left, top, right, bottom);
    }

    /// <summary>
    /// Where a part of this footprint lands when placed at the point (rotation 0): with snapping on,
    /// its first pin sits on the nearest grid intersection, so its pins line up with the grid; a
    /// footprint without pins, or an unknown one, snaps its centre.
    /// </summary>
    public static Vector2 CalculateSnappedPlacementPosition(ComponentDefinition? footprint, Vector2 point, float gridSize, bool isGridSnapped)
        => CalculateSnappedMovePosition(footprint, point, 0f, gridSize, isGridSnapped, false);

    /// <summary>
    /// Where a dragged part lands for the desired centre position: the first pin (rotated with the
    /// part) is snapped to the grid and the centre follows it. Junctions snap their centre at half
    /// the grid size. With snapping off or a non-positive grid the position is kept.
    /// </summary>
    public static Vector2 CalculateSnappedMovePosition(ComponentDefinition? footprint, Vector2 desiredPosition, float rotation, float gridSize, bool isGridSnapped, bool isJunction)
    {
        if (!isGridSnapped || gridSize <= 0) return desiredPosition;

        if (isJunction) return SnapToGrid(desiredPosition, gridSize / 2f);

        if (footprint?.Pins.Count > 0)
        {
            var pinOffset = footprint.Pins[0].LocalPos.RotateDegrees(rotation);
            return SnapToGrid(desiredPosition + pinOffset, gridSize) - pinOffset;
        }

        return SnapToGrid(desiredPosition, gridSize);
    }

    /// <summary>
    /// A new part's name: the footprint's short name (or the first letter of its id, upper case)
    /// followed by the lowest number not yet used, e.g. R1, then R2.
    /// </summary>
    public static string GenerateComponentName(ComponentDefinition? footprint, string footprintId, IEnumerable<string> existingNames)
    {
        var prefix = !string.IsNullOrWhiteSpace(footprint?.ShortName)
            ? footprint.ShortName.Trim()
            : footprintId.Length > 0 ? char.ToUpperInvariant(footprintId[0]).ToString() : "X";
        var used = new HashSet<string>(existingNames, StringComparer.OrdinalIgnoreCase);

        var index = 1;
        while (used.Contains($"{prefix}{index}")) index++;
        return $"{prefix}{index}";
    }

    private static Vector2 SnapToGrid(Vector2 point, float gridSize) =>
        new(MathF.Round(point.X / gridSize) * gridSize, MathF.Round(point.Y / gridSize) * gridSize);
}
