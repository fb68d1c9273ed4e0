/*
 * Holds pan and zoom for the editor canvas and converts between screen DIP coordinates and world
 * coordinates, using canvas pixel size and DIP width to relate the two spaces.
 */
using ZenteVia.Domain.ValueObjects;
using System;

namespace ZenteVia.Presentation.Viewport;

public interface IComponentEditorViewport
{
    float PanX { get; set; }
    float PanY { get; set; }
    float ZoomLevel { get; set; }
    
    float MinZoom { get; }
    float MaxZoom { get; }

    /// <summary>
    /// ViewportChanged lets views redraw after pan or zoom changes.
    /// </summary>
    event EventHandler? ViewportChanged;

    Vector2 ScreenToWorld(float screenDIPX, float screenDIPY, float canvasPixelWidth, float canvasPixelHeight, float dipWidth);
    Vector2 WorldToScreen(Vector2 world, float canvasPixelWidth, float canvasPixelHeight, float dipWidth);
    
    /// <summary>
    /// Zooms by factor about a DIP point; the center coordinates are nullable, so a call may omit a
    /// point.
    /// </summary>
    void ZoomAtPoint(float factor, float? centerDIPX, float? centerDIPY, float canvasPixelWidth, float canvasPixelHeight, float dipWidth, float dipHeight);
    /// <summary>
    /// Pan deltas are in pixels, unlike the DIP inputs of the other methods.
    /// </summary>
    void Pan(float deltaPixelX, float deltaPixelY);
    void Reset();
    void ResetZoom();
}
