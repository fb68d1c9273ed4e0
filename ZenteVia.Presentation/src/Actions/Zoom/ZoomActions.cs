using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Actions.Zoom;

/// <summary>
/// Each class ties one ZoomAction value to a MainViewModel method. These four cover In, Out, Fit
/// and Actual.
/// </summary>
public sealed class ZoomInAction : IZoomAction
{
    public ZoomAction Action => ZoomAction.In;

    public void Execute(MainViewModel viewModel) => viewModel.ZoomIn();
}

public sealed class ZoomOutAction : IZoomAction
{
    public ZoomAction Action => ZoomAction.Out;

    public void Execute(MainViewModel viewModel) => viewModel.ZoomOut();
}

public sealed class ZoomToFitAction : IZoomAction
{
    public ZoomAction Action => ZoomAction.Fit;

    public void Execute(MainViewModel viewModel) => viewModel.ZoomToFit();
}

public sealed class ZoomActualAction : IZoomAction
{
    public ZoomAction Action => ZoomAction.Actual;

    /// <summary>
    /// Actual maps to ResetZoom, not to a method named after it.
    /// </summary>
    public void Execute(MainViewModel viewModel) => viewModel.ResetZoom();
}
