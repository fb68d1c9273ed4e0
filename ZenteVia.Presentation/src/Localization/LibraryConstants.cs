using ZenteVia.Domain.Constants;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Shapes;

namespace ZenteVia.Presentation.Localization;

/// <summary>
/// Tool names, outline keys, formats and status texts of the component editor. Each tool name
/// equals the tool name its shape handler registers, and each outline key is a stored outline key.
/// </summary>
public static class LibraryConstants
{
    public const string ToolNameSelect = "Select";
    public const string ToolNameThroughHolePin = Strings.ComponentEditor_ShapeKind_ThroughHolePin;
    public const string ToolNameSmdPad = Strings.ComponentEditor_ShapeKind_SmdPad;
    public const string ToolNameBodyRect = ComponentEditorStrings.Rect;
    public const string ToolNameBodyCircle = "Body Circle";
    public const string ToolNameBodyCutCircle = "Body Cut Circle";
    public const string ToolNameKeepout = "Keepout";
    public const string ToolNameText = "Text";
    public const string ToolNameBodyCutSquare = "Body Cut Square";
    public const string ToolNameCustomSvg = "Custom SVG";
    public const string ToolNameBoardSize = "Board Size";

    public const string ToolSectionSelect = "Select";
    public const string ToolIconSelect = "Select";
    public const string ToolTipSelect = "Select, box-select and move shapes";

    public const string OutlineRectangle = OutlineConstants.CanonicalKeys.Rect;
    public const string OutlineCircle = OutlineConstants.CanonicalKeys.Circle;
    public const string OutlineCutCircle = OutlineConstants.CanonicalKeys.CutCircle;
    public const string OutlineRoundedRectangle = "rounded_rect";
    public const string OutlineCutRectangle = "cut_rect";
    /// <summary>
    /// Both custom outline constants hold the same stored key, so the key alone cannot show whether
    /// an outline came from an SVG import.
    /// </summary>
    public const string OutlineCustomSvg = OutlineConstants.CanonicalKeys.Path;
    public const string OutlineCustom = OutlineConstants.CanonicalKeys.Path;

    public const string DefaultBodyColor = ComponentEditorConstants.Colors.BodyStroke;
    public const string DefaultPinLabel = "1";
    public const string VectorDefaultValue = "0";
    /// <summary>
    /// Keeps at most two decimals and drops trailing zeros: 3.456 gives "3.46", 2.50 gives "2.5"
    /// and 4 gives "4".
    /// </summary>
    public const string FloatFormat = "0.##";
    public const string SvgSizeFormat = "0.##";
    public const string ColorPrefix = "#";
    /// <summary>
    /// The leading # is optional and exactly six hex digits are needed, so "#CCCCCC" and "a0b1c2"
    /// match while "CCC" and "#CCCCCCFF" do not.
    /// </summary>
    public const string HexColorPattern = "^#?[0-9A-Fa-f]{6}$";
    /// <summary>Group 1 is the d attribute of the first path element.</summary>
    public const string SvgPathDataPattern = "<path[^>]*\\sd\\s*=\\s*[\"']([^\"']+)[\"']";

    public const string PlatformMacDisplay = "macOS";
    public const string PlatformWindowsDisplay = "Windows";

    public const string StatusReady = "Select a drawing tool and draw the component outline.";
    public const string StatusUndone = "Undone.";
    public const string StatusRedone = "Redone.";
    public const string StatusCanvasCleared = "Canvas cleared.";
    public const string StatusShapeNone = "Empty selection";
    public const string StatusShapeDeleted = "Shape deleted.";
    /// <summary>
    /// Appended to a count, so 3 gives "3 shapes deleted."
    /// </summary>
    public const string StatusShapesDeletedSuffix = " shapes deleted.";
    public const string StatusShapeDuplicated = "Shape duplicated.";
    public const string StatusShapesDuplicatedSuffix = " shapes duplicated.";
    public const string StatusShapeRotated = "Shape rotated.";
    public const string StatusColorUpdated = "Color applied.";
    public const string StatusToolCancelled = "Tool deselected";
    public const string StatusSelectModeActive = "Click to select a shape";
    public const string StatusInvalidComponentName = "Cannot save: the component name is not valid.";
    public const string StatusInvalidSelectedColor = "Cannot save: the selected shape color is not a valid 6-digit hex code.";
    public const string StatusInvalidShapeColors = "Cannot save: one or more colors in the component are not valid 6-digit hex codes.";
    public const string StatusInvalidDimensions = "Cannot save: component width and height must be positive.";
    public const string StatusComponentSaved = "Saved successfully!";
    /// <summary>
    /// Joined as prefix, name, category text, category and suffix, for example: Saved library
    /// component "R1" (Category: Passive).
    /// </summary>
    public const string StatusComponentSavedPrefix = "Saved library component \"";
    public const string StatusComponentSavedCategory = "\" (Category: ";
    public const string StatusComponentSavedSuffix = ").";
    public const string StatusSaveFailedPrefix = "Error saving: ";
    public const string StatusFootprintNotFoundPrefix = "Footprint not found: \"";
    public const string StatusFootprintLoadedPrefix = "Loaded library component \"";
    public const string StatusQuoteSuffix = "\"";
    public const string StatusSvgPickerUnavailable = "SVG import is not available on this platform.";
    public const string StatusSvgImported = "SVG vector outline imported.";
    /// <summary>
    /// Joined as prefix, width, separator, height and suffix, so 25 and 10 give "...scaled to 25x10
    /// mm successfully."
    /// </summary>
    public const string StatusSvgImportedPrefix = "SVG vector outline imported and scaled to ";
    public const string StatusSvgImportedSeparator = "x";
    public const string StatusSvgImportedSuffix = " mm successfully.";
    public const string StatusSvgParseFailed = "No valid path element found in the selected SVG file.";
    public const string StatusSvgPathInvalid = "Failed to parse SVG path data.";
    public const string StatusSvgImportFailedPrefix = "Failed to load SVG: ";
    public const string StatusOutlineCleared = "Custom SVG outline removed.";
    public const string StatusPinValidationError = "Pad diameter must be larger than the hole diameter.";
}
