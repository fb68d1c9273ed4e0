/*
 * Maps the name "ExportGrblCommand" to a new AsyncRelayCommand that runs ExportGrblAsync on the
 * given modal view model when executed.
 */
using ZenteVia.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ZenteVia.Presentation.Modals.Commands.Definitions;

public sealed class ExportGrblModalCommand : IModalActionCommand
{
    public string CommandName => "ExportGrblCommand";

    public ICommand CreateCommand(ModalViewModel viewModel)
    {
        return new AsyncRelayCommand(viewModel.ExportGrblAsync);
    }
}
