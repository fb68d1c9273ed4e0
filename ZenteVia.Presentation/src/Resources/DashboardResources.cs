using ZenteVia.Domain.Constants;
using ZenteVia.Presentation.Constants;

namespace ZenteVia.Presentation.Resources;

/// <summary>
/// Values the footprint service writes into and reads from library definitions: outline keys,
/// preset colours, default labels and the lower-case name keywords that pick a category.
/// </summary>
public static class DashboardResources
{
    /// <summary>
    /// Format "N" gives 32 lower-case hex digits with no hyphens.
    /// </summary>
    public static string NewComponentId() => Guid.NewGuid().ToString("N");

    public static string ShapeCustomSvg() => OutlineConstants.CanonicalKeys.Path;
    public static string ShapeRectangle() => OutlineConstants.CanonicalKeys.Rect;
    public static string ShapeRoundedRect() => Localization.LibraryConstants.OutlineRoundedRectangle;
    /// <summary>
    /// This is the same key as ShapeRectangle, so a shape left at its default reads back as a
    /// rectangle.
    /// </summary>
    public static string DefaultShape() => OutlineConstants.CanonicalKeys.Rect;

    public static string DefaultPinPadColor() => ComponentEditorConstants.Colors.Pad;
    /// <summary>
    /// Presets use the six-digit #RRGGBB form with no alpha component.
    /// </summary>
    public static string PresetWhite() => "#FFFFFF";
    public static string PresetBlack() => "#000000";
    public static string DefaultPinLabel() => "1";
    public static string DefaultShortName() => "U";

    /// <summary>
    /// Keywords are lower case, so a name is matched only after it has been lower-cased too.
    /// </summary>
    public static string KeywordResistor() => "resistor";
    public static string KeywordCapacitor() => "capacitor";
    public static string KeywordInductor() => "inductor";
    public static string KeywordDiode() => "diode";
    public static string KeywordLed() => "led";
    public static string KeywordTransistor() => "transistor";
    public static string KeywordIc() => "ic";
    public static string KeywordSoic() => "soic";
    public static string KeywordSop() => "sop";
    public static string KeywordQfn() => "qfn";
    public static string KeywordConnector() => "connector";
    public static string KeywordHeader() => "header";
    public static string KeywordJack() => "jack";
}
