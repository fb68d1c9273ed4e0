/*
 * Names each kind of shape the component editor handles, from body outlines and pads to lines and
 * placeholders.
 */
namespace ZenteVia.MAUI.ViewModels;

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
