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

    [Fact]
    public void Releasing_a_route_away_from_any_pin_adds_no_trace()
    {
        Place("resistor", 10f, 10f);

        Drag(PinAt("R1", "2"), new Vector2(40f, 40f));

        Assert.Empty(Main.Traces);
        Assert.Null(Main.RoutingPreview);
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
