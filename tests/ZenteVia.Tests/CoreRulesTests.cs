/*
 * Unit tests for the core board rules, run without starting the program: the design-rule check
 * over hand-built parts and traces, the footprint library and its on-disk store of custom
 * footprints, the bundled example board, the SVG outline parser, Bezier sampling and the numeric
 * stepper. Each test builds its own services. Only the footprint tests touch disk, and they use a
 * per-instance temporary folder that Dispose deletes, so no test sees another test's saved files.
 */
using ZenteVia.Application.Services;
using ZenteVia.Components;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Tests;

public sealed class CoreRulesTests : IDisposable
{
    /// <summary>
    /// A new GUID-named folder for each test instance. xUnit creates one instance per test, so
    /// footprints saved here never reach another test.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "zv_core_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, recursive: true);
    }

    /// <summary>
    /// Each call builds a new check from fresh collision, curve and footprint services, so no state
    /// carries over between tests.
    /// </summary>
    private static DesignRuleCheckService NewDrc() =>
        new(new CollisionDetectionService(), new BezierCurveService(), new FootprintFactory());

    private static PCBComponent Resistor(string id, float x, float y) =>
        new() { Id = id, FootprintId = "resistor", Name = id, Position = new Vector2(x, y) };

    private static PCBComponent Junction(string id, float x, float y) =>
        new() { Id = id, FootprintId = "junction", Name = id, Position = new Vector2(x, y) };

    /// <summary>
    /// Pins are named "componentId.pinId". Zero control offsets leave the curve's default shape; a
    /// test overrides them with a with expression to make a trace sag.
    /// </summary>
    private static Trace Wire(string id, string from, string to, float width = 0.4f) =>
        new() { Id = id, FromPinId = from, ToPinId = to, Width = width, C1Offset = Vector2.Zero, C2Offset = Vector2.Zero };

    [Fact]
    public async Task Drc_reports_thin_trace_and_close_traces_with_positions()
    {
        // T1 runs straight along y = 0; T2 sags from y = 6.5 to a low point 0.5 mm above it. Both
        // are 0.4 mm wide, so only about 0.1 mm of the 0.2 mm clearance is left between the edges.
        var parts = new[] { Junction("J1", 0, 0), Junction("J2", 20, 0), Junction("J3", 0, 6.5f), Junction("J4", 20, 6.5f), Resistor("R3", 10, 30) };
        // T3 is a 0.1 mm trace between the two pins of R3. R3 stands 30 mm from the junctions, so
        // T3 can only break the width rule.
        var traces = new[]
        {
            Wire("T1", "J1.J", "J2.J"),
            Wire("T2", "J3.J", "J4.J") with { C1Offset = new Vector2(0, -8), C2Offset = new Vector2(0, -8) },
            Wire("T3", "R3.1", "R3.2", width: 0.1f),
        };

        var result = await NewDrc().RunCheckAsync(parts, traces);

        Assert.False(result.IsValid);
        var thin = Assert.Single(result.Violations, v => v.InvolvedComponentIds.SequenceEqual(["T3"]));
        // The thin-trace violation is expected at R3's own position, (10, 30).
        Assert.Equal(new Position(10, 30), thin.Location);
        var close = Assert.Single(result.Violations, v => v.InvolvedComponentIds.SequenceEqual(["T1", "T2"]));
        // The expected point is not where the traces come closest, near (10, 0.25). It is the
        // average of their pin-to-pin midpoints, (10, 0) and (10, 6.5).
        Assert.Equal(10, close.Location.X, 3);
        Assert.Equal(3.25, close.Location.Y, 3);
        // With the count fixed at two, nothing else on the board counts as a violation, including
        // the junction ends 6.5 mm apart.
        Assert.Equal(2, result.Violations.Count);
    }

    [Fact]
    public void Drc_passes_a_clean_board()
    {
        // Two resistors 10 mm apart, joined by a default 0.4 mm trace between their pin 2s. The
        // assertion's failure text lists the messages, so any false violation is named.
        var parts = new[] { Resistor("R1", 10, 10), Resistor("R2", 10, 20) };
        var traces = new[] { Wire("T1", "R1.2", "R2.2") };

        var result = NewDrc().RunCheck(parts, traces);

        Assert.True(result.IsValid, string.Join("; ", result.Violations.Select(v => v.Message)));
    }

    [Fact]
    public void Footprint_library_lists_built_ins_and_keeps_saved_footprints()
    {
        // The factory reads and writes custom footprints in the given folder. Lookups by id ignore
        // case, as "JUNCTION" and "MY_PART" show.
        var factory = new FootprintFactory(_dir);
        var ids = factory.GetAll().Select(d => d.Id).ToList();
        Assert.Superset(new HashSet<string> { "arduino_nano", "header", "led", "resistor", "capacitor_ceramic",
            "capacitor_electrolytic", "diode", "transistor", "inductor", "dip" }, ids.ToHashSet());
        // The junction footprint is left out of the listing but still resolves by id, with one pin
        // "J".
        Assert.DoesNotContain("junction", ids);
        Assert.Equal("J", Assert.Single(factory.GetFootprint("JUNCTION")!.Pins).Id);

        // A record copy of the built-in resistor under a new id, so the saved pin positions can be
        // compared with the built-in's.
        var custom = factory.GetFootprint("resistor")! with { Id = "my_part", Name = "My part" };
        factory.SaveComponent(custom);

        // A second factory on the same folder shows that the save reached disk. A footprint loaded
        // from there is marked as not built-in.
        var reopened = new FootprintFactory(_dir);
        var found = reopened.GetFootprint("MY_PART");
        Assert.NotNull(found);
        Assert.False(found.IsBuiltIn);
        Assert.Equal(custom.Pins.Select(p => p.LocalPos), found.Pins.Select(p => p.LocalPos));
    }

    [Fact]
    public void Footprint_delete_removes_custom_and_refuses_built_in_or_unknown()
    {
        var factory = new FootprintFactory(_dir);
        factory.SaveComponent(factory.GetFootprint("led")! with { Id = "my_led" });

        // A built-in id and an unknown id both return false. Only the custom footprint is deleted,
        // and its "<id>.json" file goes with it.
        Assert.False(factory.DeleteComponent("resistor"));
        Assert.False(factory.DeleteComponent("nothing"));
        Assert.True(factory.DeleteComponent("my_led"));
        Assert.Null(factory.GetFootprint("my_led"));
        Assert.False(File.Exists(Path.Combine(_dir, "my_led.json")));
        // A fresh factory still finds the built-in after the refused delete.
        Assert.NotNull(new FootprintFactory(_dir).GetFootprint("resistor"));
    }

    [Fact]
    public void Example_board_pins_all_exist_in_the_library()
    {
        // Reads the bundled arduino.json example and builds every "componentId.pinId" key that its
        // parts' footprints define. Each end of each trace must be one of those keys.
        var data = System.Text.Json.JsonSerializer.Deserialize<ProjectData>(ExampleProjects.LoadExampleJson("arduino.json")!)!;
        var factory = new FootprintFactory();
        var pinKeys = data.Components
            .SelectMany(c => factory.GetFootprint(c.FootprintId)!.Pins.Select(p => $"{c.Id}.{p.Id}"))
            .ToHashSet();

        Assert.Equal((9, 17), (data.Components.Count, data.Traces.Count));
        Assert.All(data.Traces, t => Assert.Contains(t.FromPinId, pinKeys));
        Assert.All(data.Traces, t => Assert.Contains(t.ToPinId, pinKeys));
    }

    [Fact]
    public void Outline_parser_sizes_in_mm_and_moves_path_to_origin()
    {
        // 80 user units span 40 mm, so every relative step is halved exactly once.
        const string svg = """<svg xmlns="http://www.w3.org/2000/svg" width="40mm" height="20mm" viewBox="0 0 80 40"><path d="m10 10 h60 v20 h-60 z"/></svg>""";

        var result = new BoardOutlineParser().Parse(svg);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(30f, result.WidthMm, 3);
        Assert.Equal(10f, result.HeightMm, 3);
        // The path begins at (10, 10) in user units. Once its bounds are moved to the origin, it
        // begins with M0.
        Assert.StartsWith("M0", result.NormalizedSvgPath!.Replace(" ", ""));
    }

    [Fact]
    public void Outline_parser_bounds_circles_follows_relative_quadratic_curves_and_reads_negative_exponents()
    {
        var parser = new BoardOutlineParser();

        // A circle is written as two half arcs, so its top and bottom lie between the arc ends.
        var circle = parser.Parse("""<svg xmlns="http://www.w3.org/2000/svg"><circle cx="5" cy="5" r="2"/></svg>""");
        // A radius of 2 gives a 4 by 4 box. The leftmost point (3, 5), less the box corner (3, 3),
        // gives the "M 0 2" start.
        Assert.Equal((4f, 4f), (circle.WidthMm, circle.HeightMm));
        Assert.StartsWith("M 0 2 A", circle.NormalizedSvgPath);

        // Relative q and t steps move on from the current point, and the lines after them too.
        var curves = parser.Parse("""<svg xmlns="http://www.w3.org/2000/svg"><path d="M10 20 q5 -5 10 0 t10 0 v-10 h-20 z"/></svg>""");
        // Traced: q ends at (20, 20) with its control at (15, 15), t ends at (30, 20), v-10
        // reaches y 10 and h-20 reaches x 10. That spans x 10..30 and y 10..20, so 20 by 10.
        // Subtracting (10, 10) gives the absolute path asserted.
        Assert.Equal((20f, 10f), (curves.WidthMm, curves.HeightMm));
        Assert.Equal("M 0 10 Q 5 5 10 10 T 20 10 V 0 H 0 Z", curves.NormalizedSvgPath);

        // 5e-1 is one number, not "5e" and "-1".
        var exponent = parser.Parse("""<svg xmlns="http://www.w3.org/2000/svg"><path d="M0 0 H1e1 V5e-1 H0 Z"/></svg>""");
        Assert.Equal((10f, 0.5f), (exponent.WidthMm, exponent.HeightMm));
        // LinearizePath returns polylines. [0][1] is the second point of the first polyline, the
        // end of the L step.
        Assert.Equal(new Vector2(10f, 0.5f), parser.LinearizePath("M0 0 L1e1 5e-1")[0][1]);
    }

    [Fact]
    public void Outline_parser_fails_without_a_path()
    {
        var result = new BoardOutlineParser().Parse("""<svg xmlns="http://www.w3.org/2000/svg" width="10mm" height="10mm"></svg>""");

        Assert.False(result.Success);
        Assert.Null(result.NormalizedSvgPath);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
    }

    [Fact]
    public void Sampled_bezier_starts_and_ends_on_its_pins_and_bends_like_the_canvas()
    {
        var start = new Vector2(0, 0);
        var end = new Vector2(20, 5);
        // There are 31 samples, so index 15 is t = 0.5 exactly.
        Span<Vector2> points = stackalloc Vector2[31];

        new BezierCurveService().SampleCurve(start, end, new Trace { Id = "T", FromPinId = "a", ToPinId = "b" }, points);

        Assert.Equal(start, points[0]);
        Assert.Equal(end, points[^1]);
        // Controls (9,0) and (11,5): the midpoint is (10, 2.5) and the curve leaves the pin horizontally.
        Assert.Equal(10f, points[15].X, 3);
        Assert.Equal(2.5f, points[15].Y, 3);
        // At t = 1/30: y = 3(1−t)t²·5 + t³·5 ≈ 0.016, which is below 0.05 because the first
        // control lies on the pin's line.
        Assert.True(points[1].Y < 0.05f);
    }

    [Fact]
    public void Numeric_stepper_keeps_the_decimal_places_of_the_input()
    {
        // "2.50" has two decimals, so 2.5 + 0.1 prints as "2.60". An empty field starts from zero
        // and gives "0.5".
        Assert.Equal("2.60", NumericPropertyStepper.StepString("2.50", 0.1, increase: true));
        Assert.Equal("0.5", NumericPropertyStepper.StepString("", 0.5, increase: true));
    }
}
