using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Viewport;

/// <summary>
/// Converts between screen pixels and circuit coordinates, and calculates viewport state.
/// </summary>
public interface IPCBCanvasViewport
{
    /// <summary>
    /// Screen pixel → circuit coordinate conversion.
    /// </summary>
    Vector2 ScreenToWorld(Vector2 screenPoint, ViewportState viewport);

    /// <summary>
    /// Circuit coordinate → screen pixel conversion.
    /// </summary>
    Vector2 WorldToScreen(Vector2 worldPoint, ViewportState viewport, float dpiScale);

    /// <summary>
    /// Zoom at center position. Clamps to minScale–maxScale (default 1.0–50.0).
    /// </summary>
    ViewportState Zoom(ViewportState current, float scaleDelta, Vector2 center, float minScale = 1f, float maxScale = 50f);

    /// <summary>
    /// Pan by delta amount.
    /// </summary>
    ViewportState Pan(ViewportState current, Vector2 delta);

    /// <summary>
    /// Calculate DPI scale ratio.
    /// </summary>
    float CalculateDpiScale(float pixelWidth, float dipWidth);

    /// <summary>
    /// Calculate visible bounds (worldMinX, worldMinY, worldMaxX, worldMaxY) of current ViewportState.
    /// </summary>
    (float worldMinX, float worldMinY, float worldMaxX, float worldMaxY) CalculateVisibleBounds(
        ViewportState viewport, float pixelWidth, float pixelHeight, float dpiScale);
}
