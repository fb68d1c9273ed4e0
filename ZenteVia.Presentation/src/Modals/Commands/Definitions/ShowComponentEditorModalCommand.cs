/*
 * Maps the name "ShowComponentEditorCommand" to a new synchronous RelayCommand that calls
 * ShowComponentEditor on the given modal view model.
 */
using ZenteVia.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ZenteVia.Presentation.Modals.Commands.Definitions;

public sealed class ShowComponentEditorModalCommand : IModalActionCommand
{
    public string CommandName => "ShowComponentEditorCommand";

    public ICommand CreateCommand(ModalViewModel viewModel)
    {
        return new RelayCommand(viewModel.ShowComponentEditor);
    }
}
