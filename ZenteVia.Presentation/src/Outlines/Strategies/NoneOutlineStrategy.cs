using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Outlines.Strategies;

/// <summary>Suppresses the body overlay entirely.</summary>
public sealed class NoneOutlineStrategy : IFootprintOutlineStrategy
{
    public string OutlineKey => OutlineConstants.CanonicalKeys.None;

    /// <summary>
    /// This adds no shapes for any input, so a NONE token leaves the target list unchanged.
    /// </summary>
    public void AddOutlineShapes(ComponentDefinition definition, float bx, float by, float w, float h, string? bodyColor, List<ComponentEditorShape> targetList)
    {
        // Intentionally adds nothing — auto-discovered by FootprintOutlineRegistry as the NONE strategy.
    }
}
