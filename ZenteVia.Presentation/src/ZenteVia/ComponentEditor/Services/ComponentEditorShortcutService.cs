#nullable enable
using System.Collections.Generic;
using ZenteVia.Presentation.Models;

namespace ZenteVia.ComponentEditor.Services;

/// <summary>
/// Provides platform-aware keyboard shortcuts for the component editor window.
/// This belongs to a sub-system: Component Editor.
/// </summary>
public sealed class ComponentEditorShortcutService : IComponentEditorShortcutService
{
    /// <summary>
    /// A single shared instance; the service keeps no state of its own.
    /// </summary>
    public static ComponentEditorShortcutService Instance { get; } = new();
    
    /// <summary>
    /// Both lists come from the shared factory, so Apple and other keyboards get the same actions
    /// with different key labels.
    /// </summary>
    public IReadOnlyList<ComponentEditorShortcut> GetShortcuts(bool isApple)
    {
        return ZenteVia.Presentation.Models.ComponentEditorShortcutFactory.CreateShortcutsList(isApple);
    }
}
