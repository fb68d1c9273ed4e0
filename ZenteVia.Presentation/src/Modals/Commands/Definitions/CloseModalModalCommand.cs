/*
 * Maps the name "CloseModalCommand" to a new synchronous RelayCommand that calls CloseModal on the
 * given modal view model.
 */
using ZenteVia.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ZenteVia.Presentation.Modals.Commands.Definitions;

public sealed class CloseModalModalCommand : IModalActionCommand
{
    public string CommandName => "CloseModalCommand";

    public ICommand CreateCommand(ModalViewModel viewModel)
    {
        return new RelayCommand(viewModel.CloseModal);
    }
}
