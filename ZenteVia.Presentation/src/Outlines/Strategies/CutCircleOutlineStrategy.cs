/*
 * Adds one cut-circle overlay at (bx, by) sized by the footprint's larger dimension, so a 4 by 2
 * footprint yields a diameter of 4.
 */
using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using System;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Outlines.Strategies;

/// <summary>Round-with-cut disc overlay sized to the footprint's larger dimension (CUT_CIRCLE preview).</summary>
public sealed class CutCircleOutlineStrategy : IFootprintOutlineStrategy
{
    public string OutlineKey => OutlineConstants.CanonicalKeys.CutCircle;

    public void AddOutlineShapes(ComponentDefinition definition, float bx, float by, float w, float h, string? bodyColor, List<ComponentEditorShape> targetList)
    {
        // Sizing matches the plain circle strategy; the diameter fills two argument positions of
        // BodyCutCircle, alongside a fixed 0.2 in another position.
        float diameter = Math.Max(w, h);
        targetList.Add(ComponentEditorShape.BodyCutCircle(bx, by, diameter, 0f, bodyColor, 0.2f, diameter));
    }
}
