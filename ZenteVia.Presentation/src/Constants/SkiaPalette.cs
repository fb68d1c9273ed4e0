using SkiaSharp;

namespace ZenteVia.Presentation.Constants;

/// <summary>
/// Colours the board canvas and the library previews share.
/// </summary>
public static class SkiaPalette
{
    /// <summary>The canvas background (#050C07), the same as the component editor's.</summary>
    public static readonly SKColor Background = new(0xFF050C07);

    /// <summary>Invalid traces and rule markers (#EF4444).</summary>
    public static readonly SKColor ErrorRed = new(0xFFEF4444);

    /// <summary>Linear junctions (#F59E0B).</summary>
    public static readonly SKColor WarningAmber = new(0xFFF59E0B);

    /// <summary>Independent junctions (#A78BFA).</summary>
    public static readonly SKColor PurpleIndependent = new(0xFFA78BFA);

    /// <summary>The default part colour #10B981, the same as the editor's body stroke.</summary>
    public static readonly SKColor BrandEmerald = new(0xFF10B981);
}
