/*
 * Maps the name "UploadBoardOutlineCommand" to a new AsyncRelayCommand that runs
 * UploadBoardOutlineAsync on the given view model when executed.
 */
using ZenteVia.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ZenteVia.Presentation.Modals.Commands.Definitions;

public sealed class UploadBoardOutlineModalCommand : IModalActionCommand
{
    public string CommandName => "UploadBoardOutlineCommand";

    public ICommand CreateCommand(ModalViewModel viewModel)
    {
        return new AsyncRelayCommand(viewModel.UploadBoardOutlineAsync);
    }
}
