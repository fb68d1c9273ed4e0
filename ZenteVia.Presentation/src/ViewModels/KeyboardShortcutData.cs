namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// Represents a token in a keyboard shortcut display
/// </summary>
/// <param name="Text">Display text (e.g., key name or operator)</param>
/// <param name="Type">Token type (KeyCap, Operator, or Text)</param>
/// <param name="Icon">Optional icon/symbol (e.g., "⌘", "⇧", "⌥", "→")</param>
public record KeyToken(
    string Text,
    KeyTokenType Type,
    string? Icon = null)
{
    /// <summary>
    /// Returns true if this token should be rendered as a keycap component
    /// </summary>
    public bool IsKeyCap => Type == KeyTokenType.KeyCap;

    /// <summary>
    /// Returns true if this token should be rendered as an operator (+ or →)
    /// </summary>
    public bool IsOperator => Type == KeyTokenType.Operator;

    /// <summary>
    /// Returns true if this token should be rendered as plain text
    /// </summary>
    public bool IsText => Type == KeyTokenType.Text;
}

/// <summary>
/// Keyboard shortcut with parsed token list for rich XAML rendering
/// </summary>
/// <param name="Keys">Original shortcut string (e.g., "Ctrl+S", "Del, X")</param>
/// <param name="Description">Human-readable description (e.g., "Save file", "Delete")</param>
/// <param name="Tokens">Parsed tokens for keycaps/operators/text rendering</param>
public record KeyboardShortcut(
    string Keys,
    string Description,
    IReadOnlyList<KeyToken> Tokens = null!)
{
    /// <summary>
    /// Redeclaring Tokens replaces the generated positional property, so the constructor argument
    /// passes through this null check. Omitting Tokens, or passing null, yields an empty list, and
    /// renderers can enumerate it without a null test. The check runs only at construction; an
    /// object initializer or a with-expression that sets Tokens bypasses it.
    /// </summary>
    public IReadOnlyList<KeyToken> Tokens { get; init; } = Tokens ?? Array.Empty<KeyToken>();
}

/// <summary>
/// DRC check item showing a validation rule name and description
/// </summary>
/// <param name="Name">Check name (e.g., "NoShort", "NoOverlap")</param>
/// <param name="Description">Human-readable explanation of what this check validates</param>
public record DrcCheckItem(
    string Name,
    string Description);
