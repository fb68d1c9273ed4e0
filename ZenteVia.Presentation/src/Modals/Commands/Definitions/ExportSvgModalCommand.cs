/*
 * Maps the name "ExportSvgCommand" to a new AsyncRelayCommand that runs ExportSvgAsync on the
 * given modal view model when executed.
 */
using ZenteVia.Presentation.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace ZenteVia.Presentation.Modals.Commands.Definitions;

public sealed class ExportSvgModalCommand : IModalActionCommand
{
    public string CommandName => "ExportSvgCommand";

    public ICommand CreateCommand(ModalViewModel viewModel)
    {
        return new AsyncRelayCommand(viewModel.ExportSvgAsync);
    }
}
