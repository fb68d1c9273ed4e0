using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using System.Linq;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Outlines.Strategies;

/// <summary>
/// Default rectangle outline, also used by the registry as the fallback for unregistered tokens.
/// No rectangle is added when the footprint's symbol already contains a polygon body.
/// </summary>
public sealed class RectOutlineStrategy : IFootprintOutlineStrategy
{
    public string OutlineKey => OutlineConstants.CanonicalKeys.Rect;

    public void AddOutlineShapes(ComponentDefinition definition, float bx, float by, float w, float h, string? bodyColor, List<ComponentEditorShape> targetList)
    {
        var symbol = definition.Symbol;
        // With no symbol, the rectangle is always added. With a symbol, it is added only when the
        // symbol has no polygon body to draw instead.
        if (symbol is null || !symbol.Shapes.Any(s => s.Type == DrawingShapeType.Rect))
        {
            targetList.Add(ComponentEditorShape.BodyRect(bx, by, w, h, 0f, bodyColor, 0.2f));
        }
    }
}
