/*
 * Immutable record grouping a footprint's id, name, outline, dimensions, editor shapes, hidden SMD
 * pins and next pin label into one value.
 */
using System.Collections.Generic;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Services;

/// <summary>
/// Record equality compares Shapes and HiddenSmdPins with their own Equals, which for List&lt;T&gt;
/// and arrays means by reference, not by contents.
/// </summary>
public sealed record ComponentEditorLoadResult(
    string FootprintId,
    string Name,
    string Outline,
    double HoleDiameter,
    double Width,
    double Height,
    IReadOnlyList<ComponentEditorShape> Shapes,
    IReadOnlyList<Pin> HiddenSmdPins,
    string NextPinLabel,
    bool HasCustomOutline)
{
}
