using System;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Viewport
{
    /// <summary>
    /// Implementation of IPCBCanvasViewport.
    /// Encapsulates all viewport calculations, transformations, and DPI scaling.
    /// </summary>
    public class PCBCanvasViewport : IPCBCanvasViewport
    {
        /// <summary>
        /// Converts screen coordinates to world coordinates.
        /// Takes into account: pan (X, Y) and zoom (Scale).
        /// </summary>
        /// <param name="screenPoint">Point on screen (pixels)</param>
        /// <param name="viewport">Current viewport state</param>
        /// <returns>Point in world space (mm)</returns>
        public Vector2 ScreenToWorld(Vector2 screenPoint, ViewportState viewport)
        {
            // A null state or non-positive scale would divide by zero or flip the axes, so the
            // point is returned unchanged.
            if (viewport == null || viewport.Scale <= 0)
                return screenPoint;

            // Only pan and zoom are undone here, so screenPoint is read in the same units as X and
            // Y. E.g. X 100, Scale 10, screen 150 gives world 5.
            float worldX = (screenPoint.X - viewport.X) / viewport.Scale;
            float worldY = (screenPoint.Y - viewport.Y) / viewport.Scale;

            return new Vector2(worldX, worldY);
        }

        /// <summary>
        /// Converts world coordinates to screen coordinates.
        /// Takes into account: pan (X, Y), zoom (Scale), and DPI scaling.
        /// </summary>
        /// <param name="worldPoint">Point in world space (mm)</param>
        /// <param name="viewport">Current viewport state</param>
        /// <param name="dpiScale">DPI scale factor (1.0 = 96 DPI, 1.25 = 120 DPI, 1.5 = 144 DPI, 2.0 = 192 DPI)</param>
        /// <returns>Point on screen (pixels)</returns>
        public Vector2 WorldToScreen(Vector2 worldPoint, ViewportState viewport, float dpiScale)
        {
            if (viewport == null)
                return worldPoint;

            // First apply zoom and pan
            float screenX = worldPoint.X * viewport.Scale + viewport.X;
            float screenY = worldPoint.Y * viewport.Scale + viewport.Y;

            // Then scale for DPI
            screenX *= dpiScale;
            // DPI is applied after pan, so X and Y are in DIPs. E.g. world 5, Scale 10, X 100,
            // dpiScale 1.5 gives (50 + 100) * 1.5 = 225 pixels.
            screenY *= dpiScale;

            return new Vector2(screenX, screenY);
        }

        /// <summary>
        /// Zooms the viewport centered at a specific point.
        /// </summary>
        /// <param name="current">Current viewport state</param>
        /// <param name="scaleDelta">Scale multiplier (e.g., 1.1 for zoom in, 0.9 for zoom out)</param>
        /// <param name="center">Point to zoom around (usually mouse position in world space)</param>
        /// <param name="minScale">Minimum allowed scale (default 1.0)</param>
        /// <param name="maxScale">Maximum allowed scale (default 50.0)</param>
        /// <returns>New viewport state with updated zoom</returns>
        public ViewportState Zoom(ViewportState current, float scaleDelta, Vector2 center, float minScale = 1.0f, float maxScale = 50.0f)
        {
            // A null state falls back to pan 0,0 and Scale 10, the same default Pan uses.
            if (current == null)
                current = new ViewportState { X = 0, Y = 0, Scale = 10.0f };

            float oldScale = current.Scale;
            // Clamps the product to the limits; if minScale exceeds maxScale, minScale wins.
            float newScale = Math.Max(minScale, Math.Min(maxScale, oldScale * scaleDelta));

            // Skip negligible scale changes
            if (Math.Abs(newScale - oldScale) < 0.001f)
                return current;

            // Calculate zoom center offset
            float scaleFactor = newScale / oldScale;
            // Keeps the point under center fixed on screen, so center is read in the same units as
            // X and Y, not world units. E.g. X 0, Scale 10 to 20, center 100 gives X -100, and
            // world 10 still lands at 100.
            float newX = center.X - (center.X - current.X) * scaleFactor;
            float newY = center.Y - (center.Y - current.Y) * scaleFactor;

            // current is never modified; the negligible-change path returns the same instance.
            return new ViewportState
            {
                X = newX,
                Y = newY,
                Scale = newScale
            };
        }

        /// <summary>
        /// Pans the viewport by a delta in screen pixels.
        /// </summary>
        /// <param name="current">Current viewport state</param>
        /// <param name="delta">Pan delta in screen pixels</param>
        /// <returns>New viewport state with updated pan position</returns>
        public ViewportState Pan(ViewportState current, Vector2 delta)
        {
            if (current == null)
                current = new ViewportState { X = 0, Y = 0, Scale = 10.0f };

            return new ViewportState
            {
                X = current.X + delta.X,
                Y = current.Y + delta.Y,
                Scale = current.Scale
            };
        }

        /// <summary>
        /// Calculates DPI scale from pixel width and DIP width.
        /// </summary>
        /// <param name="pixelWidth">Width in pixels from PixelSize</param>
        /// <param name="dipWidth">Width in DIP from Bounds</param>
        /// <returns>DPI scale multiplier (1.0, 1.25, 1.5, 2.0, etc)</returns>
        public float CalculateDpiScale(float pixelWidth, float dipWidth)
        {
            // Written as a negated test so NaN, zero and negative widths all fall back to 1.0.
            if (!(dipWidth > 0))
                return 1.0f;

            // E.g. 2880 pixels over 1440 DIPs gives 2.0.
            return pixelWidth / dipWidth;
        }

        /// <summary>
        /// Calculates the visible world bounds on screen.
        /// Returns the rectangular area in world space that is currently visible.
        /// </summary>
        /// <param name="viewport">Current viewport state</param>
        /// <param name="pixelWidth">Canvas width in pixels</param>
        /// <param name="pixelHeight">Canvas height in pixels</param>
        /// <param name="dpiScale">DPI scale factor</param>
        /// <returns>Min X, Min Y, Max X, Max Y of visible area in world space</returns>
        public (float worldMinX, float worldMinY, float worldMaxX, float worldMaxY) CalculateVisibleBounds(
            ViewportState viewport,
            float pixelWidth,
            float pixelHeight,
            float dpiScale)
        {
            // Zero or negative scale or dpiScale would divide by zero, so an empty rectangle at
            // the origin is returned.
            if (viewport == null || viewport.Scale <= 0 || dpiScale <= 0)
                return (0, 0, 0, 0);

            // Adjust for DIP awareness
            float dipWidth = pixelWidth / dpiScale;
            float dipHeight = pixelHeight / dpiScale;

            // Calculate visible bounds in world space
            float minX = (-viewport.X) / viewport.Scale;
            // The canvas top-left is screen 0, so its world coordinate is minus the pan over
            // Scale.
            float minY = (-viewport.Y) / viewport.Scale;
            float maxX = minX + (dipWidth / viewport.Scale);
            // E.g. X -200, Scale 10, 1920 pixels at dpiScale 1.5 gives minX 20, a width of 1280
            // DIPs and maxX 148.
            float maxY = minY + (dipHeight / viewport.Scale);

            return (minX, minY, maxX, maxY);
        }
    }
}
