/*
 * Kinds of editor shape; the shape registry resolves a handler for each kind via GetHandler.
 */
namespace ZenteVia.Presentation.Models;

public enum ComponentEditorShapeKind
{
    BodyRect,
    BodyCircle,
    BodyCutCircle,
    SmdPad,
    ThroughHolePin,
    Line,
    Curve,
    IcNotch,
    NamePlaceholder,
    CustomSvgPath
}
