/*
 * Abstract base whose subclasses must each supply the modal Type they handle and its Show action.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals;

public abstract class ModalHandlerBase : IModalHandler
{
    public abstract ModalType Type { get; }

    public abstract void Show(ModalViewModel viewModel);
}
