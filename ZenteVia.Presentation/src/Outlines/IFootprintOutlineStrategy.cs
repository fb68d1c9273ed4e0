/*
 * One strategy per OutlineKey appends a component's outline shapes to targetList, given the
 * definition, bx, by, w, h and a body color string.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Outlines;

public interface IFootprintOutlineStrategy
{
    string OutlineKey { get; }
    void AddOutlineShapes(ComponentDefinition definition, float bx, float by, float w, float h, string bodyColor, List<ComponentEditorShape> targetList);
}
