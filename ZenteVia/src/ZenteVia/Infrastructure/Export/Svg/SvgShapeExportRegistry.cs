using ZenteVia.Domain.Common;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

public sealed class SvgShapeExportRegistry : ISvgShapeExportRegistry
{
    private readonly Dictionary<DrawingShapeType, ISvgShapeExporter> _exporters = new();

    /// <summary>
    /// When no exporters are passed, one of each exporter class in this assembly is created. A
    /// later exporter for the same shape type replaces an earlier one.
    /// </summary>
    public SvgShapeExportRegistry(IEnumerable<ISvgShapeExporter>? exporters = null)
    {
        foreach (var exporter in exporters.ResolveOrDiscover(typeof(SvgShapeExportRegistry).Assembly))
            _exporters[exporter.SupportedType] = exporter;
    }

    public bool TryGetExporter(DrawingShapeType type, out ISvgShapeExporter exporter)
        => _exporters.TryGetValue(type, out exporter!);
}
