namespace ZenteVia.Presentation.Constants;

/// <summary>
/// Texts of the SMD-pad and through-hole-pin shape handlers.
/// </summary>
public static class Strings
{
    public const string ComponentEditor_ShapeKind_SmdPad = "SMD Pad";
    public const string ComponentEditor_ShapeKind_ThroughHolePin = "Through-Hole Pin";
    public const string ComponentEditor_Property_Shape = "Pads";
    public const string ComponentEditor_ToolDepth_Pad_Hint = "Place a surface-mount pad; drag to size it";
    public const string ComponentEditor_ToolDepth_Pin_Hint = "Place a through-hole pin; drag to size its pad";
    public const string ComponentEditor_Status_SmdPadReady = "SMD pad placed.";
    /// <summary>
    /// Ends with a colon and space, so the pad's details can be appended straight after it.
    /// </summary>
    public const string ComponentEditor_Status_SmdPadCreated = "SMD pad created: ";
    public const string ComponentEditor_Status_ThroughHolePinReady = "Through-hole pin placed.";
    /// <summary>
    /// Ends with the same text as ComponentEditor_DiameterPrefix, so the diameter value follows it
    /// directly.
    /// </summary>
    public const string ComponentEditor_Status_ThroughHolePinCreated = "Through-hole pin created: D=";
    /// <summary>
    /// Tied to the pad colour constant, so the default pin colour follows it.
    /// </summary>
    public const string ComponentEditor_DefaultPinColor = ComponentEditorConstants.Colors.Pad;
    public const string ComponentEditor_DefaultPinLabel = "1";
    public const string ComponentEditor_PadLabel_Prefix = "Pad ";
    public const string ComponentEditor_SmdLabel_Prefix = "pad";
    public const string ComponentEditor_SmdLabel_Suffix = "";
    public const string ComponentEditor_MmSuffix = "mm";
    public const string ComponentEditor_DiameterPrefix = "D=";
    public const string ComponentEditor_CoordinateSeparator = ", ";
    public const string ComponentEditor_ClickToSetHoleDepth = "select it to set the hole diameter";
    /// <summary>
    /// Starts with a space so it can be appended directly to another status text.
    /// </summary>
    public const string ComponentEditor_UnconnectedStatusSuffix = " (unconnected)";
}
