using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals;

/// <summary>
/// Opens the dialog of one modal type.
/// </summary>
public interface IModalHandler
{
    ModalType Type { get; }

    void Show(ModalViewModel viewModel);
}

/// <summary>
/// Looks up the handler for a modal type.
/// </summary>
public interface IModalRegistry
{
    void Register(IModalHandler handler);

    IModalHandler GetHandler(ModalType type);
}
