using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Actions.Export;

/// <summary>
/// Each class ties one format to its MainViewModel export method. A new format needs a class like
/// these before GetStrategy can find it.
/// </summary>
public sealed class SvgExportAction : IExportAction
{
    public ExportFormat Format => ExportFormat.Svg;

    public Task ExecuteAsync(MainViewModel viewModel) => viewModel.ExportSvgAsync();
}

public sealed class GerberExportAction : IExportAction
{
    public ExportFormat Format => ExportFormat.Gerber;

    public Task ExecuteAsync(MainViewModel viewModel) => viewModel.ExportGerberAsync();
}

public sealed class GrblExportAction : IExportAction
{
    public ExportFormat Format => ExportFormat.Grbl;

    public Task ExecuteAsync(MainViewModel viewModel) => viewModel.ExportGrblAsync();
}
