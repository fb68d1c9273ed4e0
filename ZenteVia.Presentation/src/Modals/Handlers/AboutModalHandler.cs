/*
 * Handles ModalType.About; Show passes straight through to the view model's ShowAboutDialog with
 * no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class AboutModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.About;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowAboutDialog();
    }
}
