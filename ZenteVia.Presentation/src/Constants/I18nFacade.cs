using System.Globalization;
using ZenteVia.Domain;

namespace ZenteVia.Presentation.Constants;

/// <summary>
/// Texts of the line, IC-notch and name-placeholder shape handlers.
/// </summary>
public static class I18nFacade
{
    public const string IcNotch = "IC Notch";
    public const string Notch = "Notch";
    public const string ShapeLine = "Line";
    public const string ShapeNamePlaceholder = "Name Placeholder";
    /// <summary>
    /// Uses the same token HitTest measures when a placeholder has no label, so this default and
    /// the click width stay in step.
    /// </summary>
    public const string NamePlaceholderDefault = ChangeMarkers.NameToken;
    public const string NamePlaceholderNamed = "Name";
    public const string ShortcutToolsPlace = "Draw";
    public const string ToolIcNotchTooltip = "Place an IC orientation notch";
    public const string ToolLineTooltip = "Drag to draw a straight line";
    public const string ToolNamePlaceholderTooltip = "Place the component name label";

    /// <summary>Line named by its length, e.g. "Line 2.54".</summary>
    public static string FormatCoordLine(float length) => string.Create(CultureInfo.InvariantCulture, $"{ShapeLine} {length:0.##}");

    /// <summary>
    /// Unlike FormatCoordLine, the label goes in as given, with no number formatting.
    /// </summary>
    public static string LineNamed(string label) => $"{ShapeLine} {label}";
}
