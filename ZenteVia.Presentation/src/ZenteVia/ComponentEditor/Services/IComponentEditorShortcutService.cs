/*
 * Returns the editor's shortcut list for the platform chosen by isApple.
 */
using ZenteVia.Presentation.Models;
using System.Collections.Generic;

namespace ZenteVia.ComponentEditor.Services;

public interface IComponentEditorShortcutService
{
    IReadOnlyList<ComponentEditorShortcut> GetShortcuts(bool isApple);
}
