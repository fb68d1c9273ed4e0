using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Outlines.Strategies;

/// <summary>
/// Suppresses the body overlay entirely for path-visual connectors.
/// </summary>
public sealed class PathOutlineStrategy : IFootprintOutlineStrategy
{
    public string OutlineKey => OutlineConstants.CanonicalKeys.Path;

    /// <summary>
    /// This adds no shapes for any input. It must keep its key so that PATH tokens do not fall back
    /// to the rectangle.
    /// </summary>
    public void AddOutlineShapes(ComponentDefinition definition, float bx, float by, float w, float h, string? bodyColor, List<ComponentEditorShape> targetList)
    {
        // Intentionally adds nothing. Auto-discovered by FootprintOutlineRegistry as the PATH strategy.
    }
}
