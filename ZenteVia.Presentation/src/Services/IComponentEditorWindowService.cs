/*
 * Opens a component editor window, given a footprint id or null.
 */
namespace ZenteVia.Presentation.Services;

public interface IComponentEditorWindowService
{
    void OpenEditorWindow(string? footprintId = null);
}
