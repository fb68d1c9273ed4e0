using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Actions.Zoom;

/// <summary>
/// Runs one zoom step on the main view model.
/// </summary>
public interface IZoomAction
{
    ZoomAction Action { get; }

    void Execute(MainViewModel viewModel);
}

/// <summary>
/// Looks up the zoom action for a zoom step.
/// </summary>
public interface IZoomActionRegistry
{
    void Register(IZoomAction action);

    IZoomAction GetStrategy(ZoomAction action);
}
