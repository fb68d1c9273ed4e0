/*
 * Handles ModalType.ComponentLibrary; Show passes straight through to the view model's
 * ShowComponentLibrary with no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class ComponentLibraryModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.ComponentLibrary;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowComponentLibrary();
    }
}
