using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Host;
using ZenteVia.MAUI;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// The main window of a started program, used as the platform delivers a user's input: pointer
/// and tap gestures on PCBCanvasView's input overlay and wheel touches on its canvas, given at
/// board points and turned into canvas points through the current view.
/// </summary>
internal sealed class BoardCanvasInput : IDisposable
{
    private readonly EditorSession _editor = new();

    public BoardCanvasInput()
    {
        Page = Assert.IsType<MainPage>(MauiHost.ShownPage(Host.Windows[0]));
        View = Page.FindByName<PCBCanvasView>("CanvasView");
    }

    public MauiHost Host => _editor.Host;
    public MainPage Page { get; }
    public PCBCanvasView View { get; }
    public MainViewModel Main => _editor.Main;
    public PCBCanvasViewModel Canvas => _editor.Canvas;

    public void Dispose() => _editor.Dispose();

    public Vector2 ToScreen(Vector2 world) =>
        world * Main.Viewport.Scale + new Vector2(Main.Viewport.X, Main.Viewport.Y);

    public void Press(Vector2 world) => SendPointer("SendPointerPressed", ToScreen(world));
    public void Move(Vector2 world) => SendPointer("SendPointerMoved", ToScreen(world));
    public void Release(Vector2 world) => SendPointer("SendPointerReleased", ToScreen(world));

    /// <summary>A click: press, release and the tap the platform reports after them.</summary>
    public void Click(Vector2 world)
    {
        Press(world);
        Release(world);
        SendTap(1, world);
    }

    public void DoubleTap(Vector2 world) => SendTap(2, world);

    /// <summary>
    /// Presses on the first point, moves through the middle and releases on the last; the canvas
    /// points are those of the view at the press, as a hand moving the mouse gives them.
    /// </summary>
    public void Drag(Vector2 from, Vector2 to)
    {
        var (start, end) = (ToScreen(from), ToScreen(to));
        SendPointer("SendPointerPressed", start);
        SendPointer("SendPointerMoved", (start + end) / 2f);
        SendPointer("SendPointerMoved", end);
        SendPointer("SendPointerReleased", end);
    }

    /// <summary>Turns the mouse wheel over a canvas point (device-independent units).</summary>
    public void Wheel(Vector2 screen, int delta)
    {
        var canvas = View.CanvasView;
        var pixels = canvas.CanvasSize.Width / (float)canvas.Width;
        ((ISKCanvasViewController)canvas).OnTouch(new SKTouchEventArgs(1, SKTouchAction.WheelChanged, SKMouseButton.Middle,
            SKTouchDeviceType.Mouse, new SKPoint(screen.X * pixels, screen.Y * pixels), false, delta));
    }

    /// <summary>The canvas as the host writes it for the screen.</summary>
    public SKBitmap Screen()
    {
        View.CanvasView.InvalidateSurface();
        var file = Host.WriteScreens(_editor.Folder).Single(f => f.Contains("MainPage"));
        return SKBitmap.Decode(file);
    }

    public PCBComponent Part(string name) => Main.Components.Single(c => c.Name == name);

    public Vector2 PinAt(string partName, string pinId) =>
        Main.GetPin($"{Part(partName).Id}.{pinId}")!.GlobalPos!.Value;

    /// <summary>Picks the footprint in the sidebar and clicks the board where it goes.</summary>
    public PCBComponent Place(string footprintId, Vector2 at)
    {
        Main.SidebarViewModel!.SelectFootprintCommand.Execute(footprintId);
        Click(at);
        return Main.Components[^1];
    }

    private void SendPointer(string method, Vector2 screen)
    {
        var recognizer = View.InputOverlay.GestureRecognizers.OfType<PointerGestureRecognizer>().Single();
        typeof(PointerGestureRecognizer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(recognizer, [View.InputOverlay, At(screen), null, ButtonsMask.Primary]);
    }

    private void SendTap(int taps, Vector2 world)
    {
        var recognizer = View.InputOverlay.GestureRecognizers.OfType<TapGestureRecognizer>().Single(t => t.NumberOfTapsRequired == taps);
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
            .Invoke(recognizer, [View.InputOverlay, At(ToScreen(world))]);
    }

    /// <summary>The position the gesture reports on the input overlay, which covers the canvas.</summary>
    private static Func<IElement?, Point?> At(Vector2 screen) => _ => new Point(screen.X, screen.Y);
}
