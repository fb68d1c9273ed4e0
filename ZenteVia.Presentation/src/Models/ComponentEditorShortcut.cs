namespace ZenteVia.Presentation.Models;

/// <summary>
/// One entry of the editor's shortcuts panel: the key text, what it does, where it applies, and
/// the tokens the panel draws.
/// </summary>
public sealed record ComponentEditorShortcut(
    string Keys,
    string Description,
    string Context,
    IReadOnlyList<ComponentEditorKeyToken> Tokens);
