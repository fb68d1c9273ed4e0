using System.Windows.Input;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Modals.Commands;

/// <summary>
/// Builds one command of the modal view model; CommandName is the property it is bound to.
/// </summary>
public interface IModalActionCommand
{
    string CommandName { get; }

    ICommand CreateCommand(ModalViewModel viewModel);
}
