namespace ZenteVia.Presentation.Messages;

/// <summary>
/// The zoom steps offered by the toolbar.
/// </summary>
public enum ZoomAction
{
    In,
    Out,
    Fit,
    Actual
}

/// <summary>
/// Asks the main view model to run one zoom step.
/// </summary>
public sealed record RequestZoomMessage(ZoomAction Action);

/// <summary>
/// Asks the main view model to set the viewport scale directly.
/// </summary>
public sealed record RequestSetZoomLevelMessage(float Scale);
