using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Maps a shape type to its <see cref="ISvgShapeExporter"/>.
///
/// Kept separate from <see cref="ISvgShapeExporter"/> so that the exporter
/// interface does not know about registration of other exporters (ISP).
/// </summary>
public interface ISvgShapeExportRegistry
{
    /// <summary>
    /// When this returns false, exporter is not a usable converter; check the result before using
    /// it.
    /// </summary>
    bool TryGetExporter(DrawingShapeType type, out ISvgShapeExporter exporter);
}
