/*
 * Handles ModalType.KeyboardShortcuts; Show passes straight through to the view model's
 * ShowKeyboardShortcuts with no added logic.
 */
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Handlers;

public sealed class KeyboardShortcutsModalHandler : ModalHandlerBase
{
    public override ModalType Type => ModalType.KeyboardShortcuts;

    public override void Show(ModalViewModel viewModel)
    {
        viewModel.ShowKeyboardShortcuts();
    }
}
