/*
 * Reads SVG text and reduces its path, rect, circle, polygon and polyline elements to one combined
 * path string. That path is then resolved into absolute, upper-case commands in millimetres,
 * together with the width and height of its bounding box. Parse collects d values and rewrites
 * each shape as equivalent path commands, and it falls back to a regex search for d attributes
 * when the text is not well-formed XML. ComputeUniformUserToMmScale and ParseSvgLength derive one
 * mm-per-user-unit factor from the root width, height and viewBox. Normalize applies that factor
 * while tracking the current point and bounds, then hands each segment to its registry strategy
 * along with the minimum corner.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Application.Services.SvgOutline;

namespace ZenteVia.Application.Services;

/// <summary>
/// Fabrication-ready SVG outline parser with SRP-compliant module decomposition.
/// Delegates path normalization to ISvgPathNormalizer and unit conversion to ISvgUnitConverter.
/// Ensures root coordinate compliance: [0,0] to [W,H] without translate/scale wrappers.
/// </summary>
public partial class BoardOutlineParser : IBoardOutlineParser
{
    /// <summary>
    /// Normalize looks up a strategy here by command letter to write each segment's values. The
    /// converter turns a number and unit into millimetres for ParseSvgLength.
    /// </summary>
    private readonly ISvgPathNormalizerRegistry _normalizerRegistry;
    private readonly ISvgUnitConverter _unitConverter;

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator in parsing and in generated path text,
    /// whatever the machine's locale. A comma separator would instead split numbers apart during
    /// tokenizing.
    /// </summary>
    private static readonly System.Globalization.CultureInfo _inv = System.Globalization.CultureInfo.InvariantCulture;

    public BoardOutlineParser(
        ISvgPathNormalizerRegistry? normalizerRegistry = null,
        ISvgUnitConverter? unitConverter = null)
    {
        // Null arguments fall back to the shared Instance of each default, so new
        // BoardOutlineParser() works without setup.
        _normalizerRegistry = normalizerRegistry ?? SvgPathNormalizerRegistry.Instance;
        _unitConverter = unitConverter ?? SvgUnitConverter.Instance;
    }



    /// <summary>
    /// Extracts path data from SVG content, normalizes coordinates, and returns a fabrication-ready outline result.
    /// </summary>
    public BoardOutlineResult Parse(string svgContent)
    {
        // A failed result carries no path and zero size, and the reason goes in the last argument.
        if (string.IsNullOrWhiteSpace(svgContent))
        {
            return new BoardOutlineResult(Success: false, null, 0f, 0f, "SVG content is empty or null.");
        }

        try
        {
            // Stays 1 when the root has no usable size information or when XML parsing fails
            // before the scale is computed.
            float uniformUserToMmScale = 1f;
            StringBuilder rawPathBuilder = new StringBuilder();

            try
            {
                XDocument xmlDoc = XDocument.Parse(svgContent);
                XElement? root = xmlDoc.Root;

                if (root != null)
                {
                    uniformUserToMmScale = ComputeUniformUserToMmScale(root);

                    // Descendants reaches elements at any depth, including those inside groups,
                    // and LocalName drops any namespace prefix. All shapes are joined into one
                    // path string, each starting with its own M, so they become separate subpaths.
                    foreach (XElement elem in root.Descendants())
                    {
                        string localName = elem.Name.LocalName.ToLowerInvariant();

                        if (localName == "path")
                        {
                            string? d = elem.Attribute("d")?.Value;
                            if (!string.IsNullOrWhiteSpace(d))
                            {
                                // The leading space keeps consecutive d values from running
                                // together.
                                rawPathBuilder.Append(' ').Append(d);
                            }
                        }
                        else if (localName == "rect")
                        {
                            float rx = GetFloatAttribute(elem, "rx", 0f);
                            // A missing ry takes rx's value.
                            float ry = GetFloatAttribute(elem, "ry", rx);
                            float x = GetFloatAttribute(elem, "x", 0f);
                            float y = GetFloatAttribute(elem, "y", 0f);
                            float w = GetFloatAttribute(elem, "width", 0f);
                            float h = GetFloatAttribute(elem, "height", 0f);

                            if (w > 0 && h > 0)
                            {
                                // With no corner radius, the rectangle goes from its top-left
                                // corner along the top, down the right side, back along the
                                // bottom, and closes with Z.
                                if (rx <= 0f)
                                {
                                    rawPathBuilder.Append($" M{x.ToString(_inv)} {y.ToString(_inv)} H{(x + w).ToString(_inv)} V{(y + h).ToString(_inv)} H{x.ToString(_inv)}Z");
                                }
                                else
                                {
                                    // Rounded corners become four quarter arcs, all with sweep
                                    // flag 1. Example: x 0, y 0, width 10, height 5 and rx 1 give
                                    // M1 0 H9 A1 1 0 0 1 10 1 V4 A1 1 0 0 1 9 5 H1 A1 1 0 0 1 0 4
                                    // V1 A1 1 0 0 1 1 0Z.
                                    rawPathBuilder.Append($" M{(x + rx).ToString(_inv)} {y.ToString(_inv)} H{(x + w - rx).ToString(_inv)} A{rx.ToString(_inv)} {ry.ToString(_inv)} 0 0 1 {(x + w).ToString(_inv)} {(y + ry).ToString(_inv)} V{(y + h - ry).ToString(_inv)} A{rx.ToString(_inv)} {ry.ToString(_inv)} 0 0 1 {(x + w - rx).ToString(_inv)} {(y + h).ToString(_inv)} H{(x + rx).ToString(_inv)} A{rx.ToString(_inv)} {ry.ToString(_inv)} 0 0 1 {x.ToString(_inv)} {(y + h - ry).ToString(_inv)} V{(y + ry).ToString(_inv)} A{rx.ToString(_inv)} {ry.ToString(_inv)} 0 0 1 {(x + rx).ToString(_inv)} {y.ToString(_inv)}Z");
                                }
                            }
                        }
                        else if (localName == "polygon" || localName == "polyline")
                        {
                            string? pts = elem.Attribute("points")?.Value;
                            if (!string.IsNullOrWhiteSpace(pts))
                            {
                                // Coordinates are copied as text without parsing, and the loop
                                // bound skips an odd trailing value. Fewer than two pairs produce
                                // nothing.
                                string[] coords = pts.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                if (coords.Length >= 4)
                                {
                                    rawPathBuilder.Append($" M{coords[0]} {coords[1]}");
                                    for (int i = 2; i < coords.Length - 1; i += 2)
                                    {
                                        rawPathBuilder.Append($" L{coords[i]} {coords[i + 1]}");
                                    }
                                    // Only a polygon closes; a polyline stays open.
                                    if (localName == "polygon") rawPathBuilder.Append('Z');
                                }
                            }
                        }
                        else if (localName == "circle")
                        {
                            float cx = GetFloatAttribute(elem, "cx", 0f);
                            float cy = GetFloatAttribute(elem, "cy", 0f);
                            float r = GetFloatAttribute(elem, "r", 0f);

                            if (r > 0)
                            {
                                // A circle becomes two half-circle arcs, from the leftmost point
                                // to the rightmost and back, because a single arc cannot end where
                                // it starts. Example: cx 5, cy 5 and r 5 give M0 5 A5 5 0 1 0 10 5
                                // A5 5 0 1 0 0 5Z.
                                rawPathBuilder.Append($" M{(cx - r).ToString(_inv)} {cy.ToString(_inv)} A{r.ToString(_inv)} {r.ToString(_inv)} 0 1 0 {(cx + r).ToString(_inv)} {cy.ToString(_inv)} A{r.ToString(_inv)} {r.ToString(_inv)} 0 1 0 {(cx - r).ToString(_inv)} {cy.ToString(_inv)}Z");
                            }
                        }
                    }
                }
            }
            catch
            {
                // If not standard XML, try pure Regex fallback for d="..."
                var matches = Regex.Matches(svgContent, @"\bd=""([^""]+)""", RegexOptions.IgnoreCase);
                // When XDocument.Parse throws, this regex picks up double-quoted d attributes
                // anywhere in the text, shapes are not converted, and the scale stays 1.
                foreach (Match match in matches)
                {
                    rawPathBuilder.Append(' ').Append(match.Groups[1].Value);
                }
            }

            // A result holding only whitespace counts as empty and fails before Normalize is
            // reached.
            string rawPath = rawPathBuilder.ToString().Trim();
            if (string.IsNullOrEmpty(rawPath))
            {
                return new BoardOutlineResult(Success: false, null, 0f, 0f, "No <path> element with 'd' attribute found in SVG.");
            }

            // Normalize coordinates (Translate min-corner to 0,0) and scale
            return Normalize(rawPath, uniformUserToMmScale);
        }
        catch (Exception ex)
        {
            // Any exception thrown by Normalize or by the strategies it calls becomes a failed
            // result instead of propagating.
            return new BoardOutlineResult(Success: false, null, 0f, 0f, "SVG parsing error: " + ex.Message);
        }
    }

    /// <summary>
    /// Missing, blank or unparsable attributes give defaultValue. A value carrying a unit, such as
    /// "5mm", does not parse as a float and also falls back to the default.
    /// </summary>
    private static float GetFloatAttribute(XElement element, string name, float defaultValue)
    {
        string? val = element.Attribute(name)?.Value;
        if (string.IsNullOrWhiteSpace(val)) return defaultValue;
        return float.TryParse(val, System.Globalization.NumberStyles.Float, _inv, out float res) ? res : defaultValue;
    }

    /// <summary>
    /// Determines the uniform user unit to mm scale from standard SVG scaling properties.
    /// Delegates unit conversion to ISvgUnitConverter (SRP compliant).
    /// </summary>
    private float ComputeUniformUserToMmScale(XElement root)
    {
        string? wAttr = root.Attribute("width")?.Value;
        string? hAttr = root.Attribute("height")?.Value;
        string? viewBox = root.Attribute("viewBox")?.Value;

        // Both lengths are converted to mm up front. Each is null when absent or when it is not a
        // number followed by an optional unit.
        float? wMm = ParseSvgLength(wAttr);
        float? hMm = ParseSvgLength(hAttr);

        // Case 1: Look at viewBox to calculate base unit scale ratio
        if (!string.IsNullOrWhiteSpace(viewBox))
        {
            string[] parts = viewBox.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 4 &&
                float.TryParse(parts[2], NumberStyles.Float, _inv, out var vbW) &&
                float.TryParse(parts[3], NumberStyles.Float, _inv, out var vbH) &&
                vbW > 0 && vbH > 0)
            {
                // With a positive viewBox, width takes priority over height. Example: width
                // "100mm" with viewBox "0 0 200 100", if the converter gives 100 mm, makes each
                // user unit 100 / 200 = 0.5 mm.
                if (wMm.HasValue && wMm.Value > 0)
                {
                    return wMm.Value / vbW;
                }
                if (hMm.HasValue && hMm.Value > 0)
                {
                    return hMm.Value / vbH;
                }
            }
        }

        // Case 2: Look at width (e.g., width="100mm")
        if (wMm.HasValue && wMm.Value > 0 && wAttr is { } wStr)
        {
            // Without a usable viewBox, user units are taken to be the width's own unit when it
            // ends in mm, cm or in, so the factor is millimetres per one of that unit. For "10cm"
            // it is the converted width divided by 10.
            if (wStr.EndsWith("mm", StringComparison.OrdinalIgnoreCase) ||
                wStr.EndsWith("cm", StringComparison.OrdinalIgnoreCase) ||
                wStr.EndsWith("in", StringComparison.OrdinalIgnoreCase))
            {
                var numPart = Regex.Match(wStr, @"^[-+]?\d*\.?\d+([eE][-+]?\d+)?");
                if (float.TryParse(numPart.Value, NumberStyles.Float, _inv, out var vUnits) && vUnits > 0f)
                {
                    return wMm.Value / vUnits;
                }
            }
        }

        // Anything else, such as a px width with no viewBox or no size attributes at all, leaves
        // coordinates unscaled.
        return 1.0f;
    }

    /// <summary>
    /// Parses an SVG length string (e.g. "100mm", "10px", "40%") into millimeters.
    /// Delegates unit conversion to SvgUnitConverter (SRP/OCP compliant).
    /// </summary>
    private float? ParseSvgLength(string? val)
    {
        if (string.IsNullOrWhiteSpace(val)) return null;
        // Matches a signed decimal with an optional exponent, optional whitespace, then letters,
        // '%' or nothing. "12.5 mm" matches, while "mm12" and "10 20" do not.
        var match = Regex.Match(val.Trim(), @"^([-+]?\d*\.?\d+(?:[eE][-+]?\d+)?)\s*([a-zA-Z]*|%|)?$");
        if (!match.Success) return null;

        if (!float.TryParse(match.Groups[1].Value, NumberStyles.Float, _inv, out var number)) return null;
        // A bare number gives an empty unit string, which is passed to the converter as is.
        var unit = match.Groups[2].Value.ToLowerInvariant();

        // Delegate to SOLID unit converter
        return _unitConverter.ConvertToMm(number, unit);
    }

    /// <summary>
    /// Normalizes SVG path commands: translates origins to [0,0] relative and applies scale.
    /// Delegates per-command normalization to ISvgPathNormalizer strategies (OCP/SRP compliant).
    /// </summary>
    private BoardOutlineResult Normalize(string path, float userToMmScale)
    {
        // The text between one command letter and the next is that command's parameter list.
        // Anything before the first letter is ignored.
        var cmdMatches = Regex.Matches(path, @"([MmZzLlHhVvCcSsQqTtAa])([^MmZzLlHhVvCcSsQqTtAa]*)");
        if (cmdMatches.Count == 0)
        {
            return new BoardOutlineResult(Success: false, null, 0f, 0f, "No valid SVG path commands found.");
        }

        List<PathSegment> commands = new List<PathSegment>();

        // absX and absY hold the current point in mm, and startX and startY hold the subpath start
        // that Z returns to. The minimums start at MaxValue and the maximums at MinValue, so the
        // first point sets both.
        float absX = 0f, absY = 0f;
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;

        float startX = 0f, startY = 0f;

        foreach (Match match in cmdMatches)
        {
            char cmdChar = match.Groups[1].Value[0];
            // A space is inserted before '-' so that packed numbers such as "10-5" split into two
            // values. A '-' after an exponent mark, as in "5e-1", stays in its number.
            string paramStr = Regex.Replace(match.Groups[2].Value, "(?<![eE])-", " -").Replace(",", " ");
            string[] tokens = paramStr.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<float> nums = new List<float>();
            foreach (string token in tokens)
            {
                if (float.TryParse(token, NumberStyles.Float, _inv, out var n))
                {
                    nums.Add(n);
                }
            }

            char absChar = char.ToUpperInvariant(cmdChar);
            // Every stored segment uses the upper-case letter and absolute mm values, so relative
            // input is resolved here. Example with scale 0.5: "m10 10 l5 0" stores M 5 5 and then
            // L 7.5 5.
            bool isRelative = char.IsLower(cmdChar);
            var pairs = new List<float>();

            if (absChar == 'M' && nums.Count >= 2)
            {
                float x = (isRelative ? absX : 0f) + nums[0] * userToMmScale;
                float y = (isRelative ? absY : 0f) + nums[1] * userToMmScale;
                absX = x; absY = y;
                startX = x; startY = y;
                UpdateBounds(x, y, ref minX, ref maxX, ref minY, ref maxY);
                pairs.Add(x); pairs.Add(y);

                // Extra pairs after M's first pair are stored in the same M segment, and each
                // relative one counts from the point before it.
                for (int i = 2; i < nums.Count - 1; i += 2)
                {
                    x = (isRelative ? absX : 0f) + nums[i] * userToMmScale;
                    y = (isRelative ? absY : 0f) + nums[i + 1] * userToMmScale;
                    absX = x; absY = y;
                    UpdateBounds(x, y, ref minX, ref maxX, ref minY, ref maxY);
                    pairs.Add(x); pairs.Add(y);
                }
                commands.Add(new PathSegment('M', pairs));
            }
            else if (absChar == 'L' && nums.Count >= 2)
            {
                for (int i = 0; i < nums.Count - 1; i += 2)
                {
                    float x = (isRelative ? absX : 0f) + nums[i] * userToMmScale;
                    float y = (isRelative ? absY : 0f) + nums[i + 1] * userToMmScale;
                    absX = x; absY = y;
                    UpdateBounds(x, y, ref minX, ref maxX, ref minY, ref maxY);
                    pairs.Add(x); pairs.Add(y);
                }
                commands.Add(new PathSegment('L', pairs));
            }
            else if (absChar == 'H' && nums.Count >= 1)
            {
                for (int i = 0; i < nums.Count; i++)
                {
                    // H stores only X values, and the bounds use the unchanged current Y.
                    float x = (isRelative ? absX : 0f) + nums[i] * userToMmScale;
                    absX = x;
                    UpdateBounds(absX, absY, ref minX, ref maxX, ref minY, ref maxY);
                    pairs.Add(x);
                }
                commands.Add(new PathSegment('H', pairs));
            }
            else if (absChar == 'V' && nums.Count >= 1)
            {
                for (int i = 0; i < nums.Count; i++)
                {
                    float y = (isRelative ? absY : 0f) + nums[i] * userToMmScale;
                    absY = y;
                    UpdateBounds(absX, absY, ref minX, ref maxX, ref minY, ref maxY);
                    pairs.Add(y);
                }
                commands.Add(new PathSegment('V', pairs));
            }
            else if (absChar == 'A' && nums.Count >= 7)
            {
                for (int i = 0; i <= nums.Count - 7; i += 7)
                {
                    // Radii and the end point are scaled to mm, while the rotation in degrees and
                    // the two flags are stored unscaled. The radii keep their sign here and are
                    // made positive only for sampling.
                    float rx = nums[i] * userToMmScale;
                    float ry = nums[i + 1] * userToMmScale;
                    float xAxisRotation = nums[i + 2];
                    float largeArcFlag = nums[i + 3];
                    float sweepFlag = nums[i + 4];
                    float ex = (isRelative ? absX : 0f) + nums[i + 5] * userToMmScale;
                    float ey = (isRelative ? absY : 0f) + nums[i + 6] * userToMmScale;

                    // The arc can bulge past both ends, as each half of a circle does, so its
                    // sampled points widen the bounds too.
                    foreach (var p in LinearizeArc(new Vector2(absX, absY), new Vector2(ex, ey), Math.Abs(rx), Math.Abs(ry), xAxisRotation * MathF.PI / 180f, largeArcFlag > 0.5f, sweepFlag > 0.5f, 0.05f))
                        UpdateBounds(p.X, p.Y, ref minX, ref maxX, ref minY, ref maxY);
                    absX = ex; absY = ey;
                    UpdateBounds(ex, ey, ref minX, ref maxX, ref minY, ref maxY);
                    pairs.AddRange(new float[] { rx, ry, xAxisRotation, largeArcFlag, sweepFlag, ex, ey });
                }
                commands.Add(new PathSegment('A', pairs));
            }
            else if (absChar == 'C' && nums.Count >= 6)
            {
                for (int i = 0; i <= nums.Count - 6; i += 6)
                {
                    float cp1x = (isRelative ? absX : 0f) + nums[i] * userToMmScale;
                    float cp1y = (isRelative ? absY : 0f) + nums[i + 1] * userToMmScale;
                    float cp2x = (isRelative ? absX : 0f) + nums[i + 2] * userToMmScale;
                    float cp2y = (isRelative ? absY : 0f) + nums[i + 3] * userToMmScale;
                    float ex = (isRelative ? absX : 0f) + nums[i + 4] * userToMmScale;
                    float ey = (isRelative ? absY : 0f) + nums[i + 5] * userToMmScale;

                    // Only the end point of C widens the bounds. The control points are stored but
                    // not counted.
                    absX = ex; absY = ey;
                    UpdateBounds(ex, ey, ref minX, ref maxX, ref minY, ref maxY);
                    pairs.AddRange(new float[] { cp1x, cp1y, cp2x, cp2y, ex, ey });
                }
                commands.Add(new PathSegment('C', pairs));
            }
            else if (absChar == 'Z')
            {
                // Z moves the current point back to the subpath start and stores no values.
                absX = startX;
                absY = startY;
                commands.Add(new PathSegment('Z', pairs));
            }
            else if (absChar is 'Q' or 'S' or 'T')
            {
                // Q and S take a control point and an end point, T an end point alone. Relative
                // values count from the current point before each group, and the group's end
                // point becomes the current point and widens the bounds, as for C.
                int group = absChar == 'T' ? 2 : 4;
                for (int i = 0; i <= nums.Count - group; i += group)
                {
                    float baseX = isRelative ? absX : 0f, baseY = isRelative ? absY : 0f;
                    for (int k = i; k < i + group; k += 2)
                    {
                        absX = baseX + nums[k] * userToMmScale;
                        absY = baseY + nums[k + 1] * userToMmScale;
                        pairs.Add(absX); pairs.Add(absY);
                    }
                    UpdateBounds(absX, absY, ref minX, ref maxX, ref minY, ref maxY);
                }
                commands.Add(new PathSegment(absChar, pairs));
            }
            else
            {
                foreach (float n in nums)
                {
                    // Values of a command given too few numbers are only scaled. They move neither
                    // the current point nor the bounds.
                    pairs.Add(n * userToMmScale);
                }
                commands.Add(new PathSegment(absChar, pairs));
            }
        }

        // True only when no command set a point, for example a path made only of Z. A single point
        // is enough to make min equal max.
        if (minX > maxX || minY > maxY)
        {
            return new BoardOutlineResult(Success: false, null, 0f, 0f, "Could not determine coordinate bounds.");
        }

        // Width and height are rounded to four decimals, so a straight horizontal or vertical
        // outline gets zero for one side.
        float widthMm = (float)Math.Round(maxX - minX, 4);
        float heightMm = (float)Math.Round(maxY - minY, 4);

        // STRICTLY absolute, upper-case, relocated path [using Strategy Pattern (OCP compliant)]
        var normalizedPath = new StringBuilder();
        // Each segment's letter is written first. Its strategy then receives the values with minX
        // and minY and appends its text, and a space separates segments before the final trim.
        foreach (var cmd in commands)
        {
            normalizedPath.Append(cmd.Command);
            var normalizer = _normalizerRegistry.GetNormalizer(cmd.Command);
            normalizer.Normalize(cmd.Values, minX, minY, normalizedPath);
            normalizedPath.Append(' ');
        }

        return new BoardOutlineResult(
            Success: true,
            NormalizedSvgPath: normalizedPath.ToString().Trim(),
            WidthMm: widthMm,
            HeightMm: heightMm,
            ErrorMessage: null);
    }



    /// <summary>
    /// Updates bounding box extents dynamically during path processing.
    /// </summary>
    private static void UpdateBounds(float x, float y, ref float minX, ref float maxX, ref float minY, ref float maxY)
    {
        // Each axis and side is checked on its own. On the very first point, both the minimum and
        // the maximum of each axis take its value.
        if (x < minX) minX = x;
        if (x > maxX) maxX = x;
        if (y < minY) minY = y;
        if (y > maxY) maxY = y;
    }

    /// <summary>
    /// Formats float safely with standard 4-decimal precision.
    /// </summary>
    private static string F(float val) => Math.Round(val, 4).ToString("F4", _inv);
}
