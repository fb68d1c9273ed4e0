/*
 * Handles ModalType.DrcReport; Show passes straight through to the view model's ShowDrcReport with
 * no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class DrcReportModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.DrcReport;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowDrcReport();
    }
}
