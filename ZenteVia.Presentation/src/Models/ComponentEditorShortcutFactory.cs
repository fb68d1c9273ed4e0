/*
 * Builds the list of keyboard shortcuts that the component editor shows to the user, with key
 * names spelled for either Apple or other platforms. The single method picks platform key glyphs
 * or words from the isApple flag and builds every entry in one collection expression. Each entry
 * carries a combined label string, a description, the area where it applies, and an ordered list
 * of tokens, each tagged as a key cap, an operator such as "+", or plain text. There is no shared
 * state, and the method can be called at any time.
 */
namespace ZenteVia.Presentation.Models;

/// <summary>
/// Static and stateless, so callers need no instance and every call builds its entries from
/// scratch.
/// </summary>
public static class ComponentEditorShortcutFactory
{
    /// <summary>
    /// Returns a new list on each call, in the fixed order written below, so callers can change it
    /// without affecting later calls; isApple only changes how keys are spelled, not which entries
    /// appear.
    /// </summary>
    public static List<ComponentEditorShortcut> CreateShortcutsList(bool isApple)
    {
        // The modifier glyph or word is reused in both the label string and the first key-cap
        // token. For example, with isApple true the Save entry becomes label "⌘+S" with tokens ⌘,
        // +, S, and with false it becomes "Ctrl+S" with tokens Ctrl, +, S.
        string ctrl = isApple ? "⌘" : "Ctrl";
        // Only entries that build from this variable follow the platform. Several later entries
        // write "Shift", "⇧" or "Ctrl" as fixed text, so changing this value leaves those entries
        // unchanged.
        string shift = isApple ? "⇧" : "Shift";
        // The whole range is kept as one string because it is used both as the label and as a
        // single key-cap token, so the chord is shown as one key cap rather than split into
        // separate tokens with "+" operators.
        string panelTabKeys = isApple ? "⌥+⇧+1 ... 5" : "Alt+Shift+1 ... 5";
        // Used for the panel-focus entry, whose trailing range token also switches between an
        // ellipsis character on Apple and three dots elsewhere.
        string alt = isApple ? "⌥" : "Alt";

        // The label string and the token list of an entry are built separately, so they must be
        // kept in step by hand when a shortcut changes. Tokens are read in order, with operator
        // tokens placed between key caps, and arrow pairs such as "↑ / ↓" are tagged as text
        // rather than key caps.
        return
        [
            new ComponentEditorShortcut(
                ctrl + "+S",
                "Save",
                "Editor toolbar",
                [
                    new(ctrl, ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("S", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                ctrl + "+Enter",
                "Run preview and sync editor",
                "Any editor",
                [
                    new(ctrl, ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("Enter", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                isApple ? ctrl + "+⇧+B" : ctrl + "+Shift+B",
                "Rebuild graph entities",
                "Any editor",
                isApple
                    ?
                    [
                        new(ctrl, ComponentEditorKeyTokenType.KeyCap),
                        new("+", ComponentEditorKeyTokenType.Operator),
                        new(shift, ComponentEditorKeyTokenType.KeyCap),
                        new("+", ComponentEditorKeyTokenType.Operator),
                        new("Enter", ComponentEditorKeyTokenType.KeyCap)
                    ]
                    :
                    [
                        new(ctrl, ComponentEditorKeyTokenType.KeyCap),
                        new("+", ComponentEditorKeyTokenType.Operator),
                        new("Shift+B", ComponentEditorKeyTokenType.KeyCap)
                    ]),

            new ComponentEditorShortcut(
                ctrl + "+F",
                "Open find",
                "Any editor",
                [
                    new(ctrl, ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("F", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                ctrl + "+H",
                "Open replace",
                "Any editor",
                [
                    new(ctrl, ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("H", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                "F3 / ⇧+F3",
                "Next or previous match",
                "Any editor",
                [
                    new("F3 / ⇧+F3", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                alt + "+1 ... 8",
                "Focus editor panels",
                "Any editor",
                [
                    new(alt, ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new(isApple ? "1 … 8" : "1 ... 8", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                panelTabKeys,
                "Focus control panel tabs",
                "Any editor",
                [
                    new(panelTabKeys, ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                "Ctrl+Shift+Home/End",
                "Select to document start or end",
                "Text editors",
                [
                    new("Ctrl", ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("Shift", ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("Home/End", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                "Tab",
                "Indent selected lines",
                "Text editors",
                [
                    new("+", ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("Tab", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                "⇧+Tab",
                "Outdent selected lines",
                "Text editors",
                [
                    new("Shift", ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("Tab", ComponentEditorKeyTokenType.KeyCap)
                ]),

            new ComponentEditorShortcut(
                "Ctrl+Shift+↑/↓",
                "Move selected lines up or down",
                "Text editors",
                [
                    new("Ctrl+Shift", ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("↑ / ↓", ComponentEditorKeyTokenType.Text)
                ]),

            new ComponentEditorShortcut(
                "Alt+↑/↓",
                "Move selected lines up or down",
                "Text editors",
                [
                    new("Alt", ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("↑ / ↓", ComponentEditorKeyTokenType.Text)
                ]),

            new ComponentEditorShortcut(
                shift + "+↑ / ↓",
                "Navigate tabs",
                "Tab strip",
                [
                    new(shift, ComponentEditorKeyTokenType.KeyCap),
                    new("+", ComponentEditorKeyTokenType.Operator),
                    new("↑ / ↓", ComponentEditorKeyTokenType.Text)
                ]),

            new ComponentEditorShortcut(
                "Alt+Shift+Home End",
                "Move focus to first or last workspace panel",
                "Main workspace",
                [
                    new("Home", ComponentEditorKeyTokenType.KeyCap),
                    new("/", ComponentEditorKeyTokenType.Operator),
                    new("End", ComponentEditorKeyTokenType.KeyCap)
                ])
        ];
    }
}
