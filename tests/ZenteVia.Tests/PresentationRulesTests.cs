using SkiaSharp;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Tests;

/// <summary>
/// What the board canvas of the started program shows for the parts placed on it.
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class PresentationRulesTests : IDisposable
{
    private readonly BoardCanvasInput _board = new();

    public void Dispose() => _board.Dispose();

    [Fact]
    public void A_parts_label_is_drawn_as_wide_as_its_name()
    {
        var led = _board.Place("led", new Vector2(20f, 35f));
        _board.Main.ClearSelectionCommand.Execute(null);
        using var screen = _board.Screen();

        // The label's light-grey text lies a few millimetres above the part's centre.
        var (from, to) = (_board.ToScreen(led.Position - new Vector2(8f, 5f)), _board.ToScreen(led.Position + new Vector2(8f, -2.6f)));
        var columns = Enumerable.Range((int)from.X, (int)(to.X - from.X)).Where(x =>
            Enumerable.Range((int)from.Y, (int)(to.Y - from.Y)).Select(y => screen.GetPixel(x, y))
                .Any(c => c.Red > 60 && c.Blue > 60 && Math.Abs(c.Red - c.Blue) < 40 && Math.Abs(c.Green - c.Blue) < 40)).ToList();

        using var font = new SKFont(SKTypeface.Default, 1.2f * _board.Main.Viewport.Scale);
        font.MeasureText(led.Name, out var ink);
        Assert.Equal(ink.Width, columns[^1] - columns[0] + 1, 2f);
    }
}
