namespace ZenteVia.Presentation.Localization;

/// <summary>
/// Validation texts of the component editor. Name errors start with a warning mark, which Save
/// strips for the status line.
/// </summary>
public static class ComponentMessages
{
    public const string ComponentNameRequired = "⚠ Component name cannot be empty.";
    public const string ComponentNameAlreadyExistsPrefix = "⚠ \"";
    public const string ComponentNameAlreadyExistsSuffix = "\" is already used in the library. Unique names are required for recognition.";
    public const string ColorMustBeValidHex = "Hex color must be exactly 6 digits (e.g. CCCCCC).";
    public const string SelectedShapeColorMustBeComplete = "Hex color must be exactly 6 digits (e.g. CCCCCC).";
}
