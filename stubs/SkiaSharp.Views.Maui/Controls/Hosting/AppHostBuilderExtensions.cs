// Stand-in for SkiaSharp.Views.Maui.Controls.Hosting (see README "Stand-ins (stubs/)"). The real call maps SKCanvasView
// to a platform view; the stand-in's view paints off screen by itself, so there is no handler to add.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
}
