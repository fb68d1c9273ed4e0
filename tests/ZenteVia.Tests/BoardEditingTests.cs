using Microsoft.Maui.Controls;
using SkiaSharp;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// Editing the board in the started program: the sidebar's library, the canvas's pointer input,
/// the toolbar's commands and the main page's keys.
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class BoardEditingTests : IDisposable
{
    /// <summary>
    /// Default grid step the tests expect; 1.27 below is half of it.
    /// </summary>
    private const float Grid = 2.54f;
    /// <summary>
    /// Windows virtual-key codes, as the page's key handler receives them.
    /// </summary>
    private const int KeyA = 0x41, KeyD = 0x44, KeyR = 0x52, KeyY = 0x59, KeyZ = 0x5A, KeyDelete = 0x2E, KeyEscape = 0x1B;

    private readonly BoardCanvasInput _board = new();

    public void Dispose() => _board.Dispose();

    private MainViewModel Main => _board.Main;
    private ToolbarViewModel Toolbar => Main.ToolbarViewModel!;

    private static void AssertOnGrid(Vector2 point, float grid = Grid)
    {
        // IEEERemainder gives a value between -grid/2 and grid/2, so 5.0799 yields about -0.0001
        // instead of about 2.54, and float error on either side of a grid line passes.
        Assert.Equal(0f, MathF.IEEERemainder(point.X, grid), 3);
        Assert.Equal(0f, MathF.IEEERemainder(point.Y, grid), 3);
    }

    private static void AssertNear(Vector2 expected, Vector2 actual) =>
        Assert.True(Vector2.Distance(expected, actual) < 0.001f, $"expected {expected}, got {actual}");

    private string[] SelectedNames() =>
        Main.Components.Where(c => Main.SelectedIds.Contains(c.Id)).Select(c => c.Name).Order().ToArray();

    [Fact]
    public void Library_shows_previews_and_a_picked_footprint_is_placed_on_the_grid_named_by_its_kind()
    {
        // Each library row in the sidebar's groups shows the footprint's preview image.
        var rows = _board.Page.FindByName<VerticalStackLayout>("LibraryGroups").Children.Cast<VerticalStackLayout>()
            .SelectMany(group => ((Layout)group.Children[1]).Children.Cast<Grid>()).ToList();
        // One row for each library item, across all groups.
        Assert.Equal(Main.SidebarViewModel!.LibraryItems.Count, rows.Count);
        Assert.All(rows, row =>
        {
            var preview = Assert.IsType<StreamImageSource>(row.Children.OfType<Image>().Single().Source);
            using var png = preview.Stream(CancellationToken.None).Result;
            // Every preview image is 96 pixels wide.
            Assert.Equal(96, SKBitmap.Decode(png).Width);
        });

        // An off-grid click: the part snaps so pin 1 lies on the grid, with its position within
        // one step of the click.
        _board.Place("resistor", new Vector2(10.3f, 7.9f));
        _board.Place("resistor", new Vector2(30f, 20f));
        var led = _board.Place("led", new Vector2(20f, 35f));

        // Names count per kind: two resistors give R1 and R2, the first LED gives LED1.
        Assert.Equal(["R1", "R2", "LED1"], Main.Components.Select(c => c.Name));
        AssertOnGrid(_board.PinAt("R1", "1"));
        Assert.True(Vector2.Distance(_board.Part("R1").Position, new Vector2(10.3f, 7.9f)) < Grid);
        Assert.False(Main.IsPlacingComponent);
        // Placing ends placement mode and selects only the part just placed.
        Assert.Equal([led.Id], Main.SelectedIds);
    }

    [Fact]
    public void Tap_selects_shift_tap_adds_a_marquee_selects_and_select_all_and_escape_clear()
    {
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));
        var r2 = _board.Place("resistor", new Vector2(30f, 20f));
        _board.Place("led", new Vector2(40f, 40f));

        _board.Click(r1.Position);
        Assert.Equal(["R1"], SelectedNames());
        // The platform reports Shift with the press; the canvas view model takes it from there.
        var canvas = _board.Canvas;
        canvas.IsShiftDown = true;
        canvas.HandlePointerDown(r2.Position);
        canvas.HandlePointerUp(r2.Position);
        canvas.HandleTap(r2.Position);
        canvas.IsShiftDown = false;
        Assert.Equal(["R1", "R2"], SelectedNames());

        // The marquee from (1, 1) to (35, 25) holds R1 at (10, 10) and R2 at (30, 20) but not the
        // LED at (40, 40).
        _board.Drag(new Vector2(1f, 1f), new Vector2(35f, 25f));
        Assert.Equal(["R1", "R2"], SelectedNames());
        // The marquee is gone once the pointer is released.
        Assert.Null(Main.Marquee);

        _board.Page.HandleKey(KeyA, ctrl: true, shift: false);
        Assert.Equal(["LED1", "R1", "R2"], SelectedNames());
        _board.Page.HandleKey(KeyEscape, ctrl: false, shift: false);
        Assert.Empty(Main.SelectedIds);
    }

    [Fact]
    public void Dragging_a_part_moves_it_by_whole_grid_steps()
    {
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));

        // The offset rounds to whole grid steps: 5.3 / 2.54 ≈ 2.09 gives 2 steps, 2.3 / 2.54 ≈
        // 0.91 gives 1.
        _board.Drag(r1.Position, r1.Position + new Vector2(5.3f, 2.3f));

        AssertNear(r1.Position + new Vector2(2 * Grid, Grid), _board.Part("R1").Position);
        AssertOnGrid(_board.PinAt("R1", "1"));
    }

    [Fact]
    public void Toolbar_and_R_key_rotate_the_selection_by_90_degrees()
    {
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));

        Toolbar.RotateSelectedCommand.Execute(null);
        Assert.Equal(90f, _board.Part("R1").Rotation);
        // At 90° the pins stand one above the other, so pin 1 shares the centre's X.
        Assert.Equal(r1.Position.X, _board.PinAt("R1", "1").X, 3);

        _board.Page.HandleKey(KeyR, ctrl: false, shift: false);
        Assert.Equal(180f, _board.Part("R1").Rotation);
        // At 180° pin 1 lies 5.08 (two grid steps) right of the centre, so unrotated it sits that
        // far left.
        Assert.Equal(r1.Position.X + 5.08f, _board.PinAt("R1", "1").X, 3);
    }

    [Fact]
    public void Duplicate_adds_renamed_copies_a_grid_step_away_and_selects_them()
    {
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));
        var r2 = _board.Place("resistor", new Vector2(30f, 20f));
        _board.Page.HandleKey(KeyA, ctrl: true, shift: false);

        _board.Page.HandleKey(KeyD, ctrl: true, shift: false);

        // Copies are numbered after the highest existing name, so R1 and R2 give R3 and R4.
        Assert.Equal(["R3", "R4"], SelectedNames());
        AssertNear(r1.Position + new Vector2(Grid, Grid), _board.Part("R3").Position);
        AssertNear(r2.Position + new Vector2(Grid, Grid), _board.Part("R4").Position);
    }

    [Fact]
    public void Delete_key_removes_the_part_with_its_traces_and_joins_the_traces_of_a_junction()
    {
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));
        _board.Place("resistor", new Vector2(30f, 10f));
        _board.Place("resistor", new Vector2(20f, 30f));
        // These drags start on a pin, so each one draws a trace: R1 pin 2 to R2 pin 1, and R2 pin
        // 2 to R3 pin 2.
        _board.Drag(_board.PinAt("R1", "2"), _board.PinAt("R2", "1"));
        _board.Drag(_board.PinAt("R2", "2"), _board.PinAt("R3", "2"));
        var middle = (_board.PinAt("R1", "2") + _board.PinAt("R2", "1")) / 2f;
        // Dragging the middle of the first trace splits it at a new point, so the test expects
        // three traces: two meeting there, and R2 to R3.
        _board.Drag(middle, middle + new Vector2(0f, 3f));
        Assert.Equal(3, Main.Traces.Count);

        _board.Page.HandleKey(KeyDelete, ctrl: false, shift: false);
        // After Delete, the only trace from R1 runs to R2 pin 1: the two halves are joined into
        // one.
        var joined = Assert.Single(Main.Traces, t => t.FromPinId.StartsWith(r1.Id));
        Assert.Equal($"{_board.Part("R2").Id}.1", joined.ToPinId);

        _board.Click(_board.Part("R3").Position);
        _board.Page.HandleKey(KeyDelete, ctrl: false, shift: false);
        // Deleting R3 also removes its trace to R2, leaving just the joined one.
        Assert.Equal(["R1", "R2"], Main.Components.Select(c => c.Name));
        Assert.Equal([joined], Main.Traces);
    }

    [Fact]
    public void Undo_and_redo_keys_step_back_and_forth_through_each_edit()
    {
        // The board size is in the snapshot, so the corner drag below counts as an edit.
        string Board() => string.Join(" ", Main.Components.Select(c => $"{c.Name}@{c.Position}/{c.Rotation}"))
            + $" {Main.BoardWidth}x{Main.BoardHeight}";
        var states = new List<string> { Board() };
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));
        states.Add(Board());
        _board.Drag(r1.Position, r1.Position + new Vector2(5f, 5f));
        states.Add(Board());
        _board.Page.HandleKey(KeyR, ctrl: false, shift: false);
        states.Add(Board());
        _board.Page.HandleKey(KeyD, ctrl: true, shift: false);
        states.Add(Board());
        _board.Page.HandleKey(KeyDelete, ctrl: false, shift: false);
        states.Add(Board());
        _board.Drag(new Vector2(Main.BoardWidth, Main.BoardHeight), new Vector2(60f, 60f));
        states.Add(Board());

        // Starting one before the last state, each Ctrl+Z must step back exactly one edit, down to
        // the empty board.
        for (var i = states.Count - 2; i >= 0; i--)
        {
            _board.Page.HandleKey(KeyZ, ctrl: true, shift: false);
            Assert.Equal(states[i], Board());
        }
        Assert.False(Toolbar.CanUndo);
        // Ctrl+Y then replays the edits in order up to the last state.
        for (var i = 1; i < states.Count; i++)
        {
            _board.Page.HandleKey(KeyY, ctrl: true, shift: false);
            Assert.Equal(states[i], Board());
        }
        Assert.False(Toolbar.CanRedo);
    }

    [Fact]
    public void Zoom_in_out_fit_and_reset_change_the_view()
    {
        var fitted = Main.Viewport;

        Toolbar.ZoomInCommand.Execute(null);
        // One zoom step is 1.2×; ZoomLevel is ten times the scale.
        Assert.Equal(fitted.Scale * 1.2f, Main.Viewport.Scale, 3);
        Assert.Equal(Main.Viewport.Scale * 10f, Toolbar.ZoomLevel, 3);
        Toolbar.ZoomOutCommand.Execute(null);
        Toolbar.ZoomOutCommand.Execute(null);
        // Two steps out from fitted × 1.2 end one step below fitted.
        Assert.Equal(fitted.Scale / 1.2f, Main.Viewport.Scale, 3);
        Toolbar.ResetZoomCommand.Execute(null);
        // Reset goes to scale 10, which ZoomLevel shows as 100.
        Assert.Equal(10f, Main.Viewport.Scale);
        Toolbar.ZoomToFitCommand.Execute(null);
        Assert.Equal(fitted, Main.Viewport);

        Toolbar.ZoomInCommand.Execute(null);
        // A double tap brings back the fitted view, as Zoom to fit does.
        _board.DoubleTap(new Vector2(-2f, -2f));
        Assert.Equal(fitted, Main.Viewport);
    }

    [Fact]
    public void Wheel_zoom_keeps_the_board_point_under_the_pointer()
    {
        var pointer = new Vector2(300f, 200f);
        // The board point under the pointer: at scale 10 and view X 0, pointer x 300 is board x
        // 30.
        var before = (pointer - new Vector2(Main.Viewport.X, Main.Viewport.Y)) / Main.Viewport.Scale;
        var scale = Main.Viewport.Scale;

        // 120 is one wheel notch, which zooms by 1.1; at scale 11 the view X must become 300 - 330
        // = -30 to keep board x 30 under the pointer.
        _board.Wheel(pointer, 120);

        Assert.Equal(scale * 1.1f, Main.Viewport.Scale, 3);
        Assert.Equal(pointer.X, _board.ToScreen(before).X, 2);
        Assert.Equal(pointer.Y, _board.ToScreen(before).Y, 2);
    }

    [Fact]
    public void Pan_tool_drag_moves_the_view_with_the_pointer()
    {
        var start = Main.Viewport;
        Toolbar.PanToolCommand.Execute(null);
        Assert.Equal(InteractionMode.Pan, Main.InteractionMode);

        // Both points are converted with the starting view, so the pointer moves 4 board units
        // right and 3 up, and the view offset follows by that many units times the scale.
        _board.Drag(new Vector2(10f, 10f), new Vector2(14f, 7f));

        Assert.Equal(start.X + 4f * start.Scale, Main.Viewport.X, 2);
        Assert.Equal(start.Y - 3f * start.Scale, Main.Viewport.Y, 2);
        // With the pan tool, a press on the board places nothing.
        Assert.Empty(Main.Components);
    }

    [Fact]
    public void Grid_can_be_hidden_its_snapping_turned_off_and_its_size_changed()
    {
        Toolbar.ToggleGridCommand.Execute(null);
        Assert.False(_board.Canvas.IsGridVisible);

        Toolbar.ToggleSnapCommand.Execute(null);
        // With snapping off, the part keeps the exact clicked position.
        var free = _board.Place("resistor", new Vector2(10.3f, 7.9f));
        AssertNear(new Vector2(10.3f, 7.9f), free.Position);

        Toolbar.ToggleSnapCommand.Execute(null);
        // A grid size set in the modal must reach the canvas.
        Main.ModalViewModel!.GridSize = 1.27f;
        Assert.Equal(1.27f, _board.Canvas.GridSize);
        _board.Place("resistor", new Vector2(30.3f, 21.5f));
        AssertOnGrid(_board.PinAt("R2", "1"), 1.27f);
        // Off the 2.54 grid, so the pin snapped to the new size and not the default.
        Assert.NotEqual(0f, MathF.IEEERemainder(_board.PinAt("R2", "1").Y, Grid), 3);
    }

    [Fact]
    public void Dragging_the_board_corner_handle_resizes_the_board_on_the_grid()
    {
        // The corner snaps to the nearest step: 70.1 / 2.54 ≈ 27.6 gives 28, and 40.2 / 2.54 ≈
        // 15.8 gives 16.
        _board.Drag(new Vector2(Main.BoardWidth, Main.BoardHeight), new Vector2(70.1f, 40.2f));

        Assert.Equal(28 * Grid, Main.BoardWidth, 3);
        Assert.Equal(16 * Grid, Main.BoardHeight, 3);
    }

    [Fact]
    public void Canvas_png_shows_the_parts_with_their_symbols_pins_and_names()
    {
        var r1 = _board.Place("resistor", new Vector2(10f, 10f));
        var led = _board.Place("led", new Vector2(30f, 30f));
        Main.ClearSelectionCommand.Execute(null);
        // With the grid hidden, grid lines cannot count as drawn pixels.
        Toolbar.ToggleGridCommand.Execute(null);

        using var screen = _board.Screen();

        bool Drawn(Vector2 world, float radius = 0.3f)
        {
            var centre = _board.ToScreen(world);
            // Board radius times scale gives the half-width in pixels, at least 1: 0.3 at scale 10
            // checks a 7×7 square.
            var r = Math.Max(1, (int)(radius * Main.Viewport.Scale));
            for (var dx = -r; dx <= r; dx++)
                for (var dy = -r; dy <= r; dy++)
                    if (screen.GetPixel((int)centre.X + dx, (int)centre.Y + dy) != SkiaPalette.Background) return true;
            return false;
        }

        foreach (var part in new[] { r1, led })
        {
            var footprint = _board.Canvas.GetFootprint(part.FootprintId)!;
            Assert.All(footprint.Pins, pin => Assert.True(Drawn(_board.PinAt(part.Name, pin.Id)), $"{part.Name} pin {pin.Id}"));
        }
        // The resistor's symbol: its body outline and its leads, and its name above the body.
        Assert.True(Drawn(r1.Position + new Vector2(0f, -1.25f), 0.1f));
        Assert.True(Drawn(r1.Position + new Vector2(-4.1f, 0f), 0.1f));
        // Just inside the body edge stays background, so the body is outlined, not filled.
        Assert.False(Drawn(r1.Position + new Vector2(0f, -0.6f), 0.1f));
        Assert.True(Drawn(r1.Position + new Vector2(0f, -2.6f), 0.6f));
        // Well above the name nothing is drawn.
        Assert.False(Drawn(r1.Position + new Vector2(0f, -6f), 0.6f));
    }
}
