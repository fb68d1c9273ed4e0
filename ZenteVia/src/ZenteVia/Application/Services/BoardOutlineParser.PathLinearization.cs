/*
 * Turns SVG path data into lists of points. LinearizePath walks the commands in order, keeping a
 * current point and the start of the current subpath, and appends points to the contour begun by
 * the last M. Straight commands add their end points, and each cubic Bezier adds 16 evenly spaced
 * samples. Each arc goes to LinearizeArc, which converts the endpoint form to a center and angles,
 * then samples the arc by arc length. Angle supplies the signed angles that step needs, and a
 * contour is kept only if it holds at least two points.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services;

public partial class BoardOutlineParser
{
    /// <summary>
    /// Converts SVG path data string into a list of polylines/contours in absolute user units (mm).
    /// Linearizes cubic Bezier curves (C) with fixed subdivision and arcs (A) with tolerance-based subdivision.
    /// </summary>
    public List<List<Vector2>> LinearizePath(string svgPath, float chordTolerance = 0.05f)
    {
        List<List<Vector2>> contours = new List<List<Vector2>>();
        // Null, empty or blank input gives an empty list rather than an exception.
        if (string.IsNullOrWhiteSpace(svgPath)) return contours;

        // 1. Tokenize SVG path into commands and numeric parameters
        var cmdMatches = Regex.Matches(svgPath, @"([MmZzLlHhVvCcSsQqTtAa])([^MmZzLlHhVvCcSsQqTtAa]*)");
        // Points collect here until the next M or the end of the data. An M seen before any points
        // simply replaces this empty list.
        var activeContour = new List<Vector2>();
        
        Vector2 current = Vector2.Zero;
        Vector2 subpathStart = Vector2.Zero;

        foreach (Match m in cmdMatches)
        {
            // The case is folded and a lowercase command adds the current point to its values, so
            // an uploaded path with relative steps lines up as Normalize's absolute output does.
            // S, Q and T produce no points.
            char cmdChar = char.ToUpperInvariant(m.Groups[1].Value[0]);
            bool isRelative = char.IsLower(m.Groups[1].Value[0]);
            string paramStr = Regex.Replace(m.Groups[2].Value, "(?<![eE])-", " -").Replace(",", " ");
            string[] tokens = paramStr.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            List<float> nums = new List<float>();
            foreach (string t in tokens)
            {
                // Tokens that fail to parse are dropped, so later numbers shift into their slots
                // rather than failing the command.
                if (float.TryParse(t, NumberStyles.Float, _inv, out var n))
                {
                    nums.Add(n);
                }
            }

            // The count checks on each branch mean a command with too few numbers adds nothing and
            // leaves the current point where it was.
            if (cmdChar == 'M' && nums.Count >= 2)
            {
                // The finished contour is kept only with two or more points, so a lone M with
                // nothing drawn after it vanishes.
                if (activeContour.Count > 1)
                {
                    contours.Add(activeContour);
                }
                activeContour = new List<Vector2>();

                current = (isRelative ? current : Vector2.Zero) + new Vector2(nums[0], nums[1]);
                subpathStart = current;
                activeContour.Add(current);

                // Pairs after the first M pair act as line-to points, and relative ones count from
                // the point just added. Example: "m1 1 2 0" gives (1,1) then (3,1).
                for (int i = 2; i < nums.Count - 1; i += 2)
                {
                    current = (isRelative ? current : Vector2.Zero) + new Vector2(nums[i], nums[i + 1]);
                    activeContour.Add(current);
                }
            }
            else if (cmdChar == 'L' && nums.Count >= 2)
            {
                for (int i = 0; i < nums.Count - 1; i += 2)
                {
                    current = (isRelative ? current : Vector2.Zero) + new Vector2(nums[i], nums[i + 1]);
                    activeContour.Add(current);
                }
            }
            else if (cmdChar == 'H' && nums.Count >= 1)
            {
                for (int i = 0; i < nums.Count; i++)
                {
                    // H changes only X, and Y carries over from the current point.
                    current = new Vector2((isRelative ? current.X : 0f) + nums[i], current.Y);
                    activeContour.Add(current);
                }
            }
            else if (cmdChar == 'V' && nums.Count >= 1)
            {
                for (int i = 0; i < nums.Count; i++)
                {
                    current = new Vector2(current.X, (isRelative ? current.Y : 0f) + nums[i]);
                    activeContour.Add(current);
                }
            }
            else if (cmdChar == 'A' && nums.Count >= 7)
            {
                // Each group of seven numbers is one arc, and a trailing partial group is ignored.
                for (int i = 0; i <= nums.Count - 7; i += 7)
                {
                    float rx = Math.Abs(nums[i]);
                    float ry = Math.Abs(nums[i + 1]);
                    // Rotation is given in degrees and converted to radians for LinearizeArc.
                    float xAxisRotation = nums[i + 2] * MathF.PI / 180f;
                    // A flag counts as set when its value is above 0.5, so 1 means set and 0 means
                    // clear.
                    bool largeArcFlag = nums[i + 3] > 0.5f;
                    bool sweepFlag = nums[i + 4] > 0.5f;
                    Vector2 end = (isRelative ? current : Vector2.Zero) + new Vector2(nums[i + 5], nums[i + 6]);

                    // The returned points leave out the start point, which is already in the
                    // contour, and end on the arc's end point.
                    var arcPoints = LinearizeArc(current, end, rx, ry, xAxisRotation, largeArcFlag, sweepFlag, chordTolerance);
                    foreach (var p in arcPoints)
                    {
                        activeContour.Add(p);
                    }
                    current = end;
                }
            }
            else if (cmdChar == 'C' && nums.Count >= 6)
            {
                for (int i = 0; i <= nums.Count - 6; i += 6)
                {
                    // Relative control points and end points all count from the segment's start
                    // point, not from each other.
                    var origin = isRelative ? current : Vector2.Zero;
                    var c1 = origin + new Vector2(nums[i], nums[i + 1]);
                    var c2 = origin + new Vector2(nums[i + 2], nums[i + 3]);
                    var end = origin + new Vector2(nums[i + 4], nums[i + 5]);

                    // Every curve gets sixteen samples, whatever its size or chordTolerance. The
                    // loop starts at s = 1 because the t = 0 point equals current, which is
                    // already in the contour.
                    const int steps = 16;
                    for (int s = 1; s <= steps; s++)
                    {
                        float t = (float)s / steps;
                        float mt = 1.0f - t;
                        // Bernstein form of the cubic. At t = 0.5 the four weights are 0.125,
                        // 0.375, 0.375 and 0.125.
                        var pt = (mt * mt * mt) * current + (3.0f * mt * mt * t) * c1 + (3.0f * mt * t * t) * c2 + (t * t * t) * end;
                        activeContour.Add(pt);
                    }
                    current = end;
                }
            }
            else if (cmdChar == 'Z')
            {
                // Closing adds the subpath start only when the current point is more than 0.001
                // away, so an already closed outline gets no duplicate final point. Points after Z
                // continue in the same list until the next M.
                if (Vector2.Distance(ref current, ref subpathStart) > 0.001f)
                {
                    activeContour.Add(subpathStart);
                    current = subpathStart;
                }
            }
        }

        // The last contour is flushed here, since no M follows it.
        if (activeContour.Count > 1)
        {
            contours.Add(activeContour);
        }

        return contours;
    }

    /// <summary>
    /// Linearizes an SVG elliptical arc (endpoint parameterization) into a dense sequence of points.
    /// </summary>
    private static List<Vector2> LinearizeArc(Vector2 start, Vector2 end, float rx, float ry, float phi, bool fA, bool fS, float tolerance)
    {
        var points = new List<Vector2>();

        // Tiny radii or coincident ends reduce the arc to a straight step to its end point.
        if (rx <= 0.001f || ry <= 0.001f || Vector2.Distance(ref start, ref end) <= 0.001f)
        {
            points.Add(end);
            return points;
        }

        float cosPhi = MathF.Cos(phi);
        float sinPhi = MathF.Sin(phi);

        // Step 1: Calculate (x1', y1')
        float dx = (start.X - end.X) / 2.0f;
        float dy = (start.Y - end.Y) / 2.0f;
        // The half-difference of the endpoints is rotated by -phi into the ellipse's own axes.
        float x1p = cosPhi * dx + sinPhi * dy;
        float y1p = -sinPhi * dx + cosPhi * dy;

        // Check radii
        float rx2 = rx * rx;
        float ry2 = ry * ry;
        float x1p2 = x1p * x1p;
        float y1p2 = y1p * y1p;

        // A lambda above 1 means the radii cannot span the endpoints, so both are scaled by
        // sqrt(lambda) until they just do. Example: start (0,0), end (10,0), rx = ry = 2 and phi 0
        // give x1p = -5, lambda = 6.25 and scale 2.5, so rx = ry = 5: a half circle centered at
        // (5,0).
        float lambda = x1p2 / rx2 + y1p2 / ry2;
        if (lambda > 1.0f)
        {
            float scale = MathF.Sqrt(lambda);
            rx *= scale;
            ry *= scale;
            rx2 = rx * rx;
            ry2 = ry * ry;
        }

        // Of the two possible centers, the sign picks the one the flags ask for, and equal flags
        // take the negative root. The radicand is clamped at zero because rounding can push it
        // slightly negative; in the scaled example above it is exactly zero. Here den is positive
        // because the ends differ.
        float sign = (fA == fS) ? -1.0f : 1.0f;
        float num = rx2 * ry2 - rx2 * y1p2 - ry2 * x1p2;
        float den = rx2 * y1p2 + ry2 * x1p2;
        float radicand = Math.Max(0f, num / den);
        float factor = sign * MathF.Sqrt(radicand);

        float cxp = factor * (rx * y1p / ry);
        float cyp = factor * (-(ry * x1p) / rx);

        // Step 2: Convert back to original frame
        float cx = cosPhi * cxp - sinPhi * cyp + (start.X + end.X) / 2.0f;
        float cy = sinPhi * cxp + cosPhi * cyp + (start.Y + end.Y) / 2.0f;

        // Step 3: Calculate start angle theta and sweep angle delta
        float ux = (x1p - cxp) / rx;
        float uy = (y1p - cyp) / ry;
        float vx = (-x1p - cxp) / rx;
        float vy = (-y1p - cyp) / ry;

        // theta1 is the start angle measured from the ellipse's X axis, and delta is the signed
        // sweep to the end. Both are taken on the unit circle after dividing by the radii.
        float theta1 = Angle(1.0f, 0.0f, ux, uy);
        float delta = Angle(ux, uy, vx, vy);

        // The sweep flag fixes the direction. Clear forces delta to zero or below, and set forces
        // it to zero or above, turning a short sweep into the long way round when needed.
        if (!fS && delta > 0.0f) delta -= 2.0f * MathF.PI;
        else if (fS && delta < 0.0f) delta += 2.0f * MathF.PI;

        // Dynamic Step Count based on tolerance and scale
        float maxRadius = Math.Max(rx, ry);
        // The step count is roughly arc length over tolerance, with tolerance floored at 0.05 and
        // the count kept between 4 and 128. Example: a half circle of radius 0.1 at tolerance 0.05
        // gives ceil(0.314 / 0.05) = 7 steps, while a radius-10 quarter circle would need 315 and
        // is capped at 128.
        int steps = Math.Max(4, (int)Math.Ceiling((Math.Abs(delta) * maxRadius) / Math.Max(0.05f, tolerance)));
        steps = Math.Min(steps, 128); // hard cap to prevent UI freeze

        for (int s = 1; s <= steps; s++)
        {
            // s runs up to steps, so the last sample lands at theta1 + delta, which is the end
            // point up to float rounding.
            float theta = theta1 + delta * ((float)s / steps);
            float px = rx * MathF.Cos(theta);
            float py = ry * MathF.Sin(theta);

            // Each ellipse point is rotated back by phi and moved onto the center.
            float ptx = cosPhi * px - sinPhi * py + cx;
            float pty = sinPhi * px + cosPhi * py + cy;

            points.Add(new Vector2(ptx, pty));
        }

        return points;
    }

    /// <summary>
    /// Returns the signed angle in radians, from -pi to pi, that turns vector u onto vector v. Acos
    /// of the normalized dot product gives its size, and the sign of the 2D cross product gives its
    /// direction. A zero-length vector yields 0, and the clamp stops rounding just past ±1 from
    /// making Acos return NaN.
    /// </summary>
    private static float Angle(float ux, float uy, float vx, float vy)
    {
        float dot = ux * vx + uy * vy;
        float mag = MathF.Sqrt(ux * ux + uy * uy) * MathF.Sqrt(vx * vx + vy * vy);
        if (mag <= 0.0001f) return 0f;
        float ac = MathF.Acos(Math.Clamp(dot / mag, -1f, 1f));
        if (ux * vy - uy * vx < 0f) ac = -ac;
        return ac;
    }
}
