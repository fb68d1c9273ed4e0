using ZenteVia.Application.Services;
using ZenteVia.Components;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Tests;

public sealed class CoreSlipRulesTests
{
    private static PCBComponent Junction(string id, float x, float y) =>
        new() { Id = id, FootprintId = "junction", Name = id, Position = new Vector2(x, y) };

    [Fact]
    public void Drc_measures_trace_clearance_between_both_copper_edges()
    {
        // T1 runs straight along y = 0; T2 sags from y = 6.5 to a low point 0.5 mm above it. Both
        // are 0.4 mm wide, so only about 0.1 mm of the 0.2 mm clearance is left between the edges.
        var parts = new[] { Junction("J1", 0, 0), Junction("J2", 20, 0), Junction("J3", 0, 6.5f), Junction("J4", 20, 6.5f) };
        var traces = new[]
        {
            new Trace { Id = "T1", FromPinId = "J1.J", ToPinId = "J2.J", Width = 0.4f, C1Offset = Vector2.Zero, C2Offset = Vector2.Zero },
            new Trace { Id = "T2", FromPinId = "J3.J", ToPinId = "J4.J", Width = 0.4f, C1Offset = new Vector2(0, -8), C2Offset = new Vector2(0, -8) },
        };

        var result = new DesignRuleCheckService(new CollisionDetectionService(), new BezierCurveService(), new FootprintFactory())
            .RunCheck(parts, traces);

        var violation = Assert.Single(result.Violations);
        Assert.Equal(["T1", "T2"], violation.InvolvedComponentIds);
    }

    [Fact]
    public void Outline_parser_scales_relative_path_steps_once()
    {
        // 80 user units span 40 mm, so every relative step is halved exactly once.
        const string svg = """<svg xmlns="http://www.w3.org/2000/svg" width="40mm" height="20mm" viewBox="0 0 80 40"><path d="m10 10 h60 v20 h-60 z"/></svg>""";

        var result = new BoardOutlineParser().Parse(svg);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal((30f, 10f), (result.WidthMm, result.HeightMm));
    }

    [Fact]
    public void Numeric_stepper_keeps_the_decimal_places_of_the_input()
    {
        Assert.Equal("2.60", NumericPropertyStepper.StepString("2.50", 0.1, increase: true));
        Assert.Equal("0.5", NumericPropertyStepper.StepString("", 0.5, increase: true));
    }
}
