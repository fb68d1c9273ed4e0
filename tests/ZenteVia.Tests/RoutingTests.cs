using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// Routing in the started program through the board canvas's pointer input: traces between pins,
/// splits into junctions and the Bézier handles.
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class RoutingTests : IDisposable
{
    private readonly BoardCanvasInput _board = new();
    /// <summary>
    /// Used only for the curve geometry: points on a trace and the positions of its handles.
    /// </summary>
    private readonly PCBHitTestService _curves = new();

    public RoutingTests()
    {
        // Placed in this order, the tests address them as R1 and R2.
        _board.Place("resistor", new Vector2(10f, 10f));
        _board.Place("resistor", new Vector2(30f, 25f));
    }

    public void Dispose() => _board.Dispose();

    private MainViewModel Main => _board.Main;

    private Vector2 PointOn(Trace trace, float t) =>
        _curves.GetPointOnBezier(t, Main.GetPin(trace.FromPinId)!.GlobalPos!.Value, Main.GetPin(trace.ToPinId)!.GlobalPos!.Value, trace);

    /// <summary>Drags a trace from pin 2 of R1 to pin 1 of R2.</summary>
    private Trace RouteThenTrace()
    {
        _board.Drag(_board.PinAt("R1", "2"), _board.PinAt("R2", "1"));
        // No trace exists before the drag, so the routed one is first.
        return Main.Traces[0];
    }

    [Fact]
    public void Dragging_from_pin_to_pin_routes_a_selected_trace_and_shift_keeps_it_straight()
    {
        _board.Drag(_board.PinAt("R1", "2"), _board.PinAt("R2", "1"));

        var trace = Assert.Single(Main.Traces);
        // A pin id is the part's Id, a dot and the pin name.
        Assert.Equal(($"{_board.Part("R1").Id}.2", $"{_board.Part("R2").Id}.1"), (trace.FromPinId, trace.ToPinId));
        Assert.Equal([trace.Id], Main.SelectedIds);
        // A freshly routed trace has no handle offsets (null). With Shift held, both offsets are
        // zero instead.
        Assert.Null(trace.C1Offset);
        Assert.Null(Main.RoutingPreview);

        // Shift comes with the pointer events from the platform's input; the canvas view model takes it.
        var canvas = _board.Canvas;
        canvas.IsShiftDown = true;
        canvas.HandlePointerDown(_board.PinAt("R1", "1"));
        // A move between down and up, as a real drag delivers.
        canvas.HandlePointerMove(_board.PinAt("R2", "2") / 2f);
        canvas.HandlePointerMove(_board.PinAt("R2", "2"));
        canvas.HandlePointerUp(_board.PinAt("R2", "2"));
        // Reset so that later input in this test is not straightened.
        canvas.IsShiftDown = false;

        var straight = Main.Traces[^1];
        Assert.Equal((Vector2.Zero, Vector2.Zero), (straight.C1Offset, straight.C2Offset));
        Assert.Equal([straight.Id], Main.SelectedIds);
    }

    [Fact]
    public void Releasing_a_route_away_from_any_pin_adds_no_trace()
    {
        // (40, 40) lies away from every pin of both resistors.
        _board.Drag(_board.PinAt("R1", "2"), new Vector2(40f, 40f));

        Assert.Empty(Main.Traces);
        Assert.Null(Main.RoutingPreview);
    }

    [Fact]
    public void Dragging_a_trace_splits_it_at_a_new_junction_that_follows_the_pointer()
    {
        // The middle of the curve, t = 0.5, lies on the trace body away from both pins.
        var original = PointOn(RouteThenTrace(), 0.5f);

        _board.Drag(original, original + new Vector2(3f, -4f));

        var junction = Assert.Single(Main.Components, c => c.IsJunction());
        // The junction only needs to lie within 1.27 of where the pointer was released.
        Assert.True(Vector2.Distance(original + new Vector2(3f, -4f), junction.Position) < 1.27f);
        Assert.Equal([junction.Id], Main.SelectedIds);
        var pin = $"{junction.Id}.J";
        // The split keeps the direction: R1.2 to the junction, then the junction to R2.1.
        Assert.Equal([($"{_board.Part("R1").Id}.2", pin), (pin, $"{_board.Part("R2").Id}.1")],
            Main.Traces.Select(t => (t.FromPinId, t.ToPinId)));
    }

    [Fact]
    public void Clicking_a_junction_selects_the_junction_not_its_traces()
    {
        var point = PointOn(RouteThenTrace(), 0.5f);
        _board.Drag(point, point + new Vector2(3f, -4f));
        var junction = Assert.Single(Main.Components, c => c.IsJunction());
        // Clicking empty board first clears the selection, so the selection afterwards comes from
        // the junction click alone.
        _board.Click(new Vector2(0f, 0f));

        _board.Click(junction.Position);

        Assert.Equal([junction.Id], Main.SelectedIds);
    }

    [Fact]
    public void Dragging_a_selected_trace_handle_bends_the_trace()
    {
        var trace = RouteThenTrace();
        var start = Main.GetPin(trace.FromPinId)!.GlobalPos!.Value;
        // controlStart is the handle at the From pin. It is dragged to 6 units below that pin.
        var handle = _curves.GetBezierControlPoints(start, Main.GetPin(trace.ToPinId)!.GlobalPos!.Value, trace).controlStart;

        _board.Drag(handle, start + new Vector2(0f, 6f));

        var bent = Assert.Single(Main.Traces);
        // C1Offset is stored relative to the From pin, so it reads (0, 6). The To end's offset
        // stays unset.
        Assert.True(Vector2.Distance(new Vector2(0f, 6f), bent.C1Offset!.Value) < 0.01f, $"{bent.C1Offset}");
        Assert.Null(bent.C2Offset);
    }

    /// <summary>
    /// The handle of the trace ending at the junction is dragged to (-4, -3) from it; the other
    /// trace's handle there follows as the junction type says.
    /// </summary>
    [Theory]
    [InlineData("smooth", 4f, 3f)]
    [InlineData("linear", 0.8f, 0.6f)]
    [InlineData("independent", float.NaN, float.NaN)]
    public void A_junction_couples_the_neighbouring_handle_as_its_type_says(string type, float x, float y)
    {
        var middle = PointOn(RouteThenTrace(), 0.5f);
        // Dragging the middle by 2 units creates the junction.
        _board.Drag(middle, middle + new Vector2(0f, 2f));
        var junction = Assert.Single(Main.Components, c => c.IsJunction());
        Main.InspectorViewModel!.SetJunctionTypeCommand.Execute(type);
        var pin = $"{junction.Id}.J";
        var incoming = Main.Traces.Single(t => t.ToPinId == pin);
        var outgoing = Main.Traces.Single(t => t.FromPinId == pin);
        var at = Main.GetPin(pin)!.GlobalPos!.Value;
        // Selecting the incoming trace makes its handles draggable.
        Main.SelectItemCommand.Execute(incoming.Id);
        // The neighbour's handle is one unit long before the drag.
        Main.ReplaceTrace(outgoing, outgoing = outgoing with { C1Offset = new Vector2(1f, 0f) });

        // The incoming trace's end handle sits at the junction plus its C2Offset.
        _board.Drag(at + incoming.C2Offset!.Value, at + new Vector2(-4f, -3f));

        var followed = Main.Traces.Single(t => t.FromPinId == pin).C1Offset!.Value;
        // (-4, -3) has length 5. Smooth mirrors it at the same length, giving (4, 3). Linear keeps
        // the neighbour's length of 1 but points it the opposite way, giving (0.8, 0.6). NaN marks
        // independent, where the neighbour keeps its (1, 0).
        var expected = float.IsNaN(x) ? outgoing.C1Offset!.Value : new Vector2(x, y);
        Assert.True(Vector2.Distance(expected, followed) < 0.01f, $"{type}: {followed}");
        // The dragged handle itself lands where the pointer was released.
        Assert.True(Vector2.Distance(new Vector2(-4f, -3f), Main.Traces.Single(t => t.ToPinId == pin).C2Offset!.Value) < 0.01f);
    }

    [Fact]
    public void Hovering_a_pin_shows_its_part_and_name()
    {
        _board.Move(_board.PinAt("R2", "2"));

        Assert.True(_board.Canvas.ShowPinTooltip);
        Assert.Equal(("R2", "2"), (_board.Canvas.HoveredComponentName, _board.Canvas.HoveredPinName));
        Assert.True(_board.View.PinTooltip.IsVisible);

        // (45, 45) is away from every pin.
        _board.Move(new Vector2(45f, 45f));
        Assert.False(_board.View.PinTooltip.IsVisible);
    }

    [Fact]
    public void Hovering_one_of_two_same_named_pins_numbers_it()
    {
        var nano = _board.Place("arduino_nano", new Vector2(70f, 30f));

        // The footprint lists GND_2 before GND; both are named GND.
        _board.Move(_board.PinAt(nano.Name, "GND"));
        // The number follows the order of same-named pins in the footprint, not the pin's own id,
        // so GND, listed second, is #2.
        Assert.Equal("GND #2", _board.Canvas.HoveredPinName);
        _board.Move(_board.PinAt(nano.Name, "GND_2"));
        Assert.Equal("GND #1", _board.Canvas.HoveredPinName);
    }

    [Fact]
    public void Canvas_png_draws_the_trace_along_its_curve()
    {
        var trace = RouteThenTrace();
        // Cleared so that no selection or handle drawing marks pixels off the curve.
        Main.ClearSelectionCommand.Execute(null);
        Main.ToolbarViewModel!.ToggleGridCommand.Execute(null);

        using var screen = _board.Screen();

        bool Drawn(Vector2 world)
        {
            var p = _board.ToScreen(world);
            // Any colour other than the exact background counts as drawn.
            return screen.GetPixel((int)MathF.Round(p.X), (int)MathF.Round(p.Y)) != SkiaPalette.Background;
        }

        var (from, to) = (Main.GetPin(trace.FromPinId)!.GlobalPos!.Value, Main.GetPin(trace.ToPinId)!.GlobalPos!.Value);
        // Samples are taken only between the ends, away from the pins drawn there.
        Assert.All(new[] { 0.2f, 0.35f, 0.5f, 0.65f, 0.8f }, t => Assert.True(Drawn(PointOn(trace, t)), $"curve at {t}"));
        // The straight line between the pins lies away from the curve there.
        Assert.False(Drawn(from + (to - from) * 0.25f));
        Assert.False(Drawn(from + (to - from) * 0.75f));
    }
}
