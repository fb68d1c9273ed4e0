/*
 * Holds the editor tool's pointer state as an immutable record: hover position, shape-creation and
 * box-selection anchors, the dragged curve handle, hover targets and cursor look. Any change means
 * building a new instance.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
namespace ZenteVia.Presentation.Interaction;
/// <summary>
/// Tool-local state that is not part of component evaluation state. Intentionally immutable.
/// </summary>
public record ComponentEditorToolState(
    Vector2 HoverWorld,
    bool IsCreatingShape,
    Vector2 CreateStartWorld,
    bool IsBoxSelecting,
    Vector2 BoxSelectStartWorld,
    Vector2 BoxSelectCurrentWorld,
    CurveHandle DraggingCurveHandle,
    (ComponentEditorShape Shape, CurveHandle Handle)? HoveredCurveHandle = null,
    ComponentEditorShape? HoveredShape = null,
    CanvasCursorType CursorType = CanvasCursorType.Default,
    CanvasCursorBadgeType BadgeType = CanvasCursorBadgeType.None,
    bool IsMouseInside = false)
{
    /// <summary>
    /// Each read builds a fresh instance with all positions at the origin, both gesture flags false
    /// and no dragged handle. The optional members keep their defaults: no hover targets, the
    /// default cursor, no badge, and the mouse outside.
    /// </summary>
    public static ComponentEditorToolState Empty => new(Vector2.Zero, false, Vector2.Zero, false, Vector2.Zero, Vector2.Zero, CurveHandle.None);
}
