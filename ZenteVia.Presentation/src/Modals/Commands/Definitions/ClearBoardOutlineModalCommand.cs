/*
 * Maps the name "ClearBoardOutlineCommand" to a new synchronous RelayCommand that calls
 * ClearBoardOutline on the given modal view model.
 */
using ZenteVia.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ZenteVia.Presentation.Modals.Commands.Definitions;

public sealed class ClearBoardOutlineModalCommand : IModalActionCommand
{
    public string CommandName => "ClearBoardOutlineCommand";

    public ICommand CreateCommand(ModalViewModel viewModel)
    {
        return new RelayCommand(viewModel.ClearBoardOutline);
    }
}
