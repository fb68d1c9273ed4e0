namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// Defines shortcut key display token kinds.
/// </summary>
public enum KeyTokenType
{
    /// <summary>
    /// Keycap token.
    /// </summary>
    KeyCap,
    /// <summary>
    /// Operator token.
    /// </summary>
    Operator,
    /// <summary>
    /// Text token.
    /// </summary>
    Text
}
