/*
 * Converts points between screen positions in DIPs and editor world coordinates, using the pan
 * offset and zoom level held here. In canvas pixels, a world point sits at world * zoom + half the
 * canvas + pan. Dividing by canvas pixel width over DIP width turns that into DIPs. Any change to
 * pan or zoom raises ViewportChanged.
 */
using System;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;

namespace ZenteVia.Presentation.Viewport;

public class ComponentEditorViewport : IComponentEditorViewport
{
    private float _panX;
    private float _panY;
    private float _zoomLevel = ComponentEditorConstants.Viewport.DefaultZoom;

    public float PanX { 
        get => _panX; 
        set 
        { 
            // Changes under 0.0001 are ignored and raise no event.
            if (Math.Abs(_panX - value) > 0.0001f)
            {
                _panX = value;
                ViewportChanged?.Invoke(this, EventArgs.Empty);
            }
        } 
    }
    public float PanY { 
        get => _panY; 
        set 
        { 
            if (Math.Abs(_panY - value) > 0.0001f)
            {
                _panY = value;
                ViewportChanged?.Invoke(this, EventArgs.Empty);
            }
        } 
    }
    public float ZoomLevel { 
        get => _zoomLevel; 
        set 
        {
            // The value is clamped before the comparison, so asking for a zoom past a limit while
            // already at that limit raises nothing.
            float clamped = Math.Clamp(value, MinZoom, MaxZoom);
            if (Math.Abs(_zoomLevel - clamped) > 0.0001f)
            {
                _zoomLevel = clamped;
                ViewportChanged?.Invoke(this, EventArgs.Empty);
            }
        } 
    }
    public float MinZoom => ComponentEditorConstants.Viewport.MinZoom;
    public float MaxZoom => ComponentEditorConstants.Viewport.MaxZoom;

    public event EventHandler? ViewportChanged;

    public Vector2 ScreenToWorld(float screenDIPX, float screenDIPY, float canvasPixelWidth, float canvasPixelHeight, float dipWidth)
    {
        // Example: 200 pixels over 100 DIPs gives a scale of 2. DIP x 60 becomes pixel 120;
        // subtracting the 100-pixel centre and a pan of 0, then dividing by zoom 2, gives world x
        // 10.
        float dpiScale = dipWidth > 0 ? (canvasPixelWidth / dipWidth) : 1.0f;
        float pixelX = screenDIPX * dpiScale;
        float pixelY = screenDIPY * dpiScale;
        return new Vector2(
            (pixelX - (canvasPixelWidth / 2.0f) - PanX) / ZoomLevel,
            (pixelY - (canvasPixelHeight / 2.0f) - PanY) / ZoomLevel
        );
    }

    public Vector2 WorldToScreen(Vector2 world, float canvasPixelWidth, float canvasPixelHeight, float dipWidth)
    {
        float dpiScale = dipWidth > 0 ? (canvasPixelWidth / dipWidth) : 1.0f;
        float pixelX = world.X * ZoomLevel + (canvasPixelWidth / 2.0f) + PanX;
        float pixelY = world.Y * ZoomLevel + (canvasPixelHeight / 2.0f) + PanY;
        return new Vector2(pixelX / dpiScale, pixelY / dpiScale);
    }

    public void ZoomAtPoint(float factor, float? centerDIPX, float? centerDIPY, float canvasPixelWidth, float canvasPixelHeight, float dipWidth, float dipHeight)
    {
        float oldZoom = ZoomLevel;
        float newZoom = Math.Clamp(ZoomLevel * factor, MinZoom, MaxZoom);
        // Returns without an event when clamping leaves the zoom unchanged.
        if (Math.Abs(newZoom - oldZoom) <= 0.0001f) return;

        float dpiScale = dipWidth > 0 ? (canvasPixelWidth / dipWidth) : 1.0f;
        // With no point given, the zoom centres on the canvas middle.
        float centerDipX = centerDIPX ?? (dipWidth > 0 ? dipWidth / 2.0f : (canvasPixelWidth / (2.0f * dpiScale)));
        float centerDipY = centerDIPY ?? (dipHeight > 0 ? dipHeight / 2.0f : (canvasPixelHeight / (2.0f * dpiScale)));

        float px = centerDipX * dpiScale;
        float py = centerDipY * dpiScale;

        // This must run before the fields change, because it reads the old zoom. The new pan then
        // maps this world point back to the same pixel, which keeps it under the cursor.
        Vector2 worldBefore = ScreenToWorld(centerDipX, centerDipY, canvasPixelWidth, canvasPixelHeight, dipWidth);

        // The fields are set directly so that one event covers both pan and zoom.
        _panX = px - (canvasPixelWidth / 2.0f) - worldBefore.X * newZoom;
        _panY = py - (canvasPixelHeight / 2.0f) - worldBefore.Y * newZoom;
        _zoomLevel = newZoom;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Pan(float deltaPixelX, float deltaPixelY)
    {
        // Deltas are in canvas pixels, and the event fires even when both are zero.
        _panX += deltaPixelX;
        _panY += deltaPixelY;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Reset()
    {
        _panX = 0.0f;
        _panY = 0.0f;
        _zoomLevel = ComponentEditorConstants.Viewport.DefaultZoom;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ResetZoom()
    {
        // Pan is kept, unlike in Reset.
        _zoomLevel = ComponentEditorConstants.Viewport.DefaultZoom;
        ViewportChanged?.Invoke(this, EventArgs.Empty);
    }
}
