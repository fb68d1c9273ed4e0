using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Strategy for converting a <see cref="DrawingShape"/> subclass to an SVG element.
///
/// <para>
/// One implementation per <see cref="DrawingShapeType"/>. The registry
/// (<see cref="ISvgShapeExportRegistry"/>) maps the type to its exporter. This
/// keeps <c>SvgExporter</c> closed for modification when new shape types are
/// added (OCP), instead of growing a switch statement that has to be updated
/// in two places (export + compat).
/// </para>
/// </summary>
public interface ISvgShapeExporter
{
    /// <summary>The shape type this exporter handles. Used by the registry for lookup.</summary>
    DrawingShapeType SupportedType { get; }
    
    /// <summary>
    /// Converts one shape to an SVG element (or a <c>&lt;g&gt;</c> for pins).
    /// The caller (<c>SvgExporter</c>) applies CSS class overrides for pins after
    /// this returns - the exporter itself has no styling logic.
    /// </summary>
    XElement Export(DrawingShape shape, XNamespace svgNs, Func<float, string> format);
}
