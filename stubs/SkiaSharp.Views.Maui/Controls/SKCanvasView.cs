// Stand-in for SkiaSharp.Views.Maui.Controls.SKCanvasView (see README "Stand-ins (stubs/)"). There is no platform
// view behind it: InvalidateSurface paints at once into an off-screen SKSurface of the view's size and keeps that
// frame (LastFrame), which the host writes out as the screen. The platform's input reaches Touch through
// ISKCanvasViewController.OnTouch, as the platform handler of the real view does.
using Microsoft.Maui.Controls;

namespace SkiaSharp.Views.Maui.Controls;

public interface ISKCanvasViewController : IViewController
{
    void OnTouch(SKTouchEventArgs e);
}

public class SKCanvasView : View, ISKCanvasViewController
{
    public static readonly BindableProperty EnableTouchEventsProperty =
        BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

    public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

    public event EventHandler<SKTouchEventArgs>? Touch;

    public bool EnableTouchEvents
    {
        get => (bool)GetValue(EnableTouchEventsProperty);
        set => SetValue(EnableTouchEventsProperty, value);
    }

    /// <summary>Pixel size of the last painted surface (the view's size; the stand-in paints at one pixel per unit).</summary>
    public SKSize CanvasSize { get; private set; }

    /// <summary>The frame painted by the last InvalidateSurface, or null while the view has no size.</summary>
    public SKImage? LastFrame { get; private set; }

    public void InvalidateSurface()
    {
        var width = (int)Math.Round(Width);
        var height = (int)Math.Round(Height);
        if (width <= 0 || height <= 0)
        {
            return;
        }

        var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        CanvasSize = new SKSize(width, height);
        OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        var frame = surface.Snapshot();
        LastFrame?.Dispose();
        LastFrame = frame;
    }

    protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

    protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        InvalidateSurface();
    }

    void ISKCanvasViewController.OnTouch(SKTouchEventArgs e)
    {
        if (EnableTouchEvents)
        {
            OnTouch(e);
        }
    }
}
