/*
 * Adds one body-circle overlay at (bx, by) whose diameter is the footprint's larger dimension, so
 * a 3 by 5 footprint yields a disc of diameter 5.
 */
using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using System;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Outlines.Strategies;

/// <summary>Round disc overlay sized to the footprint's larger dimension (CIRCLE preview).</summary>
public sealed class CircleOutlineStrategy : IFootprintOutlineStrategy
{
    public string OutlineKey => OutlineConstants.CanonicalKeys.Circle;

    public void AddOutlineShapes(ComponentDefinition definition, float bx, float by, float w, float h, string? bodyColor, List<ComponentEditorShape> targetList)
    {
        // Taking the larger side makes the disc span the full length of the longer axis; the same
        // value fills two argument positions of BodyCircle.
        float diameter = Math.Max(w, h);
        targetList.Add(ComponentEditorShape.BodyCircle(bx, by, diameter, 0f, bodyColor, 0.2f, diameter));
    }
}
