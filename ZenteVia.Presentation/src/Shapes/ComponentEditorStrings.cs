using ZenteVia.Domain.Constants;

namespace ZenteVia.Presentation.Shapes;

/// <summary>
/// Texts of the body-rectangle, curve and SVG-outline shape handlers: tool names, toolbox
/// sections, tooltips, display names and status lines.
/// </summary>
public static class ComponentEditorStrings
{
    /// <summary>
    /// Rect and ShapeRect hold the same text, as do Curve, ShapeCurve and ProjectInformation.
    /// Changing one of them leaves the others as they are.
    /// </summary>
    public const string Rect = "Body Rect";
    public const string Curve = "Curve";
    public const string ShapeRect = "Body Rect";
    public const string ShapeCurve = "Curve";
    public const string ShapeSvg = "Custom SVG";
    public const string ToolBodyRect = "Create a rectangular body";
    public const string ToolCurve = "Drag to draw a Bézier curve";
    /// <summary>
    /// These two take their values from shared constants, so they change whenever those constants
    /// change.
    /// </summary>
    public const string ToolSelect = Localization.LibraryConstants.ToolNameSelect;
    public const string TypeBodyRect = OutlineConstants.CanonicalKeys.Rect;
    public const string StatusBodyRectHint = "Body";
    public const string StatusCurveHint = "Draw";
    public const string StatusBodyRectCreated = "Body created: ";
    public const string StatusBodyRectCreatedEnd = " mm.";
    public const string StatusCurveCreatedSelect = "Curve created. Select tool active.";
    public const string StatusShapeCreated = "Shape placed.";
    public const string BrandPrefix = "Body Rect (";
    public const string BrandSuffix = ")";
    public const string CurveLabelPrefix = "Curve (";
    public const string CanvasLabelRectSizeSeparator = " (";
    public const string CanvasLabelRectSizeDimensions = ", ";
    public const string CanvasLabelRectSizeEnd = ")";
    public const string LabelSvgObject = "SVG Outline";
    /// <summary>
    /// This is the multiplication sign, not the letter x.
    /// </summary>
    public const string PreviewSizeSeparator = " × ";
    public const string PreviewSizeEnd = " mm";
    public const string ProjectInformation = "Curve";
}
