namespace ZenteVia.Presentation.Models;

/// <summary>
/// One drawn piece of a shortcut: a key cap, a joining operator, or plain text.
/// </summary>
public sealed record ComponentEditorKeyToken(string Text, ComponentEditorKeyTokenType Type);
