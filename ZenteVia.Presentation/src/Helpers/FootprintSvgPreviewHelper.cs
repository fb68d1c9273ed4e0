/*
 * Builds a self-contained SVG preview of a component footprint and caches it per footprint Id.
 * GetFootprintPreviewSvg checks the cache and otherwise calls GenerateFootprintSvgPreview. That
 * method first grows a bounding box from the body, the circular outline, the pins and some shapes,
 * then turns it into a padded viewBox. It then draws a fallback outline, the symbol shapes and
 * finally the pins, so pins paint on top. GetBodyBounds, FormatCutCircleSvg, FormatArcSvg and
 * ResolvePinHoleColor are public helpers it uses for geometry, path data and pin colours.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Helpers
{
    public static class FootprintSvgPreviewHelper
    {
        /// <summary>
        /// Keyed by footprint Id, ignoring case. Each entry keeps the definition it was made from,
        /// so an edited footprint that keeps its Id gets a fresh preview. This is a plain
        /// Dictionary with no locking.
        /// </summary>
        private static readonly Dictionary<string, (ComponentDefinition Source, string Svg)> _cache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns an empty string for null. The cache entry is reused only when its stored
        /// definition compares equal to fp with ==; otherwise a new preview is generated.
        /// </summary>
        public static string GetFootprintPreviewSvg(ComponentDefinition fp)
        {
            if (fp == null) return string.Empty;
            if (_cache.TryGetValue(fp.Id, out var cached) && cached.Source == fp) return cached.Svg;

            var svg = GenerateFootprintSvgPreview(fp);
            // Overwrites any older entry for the same Id, so the cache holds at most one preview
            // per Id, in the Id's last-seen casing.
            _cache[fp.Id] = (fp, svg);
            return svg;
        }

        /// <summary>
        /// Uses fp without a null check, so callers must pass a definition. GetFootprintPreviewSvg
        /// does this check for them.
        /// </summary>
        public static string GenerateFootprintSvgPreview(ComponentDefinition fp)
        {
            // A zero or negative size falls back to 4 units, so a footprint with Size 0×3 gets a
            // 4×3 default body.
            float defaultW = fp.Size.Width > 0 ? (float)fp.Size.Width : 4f;
            float defaultH = fp.Size.Height > 0 ? (float)fp.Size.Height : 4f;
            
            var (bodyX, bodyY, bodyW, bodyH) = GetBodyBounds(fp, defaultW, defaultH);

            var outline = fp.EffectiveOutline ?? "rect";
            bool isNone = string.Equals(outline, "none", StringComparison.OrdinalIgnoreCase);
            bool isPath = string.Equals(outline, "path", StringComparison.OrdinalIgnoreCase);
            
            bool hasExplicitOutline = false;
            // "none" and "path" count as explicit, so no fallback outline is drawn for them. Any
            // other value counts only if it parses as a DrawingShapeType and the symbol has a
            // shape of that type. If it does not parse, the flag stays false and a fallback
            // outline is drawn.
            if (!isNone && !isPath)
            {
                if (Enum.TryParse<DrawingShapeType>(outline, true, out var outlineType))
                {
                    hasExplicitOutline = fp.Symbol?.Shapes.Any(s => s.Type == outlineType) == true;
                }
            }
            else
            {
                hasExplicitOutline = true;
            }

            // Half the larger default side, so a 6×4 footprint gets a circle radius of 3 centred
            // on the origin.
            var aspectR = Math.Max(defaultW, defaultH) / 2f;
            float minX = bodyX, maxX = bodyX + bodyW, minY = bodyY, maxY = bodyY + bodyH;

            // The circle and cut circle are drawn around the origin with radius aspectR, so the
            // box must reach ±aspectR even when the body rectangle is smaller.
            if (outline.Equals("circle", StringComparison.OrdinalIgnoreCase) || outline.Equals("cut_circle", StringComparison.OrdinalIgnoreCase))
            {
                minX = Math.Min(minX, -aspectR);
                maxX = Math.Max(maxX, aspectR);
                minY = Math.Min(minY, -aspectR);
                maxY = Math.Max(maxY, aspectR);
            }

            if (fp.Pins != null)
            {
                foreach (var pin in fp.Pins)
                {
                    // Only the outer radius matters here. The box grows by that radius on every
                    // side of the pin centre.
                    var (_, radius) = PinRenderingHelper.CalculatePinDimensions(pin, fp);
                    minX = Math.Min(minX, pin.LocalPos.X - radius);
                    maxX = Math.Max(maxX, pin.LocalPos.X + radius);
                    minY = Math.Min(minY, pin.LocalPos.Y - radius);
                    maxY = Math.Max(maxY, pin.LocalPos.Y + radius);
                }
            }

            // Only circles, rectangles and lines widen the box. Arcs, paths, Béziers and text
            // leave it unchanged.
            if (fp.Symbol?.Shapes != null)
            {
                foreach (var s in fp.Symbol.Shapes)
                {
                    switch (s.Type)
                    {
                        case DrawingShapeType.Circle:
                            minX = Math.Min(minX, s.Cx - s.R);
                            maxX = Math.Max(maxX, s.Cx + s.R);
                            minY = Math.Min(minY, s.Cy - s.R);
                            maxY = Math.Max(maxY, s.Cy + s.R);
                            break;
                        case DrawingShapeType.Rect:
                            minX = Math.Min(minX, s.X);
                            maxX = Math.Max(maxX, s.X + s.W);
                            minY = Math.Min(minY, s.Y);
                            maxY = Math.Max(maxY, s.Y + s.H);
                            break;
                        case DrawingShapeType.Line:
                            minX = Math.Min(minX, Math.Min(s.X1, s.X2));
                            maxX = Math.Max(maxX, Math.Max(s.X1, s.X2));
                            minY = Math.Min(minY, Math.Min(s.Y1, s.Y2));
                            maxY = Math.Max(maxY, Math.Max(s.Y1, s.Y2));
                            break;
                    }
                }
            }

            // A floor of 1 keeps the viewBox from collapsing when all content sits on one point or
            // line.
            float contentW = Math.Max(maxX - minX, 1f);
            float contentH = Math.Max(maxY - minY, 1f);
            // The margin is 15% of the larger side, but at least 0.6. For content 10×4 it is 1.5,
            // which gives a viewBox 13 wide and 7 high starting at (minX−1.5, minY−1.5).
            float margin = Math.Max(Math.Max(contentW, contentH) * 0.15f, 0.6f);

            float viewX = minX - margin;
            float viewY = minY - margin;
            float viewW = contentW + 2 * margin;
            float viewH = contentH + 2 * margin;

            var sb = new StringBuilder();
            // Invariant culture keeps a dot as the decimal separator in every locale. F2 rounds
            // every coordinate to two decimals.
            sb.Append(string.Create(CultureInfo.InvariantCulture, $"<svg class=\"component-preview-svg\" viewBox=\"{viewX:F2} {viewY:F2} {viewW:F2} {viewH:F2}\" xmlns=\"http://www.w3.org/2000/svg\" preserveAspectRatio=\"xMidYMid meet\">"));

            // The fallback outline is drawn first so that symbol shapes and pins paint over it.
            if (!hasExplicitOutline)
            {
                if (outline.Equals("circle", StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append(string.Create(CultureInfo.InvariantCulture, $"<circle cx=\"0\" cy=\"0\" r=\"{aspectR:F2}\" fill=\"rgba(16, 185, 129, 0.12)\" stroke=\"#10B981\" stroke-width=\"0.2\" />"));
                }
                else if (outline.Equals("cut_circle", StringComparison.OrdinalIgnoreCase))
                {
                    string pathData = FormatCutCircleSvg(aspectR);
                    sb.Append(string.Create(CultureInfo.InvariantCulture, $"<path d=\"{pathData}\" fill=\"rgba(16, 185, 129, 0.12)\" stroke=\"#10B981\" stroke-width=\"0.2\" />"));
                }
                else
                {
                    // The corner radius is 12% of the smaller body side, capped at 0.5. A 2×3 body
                    // gets 0.24, and a 6×8 body gets 0.5 instead of 0.72.
                    float rx = Math.Min(0.5f, Math.Min(bodyW, bodyH) * 0.12f);
                    sb.Append(string.Create(CultureInfo.InvariantCulture, $"<rect x=\"{bodyX:F2}\" y=\"{bodyY:F2}\" width=\"{bodyW:F2}\" height=\"{bodyH:F2}\" rx=\"{rx:F2}\" ry=\"{rx:F2}\" fill=\"rgba(16, 185, 129, 0.12)\" stroke=\"#10B981\" stroke-width=\"0.2\" />"));
                }
            }

            if (fp.Symbol?.Shapes != null)
            {
                foreach (var s in fp.Symbol.Shapes)
                {
                    // The shape colour is HTML-encoded because it is copied into an attribute
                    // value. An empty colour falls back to the default green.
                    var color = WebUtility.HtmlEncode(!string.IsNullOrEmpty(s.Color) ? s.Color : "#10B981");
                    var fill = s.Fill ? "rgba(16, 185, 129, 0.3)" : "none";
                    // A zero or negative stroke width falls back to 0.2.
                    float strokeWidth = s.StrokeWidth > 0f ? s.StrokeWidth : 0.2f;

                    switch (s.Type)
                    {
                        case DrawingShapeType.Rect:
                            sb.Append(string.Create(CultureInfo.InvariantCulture, $"<rect x=\"{s.X:F2}\" y=\"{s.Y:F2}\" width=\"{s.W:F2}\" height=\"{s.H:F2}\" fill=\"{fill}\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                            break;
                        case DrawingShapeType.Circle:
                            sb.Append(string.Create(CultureInfo.InvariantCulture, $"<circle cx=\"{s.Cx:F2}\" cy=\"{s.Cy:F2}\" r=\"{s.R:F2}\" fill=\"{fill}\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                            break;
                        case DrawingShapeType.Line:
                            sb.Append(string.Create(CultureInfo.InvariantCulture, $"<line x1=\"{s.X1:F2}\" y1=\"{s.Y1:F2}\" x2=\"{s.X2:F2}\" y2=\"{s.Y2:F2}\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                            break;
                        case DrawingShapeType.Arc:
                            {
                                var pathData = FormatArcSvg(s);
                                sb.Append(string.Create(CultureInfo.InvariantCulture, $"<path d=\"{pathData}\" fill=\"none\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                                break;
                            }
                        case DrawingShapeType.Path:
                            if (!string.IsNullOrEmpty(s.Points))
                            {
                                // Text starting with M, after leading whitespace, is used as raw
                                // path data. Any other text is treated as a polygon point list.
                                if (s.Points.TrimStart().StartsWith("M", StringComparison.OrdinalIgnoreCase))
                                {
                                    sb.Append(string.Create(CultureInfo.InvariantCulture, $"<path d=\"{WebUtility.HtmlEncode(s.Points)}\" fill=\"{fill}\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                                }
                                else
                                {
                                    sb.Append(string.Create(CultureInfo.InvariantCulture, $"<polygon points=\"{WebUtility.HtmlEncode(s.Points)}\" fill=\"{fill}\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                                }
                            }
                            break;
                        case DrawingShapeType.Bezier:
                            {
                                // Control points are stored relative to their endpoints. For X1=1
                                // and C1X=2, the first control point's x is 3.
                                var cp1x = s.X1 + s.C1X;
                                var cp1y = s.Y1 + s.C1Y;
                                var cp2x = s.X2 + s.C2X;
                                var cp2y = s.Y2 + s.C2Y;
                                sb.Append(string.Create(CultureInfo.InvariantCulture, $"<path d=\"M {s.X1:F2} {s.Y1:F2} C {cp1x:F2} {cp1y:F2}, {cp2x:F2} {cp2y:F2}, {s.X2:F2} {s.Y2:F2}\" fill=\"{fill}\" stroke=\"{color}\" stroke-width=\"{strokeWidth:F2}\" />"));
                                break;
                            }
                        case DrawingShapeType.Text:
                            if (!string.IsNullOrEmpty(s.Text))
                            {
                                // The font size is never below 0.8, and the text is centred
                                // horizontally on X.
                                sb.Append(string.Create(CultureInfo.InvariantCulture, $"<text x=\"{s.X:F2}\" y=\"{s.Y:F2}\" font-size=\"{Math.Max(s.FontSize, 0.8f):F2}\" fill=\"{color}\" text-anchor=\"middle\" font-family=\"monospace\">{WebUtility.HtmlEncode(s.Text)}</text>"));
                            }
                            break;
                    }
                }
            }

            if (fp.Pins != null)
            {
                foreach (var pin in fp.Pins)
                {
                    var (holeRadius, r) = PinRenderingHelper.CalculatePinDimensions(pin, fp);
                    string colorHole = ResolvePinHoleColor(pin);
                    float x = pin.LocalPos.X;
                    float y = pin.LocalPos.Y;

                    // A missing or non-positive hole diameter draws a rounded pad 2r wide and 1.5r
                    // high centred on the pin. For r=1 that is a 2×1.5 rectangle at (x−1, y−0.75).
                    if (pin.HoleDiameter == null || pin.HoleDiameter <= 0)
                    {
                        float w = r * 2.0f;
                        float h = r * 1.5f;
                        sb.Append(string.Create(CultureInfo.InvariantCulture, $"<rect x=\"{x - w / 2f:F2}\" y=\"{y - h / 2f:F2}\" width=\"{w:F2}\" height=\"{h:F2}\" rx=\"0.2\" fill=\"{colorHole}\" stroke=\"#D97706\" stroke-width=\"0.15\" />"));
                    }
                    else
                    {
                        // The outer ring is drawn before the dark hole circle, because the later
                        // element paints over the earlier one and reversing them would hide the
                        // hole.
                        sb.Append(string.Create(CultureInfo.InvariantCulture, $"<circle cx=\"{x:F2}\" cy=\"{y:F2}\" r=\"{r:F2}\" fill=\"{colorHole}\" stroke=\"#D97706\" stroke-width=\"0.15\" />"));
                        sb.Append(string.Create(CultureInfo.InvariantCulture, $"<circle cx=\"{x:F2}\" cy=\"{y:F2}\" r=\"{holeRadius:F2}\" fill=\"#0F1713\" />"));
                    }

                    if (pin.Decoration == Decoration.Plus)
                    {
                        // The plus sign sits 0.35 above the pad's top edge, since smaller y is
                        // higher in SVG. Each arm is 0.5 long.
                        float indicatorY = y - r - 0.35f;
                        sb.Append(string.Create(CultureInfo.InvariantCulture, $"<line x1=\"{x - 0.25f:F2}\" y1=\"{indicatorY:F2}\" x2=\"{x + 0.25f:F2}\" y2=\"{indicatorY:F2}\" stroke=\"#FCD34D\" stroke-width=\"0.15\" />"));
                        sb.Append(string.Create(CultureInfo.InvariantCulture, $"<line x1=\"{x:F2}\" y1=\"{indicatorY - 0.25f:F2}\" x2=\"{x:F2}\" y2=\"{indicatorY + 0.25f:F2}\" stroke=\"#FCD34D\" stroke-width=\"0.15\" />"));
                    }
                }
            }

            sb.Append("</svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Uses the first rectangle shape with positive width and height as the body. Otherwise it
        /// returns a default box centred on the origin, e.g. (−2, −1.5, 4, 3) for 4×3. A null fp
        /// also gets the default box.
        /// </summary>
        public static (float bodyX, float bodyY, float bodyW, float bodyH) GetBodyBounds(ComponentDefinition fp, float defaultW, float defaultH)
        {
            var rectShape = fp?.Symbol?.Shapes?.FirstOrDefault(s => s.Type == DrawingShapeType.Rect && s.W > 0 && s.H > 0);
            if (rectShape != null)
            {
                return (rectShape.X, rectShape.Y, rectShape.W, rectShape.H);
            }
            return (-defaultW / 2f, -defaultH / 2f, defaultW, defaultH);
        }

        /// <summary>
        /// The endpoints sit at ±30° on the right of the circle, using cos 30° ≈ 0.866 and sin 30°
        /// = 0.5. The large-arc flag 1 with sweep flag 1 draws the 300° arc around the left side,
        /// and Z closes it with a straight chord. For r=2 the points are (1.73, 1.00) and (1.73,
        /// −1.00).
        /// </summary>
        public static string FormatCutCircleSvg(float r)
        {
            float x1 = r * 0.866025f;
            float y1 = r * 0.5f;
            float x2 = r * 0.866025f;
            float y2 = -r * 0.5f;
            return string.Create(CultureInfo.InvariantCulture, $"M {x1:F2} {y1:F2} A {r:F2} {r:F2} 0 1 1 {x2:F2} {y2:F2} Z");
        }

        /// <summary>
        /// The arc lies on the ellipse inscribed in the shape's X, Y, W, H box, with angles in
        /// degrees. For box (0, 0, 4, 4), start 0 and sweep 90, the centre is (2, 2) and the arc
        /// runs from (4, 2) to (2, 4). The large-arc flag is set when the absolute sweep is over
        /// 180. The sweep flag is 1 only for positive sweeps.
        /// </summary>
        public static string FormatArcSvg(DrawingShape shape)
        {
            float cx = shape.X + shape.W / 2f;
            float cy = shape.Y + shape.H / 2f;
            float rx = shape.W / 2f;
            float ry = shape.H / 2f;
            float startRad = shape.StartAngle * MathF.PI / 180f;
            float endRad = (shape.StartAngle + shape.SweepAngle) * MathF.PI / 180f;
            float x1 = cx + rx * MathF.Cos(startRad);
            float y1 = cy + ry * MathF.Sin(startRad);
            float x2 = cx + rx * MathF.Cos(endRad);
            float y2 = cy + ry * MathF.Sin(endRad);
            int largeArc = MathF.Abs(shape.SweepAngle) > 180f ? 1 : 0;
            int sweep = shape.SweepAngle > 0 ? 1 : 0;
            return string.Create(CultureInfo.InvariantCulture, $"M {x1:F2} {y1:F2} A {rx:F2} {ry:F2} 0 {largeArc} {sweep} {x2:F2} {y2:F2}");
        }

        /// <summary>
        /// Ground is checked first, so a pin typed Ground but named VCC is blue. Name matches
        /// ignore case and also apply to pins of other types.
        /// </summary>
        public static string ResolvePinHoleColor(Pin pin)
        {
            if (pin.Type == PinType.Ground || string.Equals(pin.Name, "GND", StringComparison.OrdinalIgnoreCase)) return "#3B82F6";
            if (pin.Type == PinType.Power || string.Equals(pin.Name, "VCC", StringComparison.OrdinalIgnoreCase) || string.Equals(pin.Name, "VDD", StringComparison.OrdinalIgnoreCase)) return "#EF4444";
            return "#FCD34D";
        }
    }
}
