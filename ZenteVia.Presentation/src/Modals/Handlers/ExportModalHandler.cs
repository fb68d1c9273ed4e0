/*
 * Handles ModalType.Export; Show passes straight through to the view model's ShowExportDialog with
 * no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class ExportModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.Export;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowExportDialog();
    }
}
