/*
 * Handles ModalType.Settings; Show passes straight through to the view model's ShowSettings with
 * no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class SettingsModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.Settings;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowSettings();
    }
}
