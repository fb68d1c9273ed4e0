using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Resolves the CSS class name for a pin based on its type, so that the SVG
/// export can apply exact same colors as the Blazor UI.
///
/// Returning <c>null</c> means a standard unstyled group - suitable when no
/// explicit colors are wanted in the export (e.g. XAML export path).
/// </summary>
public interface IPinSvgCssClassResolver
{
    /// <summary>Returns the CSS class name for the given pin type, or null if no styling is needed.</summary>
    string? ResolveCssClass(PinType pinType);
}
