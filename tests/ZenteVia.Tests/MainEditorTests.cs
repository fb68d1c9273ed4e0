using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using SkiaSharp;
using ZenteVia.Application.Services;
using ZenteVia.Components;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Host;
using ZenteVia.Infrastructure.Export;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Rendering;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

[Collection(StartedProgramCollection.Name)]
public sealed class MainEditorTests : IDisposable
{
    private readonly EditorSession _editor = new();

    public void Dispose() => _editor.Dispose();

    private MainViewModel Main => _editor.Main;
    private PCBCanvasViewModel Canvas => _editor.Canvas;

    /// <summary>Chooses the footprint in the library and clicks the canvas at the point.</summary>
    private PCBComponent Place(string footprintId, float x, float y)
    {
        _editor.Sidebar.SelectFootprintCommand.Execute(footprintId);
        Canvas.HandlePointerDown(new Vector2(x, y));
        Canvas.HandlePointerUp(new Vector2(x, y));
        return Main.Components[^1];
    }

    private Vector2 PinAt(string componentName, string pinId) =>
        Main.GetPin($"{Main.Components.Single(c => c.Name == componentName).Id}.{pinId}")!.GlobalPos!.Value;

    /// <summary>Presses on the first point, drags through the middle and releases on the last.</summary>
    private void Drag(Vector2 from, Vector2 to)
    {
        Canvas.HandlePointerDown(from);
        Canvas.HandlePointerMove((from + to) / 2f);
        Canvas.HandlePointerMove(to);
        Canvas.HandlePointerUp(to);
    }

    /// <summary>Places R1 and R2 and drags a trace from pin 2 of R1 to pin 1 of R2.</summary>
    private void WireTwoResistors(float r2Y = 20f)
    {
        Place("resistor", 10f, 10f);
        Place("resistor", 30f, r2Y);
        Drag(PinAt("R1", "2"), PinAt("R2", "1"));
    }

    [Fact]
    public void Placing_from_the_library_snaps_pin_one_to_the_grid_and_numbers_the_parts()
    {
        var r1 = Place("resistor", 10.3f, 7.9f);
        var r2 = Place("resistor", 30f, 20f);

        Assert.Equal(["R1", "R2"], Main.Components.Select(c => c.Name));
        var pin1 = PinAt("R1", "1");
        Assert.Equal(0f, MathF.IEEERemainder(pin1.X, 2.54f), 3);
        Assert.Equal(0f, MathF.IEEERemainder(pin1.Y, 2.54f), 3);
        Assert.True(Vector2.Distance(r1.Position, new Vector2(10.3f, 7.9f)) < 2.54f);
        Assert.False(Main.IsPlacingComponent);
        Assert.Equal([r2.Id], Main.SelectedIds);
    }

    [Fact]
    public void Dragging_from_one_pin_to_another_routes_a_trace()
    {
        WireTwoResistors();

        var trace = Assert.Single(Main.Traces);
        Assert.Equal($"{Main.Components[0].Id}.2", trace.FromPinId);
        Assert.Equal($"{Main.Components[1].Id}.1", trace.ToPinId);
        Assert.Equal([trace.Id], Main.SelectedIds);
        Assert.False(Main.IsRouting);
    }

    [Fact]
    public void Releasing_a_route_away_from_any_pin_adds_no_trace()
    {
        Place("resistor", 10f, 10f);

        Drag(PinAt("R1", "2"), new Vector2(40f, 40f));

        Assert.Empty(Main.Traces);
        Assert.Null(Main.RoutingPreview);
    }

    [Fact]
    public void Deleting_a_part_removes_the_traces_on_its_pins()
    {
        WireTwoResistors();

        Canvas.HandleTap(Main.Components[0].Position);
        _editor.Toolbar.DeleteCommand.Execute(null);

        Assert.Equal(["R2"], Main.Components.Select(c => c.Name));
        Assert.Empty(Main.Traces);
        Assert.Empty(Main.SelectedIds);
    }

    [Fact]
    public void Deleting_the_junction_of_a_split_trace_joins_the_halves_again()
    {
        WireTwoResistors(r2Y: 10f);
        var middle = (PinAt("R1", "2") + PinAt("R2", "1")) / 2f;
        Canvas.HandleTap(new Vector2(20f, 30f));

        Drag(middle, middle + new Vector2(0f, 3f));
        Assert.Equal(2, Main.Traces.Count);
        var junction = Assert.Single(Main.Components, c => c.IsJunction());
        Assert.Equal([junction.Id], Main.SelectedIds);

        _editor.Toolbar.DeleteCommand.Execute(null);

        var trace = Assert.Single(Main.Traces);
        Assert.Equal(($"{Main.Components[0].Id}.2", $"{Main.Components[1].Id}.1"), (trace.FromPinId, trace.ToPinId));
        Assert.DoesNotContain(Main.Components, c => c.IsJunction());
    }

