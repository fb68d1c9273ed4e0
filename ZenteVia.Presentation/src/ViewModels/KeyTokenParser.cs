/*
 * Builds the keyboard and mouse shortcut list shown to the user, choosing key labels and glyphs
 * from one platform flag. Each entry pairs a display string and a description with a token array,
 * where key caps are joined by "+" for keys pressed together or "/" for alternatives, and Text
 * tokens name gestures. Insertion order sets display order: fifteen fixed entries, one trackpad
 * entry on Apple only, then four mouse gesture entries, giving twenty entries on Apple and
 * nineteen elsewhere.
 */
namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// Provides helper methods for building shortcut key lists based on platform configuration.
/// </summary>
public static class KeyTokenParser
{
    /// <summary>
    /// Generates a list of keyboard shortcuts adapted for either Apple or Windows/Linux environments.
    /// </summary>
    /// <param name="isApple">True if the host environment is macOS/iOS; false otherwise.</param>
    /// <returns>A list of configured <see cref="KeyboardShortcut"/> models.</returns>
    public static List<KeyboardShortcut> CreateShortcutsList(bool isApple)
    {
        // Labels are computed once and reused in both display strings and tokens, so they match;
        // with isApple true Undo reads "⌘+Z", otherwise "Ctrl+Z".
        string ctrl = isApple ? "⌘" : "Ctrl";
        // Used only by the straight-line drag entry near the end; the Apple Redo entry writes the
        // ⇧ glyph directly.
        string shift = isApple ? "⇧" : "Shift";
        // On Apple the label keeps the word Esc beside the glyph, so the single token shows both.
        string escKey = isApple ? "⎋ Esc" : "Esc";
        // On Apple the Delete Selected display string becomes "⌫ Del / Backspace", while its
        // tokens read "⌫ Del", "/", "⌫".
        string delKey = isApple ? "⌫ Del" : "Delete";

        // Redo is the only entry whose key combination differs by platform: ⌘+⇧+Z with five tokens
        // on Apple, Ctrl+Y with three elsewhere. The right-click and middle-click entries share
        // the Pan Canvas description.
        var shortcuts = new List<KeyboardShortcut>
        {
            new($"{ctrl}+Z", "Undo", new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap, ctrl),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Z", KeyTokenType.KeyCap)
            }),

            new(isApple ? $"{ctrl}+⇧+Z" : $"{ctrl}+Y", "Redo", isApple ? new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap, ctrl),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("⇧", KeyTokenType.KeyCap, "⇧"),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Z", KeyTokenType.KeyCap)
            } : new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Y", KeyTokenType.KeyCap)
            }),

            new($"{ctrl}+S", "Save Project", new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap, ctrl),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("S", KeyTokenType.KeyCap)
            }),

            new($"{ctrl}+O", "Load Project", new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap, ctrl),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("O", KeyTokenType.KeyCap)
            }),

            new($"{ctrl}+A", "Select All", new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap, ctrl),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("A", KeyTokenType.KeyCap)
            }),

            new($"{ctrl}+D", "Duplicate Selected", new[]
            {
                new KeyToken(ctrl, KeyTokenType.KeyCap, ctrl),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("D", KeyTokenType.KeyCap)
            }),

            new($"{delKey} / Backspace", "Delete Selected", new[]
            {
                new KeyToken(delKey, KeyTokenType.KeyCap),
                new KeyToken("/", KeyTokenType.Operator),
                new KeyToken(isApple ? "⌫" : "Backspace", KeyTokenType.KeyCap)
            }),

            new(escKey, "Clear Selection / Cancel", new[]
            {
                new KeyToken(escKey, KeyTokenType.KeyCap)
            }),

            new("+ / Num+", "Zoom In", new[]
            {
                new KeyToken("+", KeyTokenType.KeyCap),
                new KeyToken("/", KeyTokenType.Operator),
                new KeyToken("Num +", KeyTokenType.KeyCap)
            }),

            new("- / Num-", "Zoom Out", new[]
            {
                new KeyToken("-", KeyTokenType.KeyCap),
                new KeyToken("/", KeyTokenType.Operator),
                new KeyToken("Num -", KeyTokenType.KeyCap)
            }),

            new("0", "Reset View", new[]
            {
                new KeyToken("0", KeyTokenType.KeyCap)
            }),

            new("R", "Rotate Selected (90°)", new[]
            {
                new KeyToken("R", KeyTokenType.KeyCap)
            }),

            new("J", "Cycle Junction Type (when Junction selected)", new[]
            {
                new KeyToken("J", KeyTokenType.KeyCap)
            }),

            new("Right-click Drag", "Pan Canvas", new[]
            {
                new KeyToken("🖱\uFE0F Right-click", KeyTokenType.KeyCap),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Drag", KeyTokenType.Text)
            }),

            new("Middle-click Drag", "Pan Canvas", new[]
            {
                new KeyToken("🖱\uFE0F Middle-click", KeyTokenType.KeyCap),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Drag", KeyTokenType.Text)
            })
        };

        if (isApple)
        {
            // Inserted between the mouse pan entries and the scroll zoom entry only when isApple
            // is true; elsewhere nothing is added here.
            shortcuts.Add(new KeyboardShortcut("2-Finger Drag", "Pan Canvas (Trackpad)", new[]
            {
                new KeyToken("Trackpad", KeyTokenType.KeyCap),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("2-Finger Drag", KeyTokenType.Text)
            }));
        }

        // AddRange appends these four gesture entries after any trackpad entry, so they close the
        // list on every platform.
        shortcuts.AddRange(new[]
        {
            new KeyboardShortcut("Scroll Wheel", "Zoom at Cursor", new[]
            {
                new KeyToken("🖱\uFE0F Scroll", KeyTokenType.KeyCap)
            }),

            new KeyboardShortcut("Click Pin + Drag", "Create Trace", new[]
            {
                new KeyToken("Click Pin", KeyTokenType.Text),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Drag", KeyTokenType.Text)
            }),

            new KeyboardShortcut($"{shift} + Drag", "Draw Straight Line (45° / 90° Snap)", new[]
            {
                new KeyToken(shift, KeyTokenType.KeyCap),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Drag", KeyTokenType.Text)
            }),

            new KeyboardShortcut("Click Trace + Drag", "Split Trace / Junction", new[]
            {
                new KeyToken("Click Trace", KeyTokenType.Text),
                new KeyToken("+", KeyTokenType.Operator),
                new KeyToken("Drag", KeyTokenType.Text)
            })
        });

        // A new list is built on each call, so a caller can change it without affecting later
        // calls.
        return shortcuts;
    }
}
