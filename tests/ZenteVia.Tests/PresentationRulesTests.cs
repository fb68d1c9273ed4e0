using SkiaSharp;

namespace ZenteVia.Tests;

public sealed class PresentationRulesTests
{
    [Fact]
    public void Scratch()
    {
        var info = new SKImageInfo(400, 120);
        using var surface = SKSurface.Create(info);
        var c = surface.Canvas; c.Clear(SKColors.Black);
        using var p = new SKPaint { Color = SKColors.White, IsAntialias = true };
        using var f1 = new SKFont(SKTypeface.Default, 1.2f);
        using var f2 = new SKFont(SKTypeface.Default, 1.2f) { Subpixel = true, LinearMetrics = true };
        using var f3 = new SKFont(SKTypeface.Default, 1.2f) { Hinting = SKFontHinting.None, Subpixel = true };
        c.Save(); c.Scale(10);
        c.DrawText("Diode LED1 R1", 1, 3, f1, p);
        c.DrawText("Diode LED1 R1", 1, 6, f2, p);
        c.DrawText("Diode LED1 R1", 1, 9, f3, p);
        c.Restore();
        using var img = surface.Snapshot(); using var d = img.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes("/tmp/rpres_shots/font.png", d.ToArray());
        File.WriteAllText("/tmp/rpres_shots/font.txt", $"{SKTypeface.Default.FamilyName} {f1.MeasureText("Diode")} {f2.MeasureText("Diode")}");
    }
}
