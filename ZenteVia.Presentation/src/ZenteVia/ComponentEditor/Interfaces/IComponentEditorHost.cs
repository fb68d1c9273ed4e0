/*
 * Supplies what the component editor needs from its host: a messenger and the starting grid size.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace ZenteVia.ComponentEditor.Interfaces;

public interface IComponentEditorHost
{
    IMessenger Messenger { get; }

    float InitialGridSize { get; }
}
