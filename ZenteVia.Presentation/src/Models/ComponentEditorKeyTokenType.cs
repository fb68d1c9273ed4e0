/*
 * Kinds of token in a shortcut's key display: a key cap, an operator, or plain text.
 */
namespace ZenteVia.Presentation.Models;

public enum ComponentEditorKeyTokenType
{
    KeyCap,
    Operator,
    Text
}
