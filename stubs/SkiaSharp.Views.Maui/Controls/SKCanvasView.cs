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
    public static readonly BindableProperty IgnorePixelScalingProperty =
        BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false,
            propertyChanged: (bindable, _, _) => ((SKCanvasView)bindable).InvalidateSurface());

    public static readonly BindableProperty EnableTouchEventsProperty =
        BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

    public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

    public event EventHandler<SKTouchEventArgs>? Touch;

    public bool IgnorePixelScaling
    {
        get => (bool)GetValue(IgnorePixelScalingProperty);
        set => SetValue(IgnorePixelScalingProperty, value);
    }

    public bool EnableTouchEvents
    {
        get => (bool)GetValue(EnableTouchEventsProperty);
        set => SetValue(EnableTouchEventsProperty, value);
    }

    /// <summary>Pixel size of the last painted surface (the view's size times the display density).</summary>
    public SKSize CanvasSize { get; private set; }

    /// <summary>The frame painted by the last InvalidateSurface, or null while the view has no size.</summary>
    public SKImage? LastFrame { get; private set; }

    /// <summary>Display density the view paints at (pixels per device-independent unit).</summary>
    public float Density { get; set; } = 1f;

    public void InvalidateSurface()
    {
        var scale = IgnorePixelScaling ? 1f : Density;
        var width = (int)Math.Round(Width * scale);
        var height = (int)Math.Round(Height * scale);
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
