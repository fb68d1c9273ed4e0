using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Actions.Export;

/// <summary>
/// Runs the export of one format on the main view model.
/// </summary>
public interface IExportAction
{
    ExportFormat Format { get; }

    Task ExecuteAsync(MainViewModel viewModel);
}

/// <summary>
/// Looks up the export action for a format.
/// </summary>
public interface IExportActionRegistry
{
    void Register(IExportAction action);

    IExportAction GetStrategy(ExportFormat format);
}
