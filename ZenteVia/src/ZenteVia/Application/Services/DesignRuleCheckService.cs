/*
 * Runs electrical design rule checks over placed components and traces and gathers every violation
 * into one result. RunCheckAsync builds a dictionary of pins keyed "componentId.pinId" with board
 * positions once. It then passes that dictionary and one shared violation list through five checks
 * in a fixed order: trace width and pin references, trace-to-trace clearance, trace-to-pad
 * clearance, component overlap, and trace-to-component clearance. Curves are sampled into
 * fixed-size point buffers through the Bezier service, rejected early by bounding boxes, then
 * compared point by point with squared distances. Component sizes come from the component itself
 * or else its footprint.
 */
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;

using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services
{
    /// <summary>
    /// Design rule check service that validates schematic electrical rules.
    /// </summary>
    /// <remarks>
    /// Checks for:
    /// - Trace width and references to unknown pins
    /// - Trace-to-trace clearance (AABB rejection, then sampled points)
    /// - Trace-to-pad clearance (AABB rejection, then sampled points)
    /// </remarks>
    public sealed class DesignRuleCheckService(
    ICollisionDetectionService collisionService,
    IBezierCurveService bezierService,
    IFootprintFactory footprintFactory) : IDesignRuleCheckService
    {
        private readonly ICollisionDetectionService _collisionService = collisionService;
        /// <summary>
        /// Fills a caller-supplied span with points along a trace between its two resolved pin
        /// positions; all clearance checks see a trace only through these samples.
        /// </summary>
        private readonly IBezierCurveService _bezierService = bezierService;
        /// <summary>
        /// Used both to build the pin lookup and as the size fallback for components that carry no
        /// width and height of their own.
        /// </summary>
        private readonly IFootprintFactory _footprintFactory = footprintFactory;

        /// <summary>
        /// Minimum trace width in millimetres.
        /// </summary>
        private const float MinTraceWidthMm = 0.15f;

        /// <summary>
        /// Minimum clearance required between a trace and any pad/pin in millimetres.
        /// </summary>
        private const float MinClearanceMm = 0.2f;

        /// <summary>
        /// Runs a complete design rule check asynchronously on the given PCB design.
        /// </summary>
        public Task<DrcResult> RunCheckAsync(
            IReadOnlyList<PCBComponent> components,
            IReadOnlyList<Trace> traces,
            float traceClearance = PcbDefaults.MinClearanceMm,
            CancellationToken ct = default)
            => Task.Run(() =>
            {
                // Checked inside the delegate as well, because Task.Run only observes ct before
                // the delegate starts running.
                ct.ThrowIfCancellationRequested();

                // One list shared by all five checks; each only appends, so violations appear
                // grouped in the order the checks run below.
                var violations = new List<DrcViolation>();

                // ✅ Build a pin-position lookup once for the whole run
                var pinLookup = BuildPinLookup(components);
                // Cancellation is polled between stages as well as inside each loop, so a cancel
                // during one stage never starts the next.
                ct.ThrowIfCancellationRequested();

                // 1. Trace width and pin references
                CheckTraceIntegrity(traces, pinLookup, violations, ct);
                ct.ThrowIfCancellationRequested();

                // 2. Clearance between traces (wire-to-wire)
                CheckTraceClearance(traces, pinLookup, violations, traceClearance, ct);
                ct.ThrowIfCancellationRequested();

                // 3. Clearance between traces and pads
                CheckPadCollisions(traces, components, pinLookup, violations, traceClearance, ct);
                ct.ThrowIfCancellationRequested();

                // 4. Clearance between components
                CheckComponentCollisions(components, violations, ct);
                ct.ThrowIfCancellationRequested();

                // 5. Clearance between traces and unrelated components
                CheckComponentTracesCollisions(traces, components, pinLookup, violations, ct);

                // IsValid is true exactly when no check appended anything; a single overlapping
                // pair of components is enough to make it false.
                return new DrcResult(IsValid: violations.Count == 0, Violations: violations);
            }, ct);

        /// <summary>
        /// Synchronous overload that blocks until the check completes.
        /// </summary>
        public DrcResult RunCheck(
            IReadOnlyList<PCBComponent> components,
            IReadOnlyList<Trace> traces,
            float traceClearance = PcbDefaults.MinClearanceMm)
            => RunCheckAsync(components, traces, traceClearance,
                             CancellationToken.None).GetAwaiter().GetResult();

        // ── Check methods ────────────────────────────────────────────────────────

        private void CheckComponentCollisions(
            IReadOnlyList<PCBComponent> components,
            List<DrcViolation> violations,
            CancellationToken ct = default)
        {
            // Pairs are visited with i < j, so n components give at most n(n-1)/2 comparisons and
            // each overlapping pair is reported once.
            for (int i = 0; i < components.Count; i++)
            {
                ct.ThrowIfCancellationRequested();

                var comp1 = components[i];
                var size1 = ResolveComponentSize(comp1);

                // Zero means neither stored dimensions nor a footprint were found, so there is no
                // box to test and the component is skipped.
                if (size1 == Vector2.Zero)
                {
                    continue;
                }

                // Tested after the size lookup, so a junction is skipped even when a size resolves
                // for it.
                if (comp1.IsJunction())
                {
                    continue; // Junctions have no physical size, can't collide by size-based AABB
                }

                // Starting at i + 1 means a component is never compared with itself and no pair is
                // compared twice.
                for (int j = i + 1; j < components.Count; j++)
                {
                    ct.ThrowIfCancellationRequested();

                    var comp2 = components[j];
                    var size2 = ResolveComponentSize(comp2);

                    if (size2 == Vector2.Zero)
                    {
                        continue;
                    }

                    // Junctions have no size, never collide
                    if (comp2.IsJunction())
                    {
                        continue;
                    }

                    // Simple bounding box collision (real components)
                    if (AabbOverlaps(comp1.Position, size1, comp2.Position, size2, MinClearanceMm))
                    {
                        // Only the first box is widened by MinClearanceMm inside AabbOverlaps. The
                        // violation sits at the midpoint of the two centres, e.g. (0,0) and (4,2)
                        // give (2,1).
                        violations.Add(new DrcViolation(
                            $"Components '{comp1.Name}' et '{comp2.Name}' se chevauchent",
                            ToDomainPosition((comp1.Position + comp2.Position) * 0.5f),
                            [comp1.Id, comp2.Id]));
                    }
                }
            }
        }

        /// <summary>
        /// Detects traces that are thinner than the minimum width or reference unknown pins.
        /// </summary>
        private static void CheckTraceIntegrity(
            IReadOnlyList<Trace> traces,
            IReadOnlyDictionary<string, Pin> pinLookup,
            List<DrcViolation> violations,
            CancellationToken ct = default)
        {
            // A single trace can add two violations here, one for width and one for an unknown
            // pin.
            foreach (var trace in traces)
            {
                ct.ThrowIfCancellationRequested();

                // ✅ Rule 1: Minimum width
                if (trace.Width < MinTraceWidthMm)
                {
                    // The midpoint falls back to Position.Zero whenever an endpoint cannot be
                    // resolved.
                    violations.Add(new DrcViolation(
                        $"Trace '{trace.Id}' est plus fine que {MinTraceWidthMm:F2} mm",
                        ResolveTraceMidpoint(trace, pinLookup),
                        [trace.Id]));
                }

                // ✅ Rule 2: All endpoints must reference known pins
                if (!pinLookup.ContainsKey(trace.FromPinId) ||
                    !pinLookup.ContainsKey(trace.ToPinId))
                {
                    // Only one pin is named: when both ends are unknown, the From pin is reported.
                    var badPin = !pinLookup.ContainsKey(trace.FromPinId) ? trace.FromPinId : trace.ToPinId;
                    // Because an endpoint is missing from the lookup, ResolveTraceMidpoint always
                    // yields Position.Zero for this violation.
                    violations.Add(new DrcViolation(
                        $"Trace '{trace.Id}' référence un pin inconnu (pin='{badPin}')",
                        ResolveTraceMidpoint(trace, pinLookup),
                        [trace.Id]));
                }
            }
        }

        /// <summary>
        /// Samples every resolvable trace once and stores its samples and bounding box. It then
        /// compares each pair of traces: pairs joined at a pin are skipped, the rest are rejected
        /// by boxes widened by both half widths plus clearance, and survivors are tested sample
        /// against sample.
        /// </summary>
        private void CheckTraceClearance(
            IReadOnlyList<Trace> traces,
            IReadOnlyDictionary<string, Pin> pinLookup,
            List<DrcViolation> violations,
            float traceClearance,
            CancellationToken ct = default)
        {
            // Pre-compute sampled points for each trace
            var traceData = new List<TraceSegment>(traces.Count);
            // One stack buffer reused for every trace; its length of 30 fixes the samples per
            // trace, so each trace's points must be copied out before the next trace overwrites
            // them.
            Span<Vector2> points = stackalloc Vector2[30];

            foreach (var trace in traces)
            {
                ct.ThrowIfCancellationRequested();

                // Traces with an unknown or unpositioned endpoint take no part in pair
                // comparisons; CheckTraceIntegrity reports the unknown pins.
                if (!TryResolvePinPositions(trace, pinLookup, out var fromPos, out var toPos))
                {
                    continue;
                }

                // The box and the pair tests read the whole span, so all 30 slots count as
                // samples.
                _bezierService.SampleCurve(fromPos, toPos, trace, points);

                // ✅ Convert Span to array for storage (Span can't be stored in heap)
                var pointsArray = points.ToArray();

                // Compute AABB from sampled points
                var minX = float.MaxValue;
                var minY = float.MaxValue;
                var maxX = float.MinValue;
                var maxY = float.MinValue;

                // Starting from the float extremes lets the first sample set both bounds; the box
                // covers sample points only, without trace width.
                foreach (var p in points)
                {
                    if (p.X < minX)
                    {
                        minX = p.X;
                    }

                    if (p.Y < minY)
                    {
                        minY = p.Y;
                    }

                    if (p.X > maxX)
                    {
                        maxX = p.X;
                    }

                    if (p.Y > maxY)
                    {
                        maxY = p.Y;
                    }
                }

                // Start and End are kept so a violation can be placed between the endpoints of the
                // two traces.
                traceData.Add(new TraceSegment(
                    trace, fromPos, toPos, pointsArray,
                    new Vector2(minX, minY), new Vector2(maxX, maxY)));
            }

            for (int i = 0; i < traceData.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                var seg1 = traceData[i];

                for (int j = i + 1; j < traceData.Count; j++)
                {
                    ct.ThrowIfCancellationRequested();
                    var seg2 = traceData[j];

                    // Skip if traces share a pin (they're connected)
                    if (seg1.SourceTrace.ConnectsToPin(seg2.SourceTrace.FromPinId) ||
                        seg1.SourceTrace.ConnectsToPin(seg2.SourceTrace.ToPinId))
                    {
                        // The pair is skipped when seg1's trace reports a connection to either
                        // endpoint id of seg2's trace, whatever the distance between them.
                        continue;
                    }

                    // ✅ Quick AABB rejection test (include clearance margin)
                    float combinedHalfWidth = (seg1.SourceTrace.Width + seg2.SourceTrace.Width) / 2f;
                    // Threshold on centreline distance, e.g. widths 0.2 and 0.3 with clearance 0.2
                    // give 0.25 + 0.2 = 0.45 mm.
                    float totalMargin = combinedHalfWidth + traceClearance;

                    // If the boxes are further apart than the margin on either axis, every sample
                    // pair is too, since a distance is never below its axis difference.
                    if (seg1.BoundsMax.X + totalMargin < seg2.BoundsMin.X ||
                        seg2.BoundsMax.X + totalMargin < seg1.BoundsMin.X ||
                        seg1.BoundsMax.Y + totalMargin < seg2.BoundsMin.Y ||
                        seg2.BoundsMax.Y + totalMargin < seg1.BoundsMin.Y)
                    {
                        continue; // AABBs don't overlap with clearance margin, skip
                    }

                    // 🔍 Check minimum clearance between sample points
                    float thresholdSq = totalMargin * totalMargin;

                    // Squared distances avoid a square root; up to 30 × 30 = 900 comparisons run
                    // per pair, stopping at the first pair closer than the margin.
                    bool clearanceViolated = false;
                    foreach (var p1 in seg1.Samples)
                    {
                        foreach (var p2 in seg2.Samples)
                        {
                            float dx = p1.X - p2.X;
                            float dy = p1.Y - p2.Y;
                            float distSq = dx * dx + dy * dy;

                            // Strict comparison, so points exactly at the margin distance pass.
                            if (distSq < thresholdSq)
                            {
                                clearanceViolated = true;
                                break;
                            }
                        }
                        if (clearanceViolated)
                        {
                            break;
                        }
                    }

                    // Located at the mean of the four endpoints, e.g. (0,0),(10,0),(0,2),(10,2)
                    // give (5,1). The message shows traceClearance alone, while the threshold also
                    // includes both half widths.
                    if (clearanceViolated)
                    {
                        // 💡 Report with mm values for user clarity
                        violations.Add(new DrcViolation(
                            $"Traces '{seg1.SourceTrace.Id}' et '{seg2.SourceTrace.Id}' " +
                            $"sont trop proches (< {traceClearance:F2} mm)",
                            ToDomainPosition((seg1.Start + seg1.End + seg2.Start + seg2.End) / 4f),
                            [seg1.SourceTrace.Id, seg2.SourceTrace.Id]));
                    }
                }
            }
        }

        /// <summary>
        /// Detects traces that enter a component's bounding box (including a clearance
        /// margin), excluding the components at the trace's endpoints and junction
        /// components.
        /// </summary>
        private void CheckComponentTracesCollisions(
            IReadOnlyList<Trace> traces,
            IReadOnlyList<PCBComponent> components,
            IReadOnlyDictionary<string, Pin> pinLookup,
            List<DrcViolation> violations,
            CancellationToken ct = default)
        {
            // Twenty samples per trace here, against thirty in the trace-to-trace check.
            Span<Vector2> points = stackalloc Vector2[20];

            foreach (var trace in traces)
            {
                ct.ThrowIfCancellationRequested();

                if (!TryResolvePinPositions(trace, pinLookup, out var fromPos, out var toPos))
                {
                    continue;
                }

                _bezierService.SampleCurve(fromPos, toPos, trace, points);

                // The component id is the text before the first dot of each endpoint id, matching
                // the "componentId.pinId" keys, so the components a trace connects are left out
                // below.
                var fromComp = ExtractComponentId(trace.FromPinId);
                var toComp = ExtractComponentId(trace.ToPinId);

                // ✅ Rule 3: Check each component against this trace's sampled points
                foreach (var comp in components)
                {
                    ct.ThrowIfCancellationRequested();

                    if (comp.IsJunction())
                    {
                        continue;
                    }

                    // Compared ignoring case.
                    if (string.Equals(comp.Id, fromComp, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(comp.Id, toComp, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var size = ResolveComponentSize(comp);
                    if (size == Vector2.Zero)
                    {
                        continue;
                    }

                    // E.g. a component at (10,5) of size (4,2) and a 0.2 mm trace: the corners
                    // (8,4) and (12,6) widen by 0.1 + 0.2 = 0.3 to (7.7,3.7) and (12.3,6.3).
                    var halfSize = size / 2f;
                    var compMinCorner = comp.Position - halfSize;

                    // Component box expanded by half trace width plus clearance
                    float clearanceHalfWidth = trace.Width / 2f + MinClearanceMm;
                    // This widening uses the constant MinClearanceMm, not the traceClearance
                    // passed to RunCheckAsync.
                    var tMin = new Vector2(compMinCorner.X - clearanceHalfWidth, compMinCorner.Y - clearanceHalfWidth);
                    var compMaxCorner = compMinCorner + size;
                    var tMax = new Vector2(compMaxCorner.X + clearanceHalfWidth, compMaxCorner.Y + clearanceHalfWidth);

                    bool trackIntersectsComponent = false;
                    // Only sample points are tested, with inclusive bounds on both axes; the first
                    // point inside ends the scan.
                    foreach (var p in points)
                    {
                        if (p.X >= tMin.X && p.X <= tMax.X &&
                            p.Y >= tMin.Y && p.Y <= tMax.Y)
                        {
                            trackIntersectsComponent = true;
                            break;
                        }
                    }

                    if (trackIntersectsComponent)
                    {
                        // At most one violation per trace and component, placed at the component
                        // centre.
                        violations.Add(new DrcViolation(
                            $"Trace '{trace.Id}' passe trop près de '{comp.Name}'",
                            ToDomainPosition(comp.Position),
                            [trace.Id, comp.Id]));
                    }
                }
            }
        }

        /// <summary>
        /// For each resolvable trace, sampled into 20 points, treats every positioned pin in the
        /// lookup as a circle of pad radius and flags the trace when any sample comes within half
        /// the trace width plus clearance of the pad's edge.
        /// </summary>
        private void CheckPadCollisions(
            IReadOnlyList<Trace> traces,
            IReadOnlyList<PCBComponent> components,
            IReadOnlyDictionary<string, Pin> pinLookup,
            List<DrcViolation> violations,
            float traceClearance,
            CancellationToken ct = default)
        {
            // Reused for every trace; each call to SampleCurve overwrites the previous trace's
            // points.
            Span<Vector2> points = stackalloc Vector2[20];

            foreach (var trace in traces)
            {
                ct.ThrowIfCancellationRequested();

                if (!TryResolvePinPositions(trace, pinLookup, out var fromPos, out var toPos))
                {
                    continue;
                }

                _bezierService.SampleCurve(fromPos, toPos, trace, points);

                // Compute trace AABB once from points (avoids re-scanning on every pad)
                float traceMinX = float.MaxValue, traceMinY = float.MaxValue;
                float traceMaxX = float.MinValue, traceMaxY = float.MinValue;

                // The box is built once per trace and reused against every pin, turning most pins
                // into a four-comparison rejection.
                for (int ti = 0; ti < points.Length; ti++)
                {
                    Vector2 tp = points[ti];
                    if (tp.X < traceMinX)
                    {
                        traceMinX = tp.X;
                    }

                    if (tp.X > traceMaxX)
                    {
                        traceMaxX = tp.X;
                    }

                    if (tp.Y < traceMinY)
                    {
                        traceMinY = tp.Y;
                    }

                    if (tp.Y > traceMaxY)
                    {
                        traceMaxY = tp.Y;
                    }
                }

                // Every pin of every component is tried; only pins the trace reports as connected
                // are skipped, so other pins on the endpoint components are still checked.
                foreach (var pin in pinLookup.Values)
                {
                    ct.ThrowIfCancellationRequested();

                    if (pin.GlobalPos is null ||
                        trace.ConnectsToPin(pin.Id))
                    {
                        continue;
                    }

                    var padCenter = pin.GlobalPos.Value;
                    // Pad radius prefers diameter, then width, then the default, e.g. diameter 1.6
                    // gives 0.8, and diameter 0 with width 1.2 gives 0.6.
                    var padRadius = pin.PadDiameter > 0.0
                        ? (float)pin.PadDiameter / 2f
                        : pin.PadWidth > 0.0
                            ? (float)pin.PadWidth / 2f
                            : PcbDefaults.DefaultPadRadiusMm;

                    // Distance allowed from a sample to the pad centre, e.g. width 0.25, clearance
                    // 0.2 and radius 0.8 give 0.125 + 0.2 + 0.8 = 1.125 mm.
                    float totalMargin = trace.Width / 2f + traceClearance + padRadius;

                    // Fast AABB rejection: skip pad if it's outside the expanded trace bounding box
                    if (padCenter.X < traceMinX - totalMargin ||
                        padCenter.X > traceMaxX + totalMargin ||
                        padCenter.Y < traceMinY - totalMargin ||
                        padCenter.Y > traceMaxY + totalMargin)
                    {
                        continue;
                    }

                    // Precise check: any sampled point within margin of pad center
                    float thresholdSq = totalMargin * totalMargin;

                    bool isCollided = false;
                    for (int pi = 0; pi < points.Length; pi++)
                    {
                        Vector2 p = points[pi];
                        float dx = padCenter.X - p.X;
                        float dy = padCenter.Y - p.Y;
                        if (dx * dx + dy * dy < thresholdSq)
                        {
                            isCollided = true;
                            break;
                        }
                    }

                    if (isCollided)
                    {
                        // One violation per trace and pin, placed at the pad centre and tagged
                        // with the pin's component id, so two close pads on one component give two
                        // entries.
                        violations.Add(new DrcViolation(
                            $"Trace '{trace.Id}' passe trop près du pad " +
                            $"'{pin.Name}' de '{pin.ComponentId}'",
                            ToDomainPosition(padCenter),
                            [trace.Id, pin.ComponentId]));
                    }
                }
            }
        }

        /// <summary>
        /// Projects the point onto the segment, clamps t to [0,1] and measures to that point. E.g.
        /// point (5,3) with segment (0,0)-(10,0): lengthSq 100, t = 50/100 = 0.5, closest (5,0),
        /// distance 3.
        /// </summary>
        private static float DistanceFromPointToSegment(Vector2 point, Vector2 segStart, Vector2 segEnd)
        {
            float dx = segEnd.X - segStart.X;
            float dy = segEnd.Y - segStart.Y;
            float lengthSq = dx * dx + dy * dy;

            // Segments shorter than 0.01 (squared length below 0.0001) are treated as the single
            // point segStart, which also avoids dividing by a near-zero length.
            if (lengthSq < 0.0001f)
            {
                return Vector2.Distance(in point, in segStart);
            }

            float t = Math.Max(0f, Math.Min(1f, ((point.X - segStart.X) * dx + (point.Y - segStart.Y) * dy) / lengthSq));
            float closestX = segStart.X + t * dx;
            float closestY = segStart.Y + t * dy;

            float distX = point.X - closestX;
            float distY = point.Y - closestY;

            return (float)Math.Sqrt(distX * distX + distY * distY);
        }

        // ── Helpers ──────────────────────────────────────────────────────────────

        private Dictionary<string, Pin> BuildPinLookup(IReadOnlyList<PCBComponent> components)
        {
            // Ordinal comparer, so pin ids from traces match only with exactly the same case.
            var lookup = new Dictionary<string, Pin>(StringComparer.Ordinal);

            foreach (var component in components)
            {
                var footprint = _footprintFactory.GetFootprint(component.FootprintId);

                // A component with no footprint contributes no pins, so traces to it appear as
                // referencing unknown pins.
                if (footprint == null!)
                {
                    continue;
                }

                foreach (var pin in footprint.Pins)
                {
                    // Board position is the component position plus the footprint-local pin offset
                    // rotated by the component's rotation in degrees.
                    var globalPos = component.Position +
                                    pin.LocalPos.RotateDegrees(component.Rotation);

                    // Composite key, e.g. component "U1" and pin "3" give "U1.3"; a repeated key
                    // overwrites the earlier entry.
                    var key = $"{component.Id}.{pin.Id}";

                    // The with-expression creates a new record, so the footprint's own pin keeps
                    // its local id while the copy carries the composite key, owner and board
                    // position.
                    lookup[key] = pin with
                    {
                        Id = key,
                        ComponentId = component.Id,
                        GlobalPos = globalPos
                    };
                }
            }

            return lookup;
        }

        /// <summary>
        /// Both stored dimensions must be positive to be used; otherwise the footprint size is
        /// used, and without a footprint the size is zero, which callers skip.
        /// </summary>
        private Vector2 ResolveComponentSize(PCBComponent component)
        {
            // Prefer size already stored on the component (set by factory / persistence)
            if (component.Width > 0f && component.Height > 0f)
            {
                return new Vector2(component.Width, component.Height);
            }

            // Fall back to footprint definition
            var footprint = _footprintFactory.GetFootprint(component.FootprintId);

            if (footprint != null!)
            {
                return new Vector2((float)footprint.Size.Width, (float)footprint.Size.Height);
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Succeeds only when both endpoints are in the lookup with a board position; on failure
        /// both out values are Vector2.Zero.
        /// </summary>
        private static bool TryResolvePinPositions(
            Trace trace,
            IReadOnlyDictionary<string, Pin> lookup,
            out Vector2 fromPos,
            out Vector2 toPos)
        {
            fromPos = Vector2.Zero;
            toPos = Vector2.Zero;

            if (!lookup.TryGetValue(trace.FromPinId, out var fromPin) ||
                fromPin.GlobalPos is null)
            {
                return false;
            }

            if (!lookup.TryGetValue(trace.ToPinId, out var toPin) ||
                toPin.GlobalPos is null)
            {
                return false;
            }

            fromPos = fromPin.GlobalPos.Value;
            toPos = toPin.GlobalPos.Value;

            return true;
        }

        /// <summary>
        /// Only box A is widened by margin, and comparisons are strict. E.g. A at (0,0) size (2,2)
        /// with margin 0.2 spans x -1.2..1.2; B of size (2,2) at x 2.3 starts at 1.3 (no overlap),
        /// at x 2.1 starts at 1.1 (overlap).
        /// </summary>
        private static bool AabbOverlaps(
            Vector2 posA, Vector2 sizeA,
            Vector2 posB, Vector2 sizeB,
            float margin)
        {
            var minA = posA - sizeA / 2f - new Vector2(margin, margin);
            var maxA = posA + sizeA / 2f + new Vector2(margin, margin);
            var minB = posB - sizeB / 2f;
            var maxB = posB + sizeB / 2f;

            return minA.X < maxB.X && maxA.X > minB.X &&
                   minA.Y < maxB.Y && maxA.Y > minB.Y;
        }

        /// <summary>
        /// Text before the first dot, or the whole id when it has none, e.g. "U1.3" gives "U1".
        /// </summary>
        private static string ExtractComponentId(string pinId)
        {
            int dot = pinId.IndexOf('.');
            return dot >= 0 ? pinId[..dot] : pinId;
        }

        /// <summary>
        /// Halfway point between the two resolved pin positions, or Position.Zero when either
        /// endpoint cannot be resolved.
        /// </summary>
        private static Position ResolveTraceMidpoint(
            Trace trace,
            IReadOnlyDictionary<string, Pin> lookup)
            => TryResolvePinPositions(trace, lookup, out var from, out var to)
                ? ToDomainPosition((from + to) * 0.5f)
                : Position.Zero;

        /// <summary>
        /// Widens the float coordinates to double for the domain Position.
        /// </summary>
        private static Position ToDomainPosition(Vector2 v) => new((double)v.X, (double)v.Y);

        // ── Local data types ─────────────────────────────────────────────────────

        private readonly record struct TraceSegment(
            Trace SourceTrace,
            Vector2 Start,
            Vector2 End,
            Vector2[] Samples,
            Vector2 BoundsMin,
            Vector2 BoundsMax);
    }
}
