/*
 * Contract for opening the component editor window, with an optional footprint id.
 */
namespace ZenteVia.MAUI.Services;

public interface IComponentEditorWindowService
{
    void OpenEditorWindow(string? footprintId = null);
}
