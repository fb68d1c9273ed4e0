using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Power and ground pins get their own class; every other type is styled as an IO pin, as the
/// canvas palette does.
/// </summary>
public sealed class PinSvgCssClassResolver : IPinSvgCssClassResolver
{
    /// <summary>The rules for the classes returned here, written into the exported SVG.</summary>
    public const string StyleSheet =
        ".pin-io { fill: #FCD34D; } .pin-power { fill: #EF4444; } .pin-ground { fill: #3B82F6; }";

    public string? ResolveCssClass(PinType pinType) => pinType switch
    {
        PinType.Power => "pin-power",
        PinType.Ground => "pin-ground",
        _ => "pin-io"
    };
}
