using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Host;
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

    [Fact]
    public async Task Renderer_draws_the_parts_of_the_example_board()
    {
        await ((IAsyncRelayCommand)_editor.Sidebar.LoadExampleCommand).ExecuteAsync(null);
        // Must match the 800 x 600 surface, so the viewport maps the parts onto it.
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
            // Any non-background pixel in the 9 x 9 square around a part's centre counts as drawn.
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
    /// <summary>
    /// A fresh folder per session, so sessions never share files.
    /// </summary>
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
        // The host was started on this folder, so it is stopped before the folder goes.
        StartedProgramCollection.Stop(_host);
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }
}