    private string Board() => string.Join(" ", Main.Components.Select(c => $"{c.Name}@{c.Position}")
        .Concat(Main.Traces.Select(t => $"{t.FromPinId}-{t.ToPinId}")));

    [Fact]
    public void Undo_and_redo_restore_each_step()
    {
        var states = new List<string> { Board() };
        Place("resistor", 10f, 10f);
        states.Add(Board());
        Place("resistor", 30f, 20f);
        states.Add(Board());
        Drag(PinAt("R1", "2"), PinAt("R2", "1"));
        states.Add(Board());
        Canvas.HandleTap(Main.Components[0].Position);
        _editor.Toolbar.DeleteCommand.Execute(null);
        states.Add(Board());

        for (var i = states.Count - 2; i >= 0; i--)
        {
            _editor.Toolbar.UndoCommand.Execute(null);
            Assert.Equal(states[i], Board());
        }
        Assert.False(_editor.Toolbar.CanUndo);

        for (var i = 1; i < states.Count; i++)
        {
            _editor.Toolbar.RedoCommand.Execute(null);
            Assert.Equal(states[i], Board());
        }
        Assert.False(_editor.Toolbar.CanRedo);
    }

    [Fact]
    public async Task Drc_on_the_example_board_reports_its_messages()
    {
        await ((IAsyncRelayCommand)_editor.Sidebar.LoadExampleCommand).ExecuteAsync(null);
        Assert.Equal(9, Main.Components.Count);
        Assert.Equal(17, Main.Traces.Count);

        await ((IAsyncRelayCommand)Main.RunDrcCommand).ExecuteAsync(null);

        Assert.NotEmpty(Main.DrcMessages);
        Assert.Equal(Main.DrcMessages, _editor.Inspector.DrcErrorItems.Select(e => e.Message));
    }

    [Fact]
    public async Task Focusing_a_drc_message_centres_the_view_on_its_marker()
    {
        await ((IAsyncRelayCommand)_editor.Sidebar.LoadExampleCommand).ExecuteAsync(null);
        Canvas.UpdateCanvasSize(800, 600);
        await ((IAsyncRelayCommand)Main.RunDrcCommand).ExecuteAsync(null);
        var last = Main.ViolationMarkers.Count - 1;

        _editor.Inspector.FocusDrcErrorCommand.Execute(last);

        var marker = Main.ViolationMarkers[last];
        Assert.Equal(last, Main.ActiveViolationIndex);
        Assert.Equal(400f, marker.X * Main.Viewport.Scale + Main.Viewport.X, 2);
        Assert.Equal(300f, marker.Y * Main.Viewport.Scale + Main.Viewport.Y, 2);
    }

    [Fact]
    public async Task Renderer_draws_the_parts_of_the_example_board()
    {
        await ((IAsyncRelayCommand)_editor.Sidebar.LoadExampleCommand).ExecuteAsync(null);
        Canvas.UpdateCanvasSize(800, 600);
        var info = new SKImageInfo(800, 600);
        using var surface = SKSurface.Create(info);
        using var renderer = new PCBCanvasRenderer();

        renderer.Render(surface.Canvas, info, 800, Canvas);

        using var image = surface.Snapshot();
        using var pixels = image.PeekPixels();
        var viewport = Main.Viewport;
        foreach (var part in Main.Components)
        {
            var screen = part.Position * viewport.Scale + new Vector2(viewport.X, viewport.Y);
            var drawn = Enumerable.Range(-4, 9).SelectMany(dx => Enumerable.Range(-4, 9).Select(dy => (dx, dy)))
                .Any(d => pixels.GetPixelColor((int)screen.X + d.dx, (int)screen.Y + d.dy) != SkiaPalette.Background);
            Assert.True(drawn, $"{part.Name} not drawn");
        }
    }
}

/// <summary>
/// The main editor's view models as the started program joins them: the host starts ZenteVia
/// through MauiProgram and App, and the main view model brings its children.
/// </summary>
internal sealed class EditorSession : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "zv_editor_" + Guid.NewGuid().ToString("N"));
    private readonly MauiHost _host;

    public EditorSession()
    {
        _host = MauiHost.Start(_folder);
        Main = (MainViewModel)MauiHost.ShownPage(_host.Windows[0])!.BindingContext;
        Sidebar = Main.SidebarViewModel!;
        Inspector = Main.InspectorViewModel!;
        Canvas = Main.CanvasViewModel!;
        Toolbar = Main.ToolbarViewModel!;
    }

    public MauiHost Host => _host;
    public string Folder => _folder;
    public MainViewModel Main { get; }
    public SidebarViewModel Sidebar { get; }
    public InspectorViewModel Inspector { get; }
    public PCBCanvasViewModel Canvas { get; }
    public ToolbarViewModel Toolbar { get; }

    public void Dispose()
    {
        StartedProgramCollection.Stop(_host);
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }
}
