/*
 * Handles ModalType.ComponentEditor; Show passes straight through to the view model's
 * ShowComponentEditor with no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class ComponentEditorModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.ComponentEditor;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowComponentEditor();
    }
}
