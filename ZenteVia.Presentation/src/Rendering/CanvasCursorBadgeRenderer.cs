/*
 * Draws a small circular badge beside a cursor position on a SkiaSharp canvas, with a border color
 * and icon chosen by the badge type. All paints and the font are created once in the constructor
 * and reused on every DrawBadge call. The border paint is shared, so each case sets its color just
 * before drawing the border. Dispose releases these SkiaSharp objects.
 */
using System;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering
{
    public sealed class CanvasCursorBadgeRenderer : IDisposable
    {
        private readonly SKPaint _shadowPaint;
        private readonly SKPaint _bgPaint;
        private readonly SKPaint _borderPaint;
        private readonly SKPaint _whitePaint;
        private readonly SKPaint _greenPaint;
        private readonly SKPaint _amberPaint;
        private readonly SKPaint _amberStrokePaint;
        private readonly SKFont _textFont;
        
        private bool _disposed = false;
        /// <summary>
        /// Starts disabled only on iOS when not running as Mac Catalyst, because IsIOS also reports
        /// true under Mac Catalyst.
        /// </summary>
        private bool _isEnabled = !OperatingSystem.IsIOS() || OperatingSystem.IsMacCatalyst();

        public CanvasCursorBadgeRenderer()
        {
            _shadowPaint = new SKPaint
            {
                Color = new SKColor(0, 0, 0, 110),
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 2.5f)
            };

            _bgPaint = new SKPaint
            {
                Color = new SKColor(15, 23, 42, 235), // Dark slate background
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };

            _borderPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.4f,
                IsAntialias = true
            };

            _whitePaint = new SKPaint
            {
                Color = new SKColor(248, 250, 252), // Clean white
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };

            _greenPaint = new SKPaint
            {
                Color = new SKColor(16, 185, 129), // Emerald-500
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2.4f,
                StrokeCap = SKStrokeCap.Round,
                IsAntialias = true
            };

            _amberPaint = new SKPaint
            {
                Color = new SKColor(251, 191, 36), // Amber-400
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };

            _amberStrokePaint = new SKPaint
            {
                Color = new SKColor(251, 191, 36), // Amber-400
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.6f,
                IsAntialias = true
            };

            // Bold typeface from the monospace family that CanvasGridRenderer reports for the
            // platform, at size 13 with scale 1 and no skew. It is used only to measure and draw
            // the modifier-key label.
            _textFont = new SKFont(SKTypeface.FromFamilyName(Rendering.CanvasGridRenderer.GetPlatformMonospaceFontName(), SKFontStyle.Bold), 13.0f, 1.0f, 0.0f);
        }

        /// <summary>
        /// Setting this to true on plain iOS has no visible effect, because DrawBadge has its own
        /// platform check.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }

        /// <summary>
        /// The badge center sits 15 units right of and below the cursor. For example, screenPos
        /// (100, 50) gives center (115, 65). With canvasWidth 120, 115 + 11.5 + 2 = 128.5 exceeds
        /// it, so baseX becomes 100 - 11.5 - 6 = 82.5, left of the cursor. Leaving a size at
        /// float.MaxValue skips that axis's check.
        /// </summary>
        public void DrawBadge(SKCanvas canvas, Vector2 screenPos, CanvasCursorBadgeType badgeType, float canvasWidth = float.MaxValue, float canvasHeight = float.MaxValue)
        {
            if (!IsEnabled || badgeType == CanvasCursorBadgeType.None) 
                return;

            // Badges are never drawn on iOS outside Mac Catalyst.
            if (OperatingSystem.IsIOS() && !OperatingSystem.IsMacCatalyst())
            {
                return;
            }

            float size = 11.5f; 
            float baseX = screenPos.X + 15.0f;
            float baseY = screenPos.Y + 15.0f;

            // Move the badge to the other side of the cursor when it would overflow the canvas
            if (canvasWidth < float.MaxValue && baseX + size + 2 > canvasWidth)
            {
                baseX = screenPos.X - size - 6.0f;
            }
            if (canvasHeight < float.MaxValue && baseY + size + 2 > canvasHeight)
            {
                baseY = screenPos.Y - size - 6.0f;
            }

            // Draw soft shadow
            canvas.DrawCircle(baseX, baseY + 1.5f, size + 0.5f, _shadowPaint);
            // Draw badge background
            canvas.DrawCircle(baseX, baseY, size, _bgPaint);

            // Any type without a case here gets only the shadow and the dark background, with no
            // border or icon.
            switch (badgeType)
            {
                case CanvasCursorBadgeType.Hand:
                    // Alpha 240 keeps the border slightly translucent over whatever lies under the
                    // badge.
                    _borderPaint.Color = new SKColor(168, 85, 247, 240); // Purple-500
                    canvas.DrawCircle(baseX, baseY, size, _borderPaint);
                    DrawMouseIcon(canvas, baseX, baseY);
                    break;

                case CanvasCursorBadgeType.Plus:
                    _borderPaint.Color = new SKColor(16, 185, 129, 240); // Emerald-500
                    canvas.DrawCircle(baseX, baseY, size, _borderPaint);
                    DrawPlusIcon(canvas, baseX, baseY);
                    break;

                case CanvasCursorBadgeType.Junction:
                    _borderPaint.Color = new SKColor(245, 158, 11, 240); // Amber-500
                    canvas.DrawCircle(baseX, baseY, size, _borderPaint);
                    DrawKeyboardIcon(canvas, baseX, baseY);
                    break;
            }
        }

        /// <summary>
        /// The outline is built from offsets around the badge center, spanning about 5.2 left to
        /// 6.4 up. This keeps it well inside the 11.5 radius, and it is filled solid white.
        /// </summary>
        private void DrawMouseIcon(SKCanvas canvas, float cx, float cy)
        {
            using var path = new SKPath();
            
            // Pointing hand outline
            path.MoveTo(cx - 2.8f, cy + 4.8f);
            path.LineTo(cx + 3.0f, cy + 4.8f);
            path.LineTo(cx + 3.8f, cy + 0.2f);
            path.LineTo(cx + 3.8f, cy - 2.8f);
            // Each 180-degree arc rounds the top of one finger between two vertical edges. Because
            // forceMoveTo is false, each arc joins the previous point with a line, keeping the
            // outline one closed shape.
            path.ArcTo(new SKRect(cx + 2.2f, cy - 3.8f, cx + 3.8f, cy - 2.2f), 0, -180, false);
            path.LineTo(cx + 2.2f, cy - 4.6f);
            path.ArcTo(new SKRect(cx + 0.6f, cy - 5.6f, cx + 2.2f, cy - 4.0f), 0, -180, false);
            path.LineTo(cx + 0.6f, cy - 5.4f);
            path.ArcTo(new SKRect(cx - 1.0f, cy - 6.4f, cx + 0.6f, cy - 4.8f), 0, -180, false);
            path.LineTo(cx - 1.0f, cy - 4.6f);
            path.ArcTo(new SKRect(cx - 2.6f, cy - 5.6f, cx - 1.0f, cy - 4.0f), 0, -180, false);
            path.LineTo(cx - 2.6f, cy - 0.6f);
            path.LineTo(cx - 4.6f, cy + 0.4f);
            // This arc rounds the end of the thumb, which sticks out to the left.
            path.ArcTo(new SKRect(cx - 5.2f, cy - 0.4f, cx - 4.0f, cy + 1.2f), 90, 180, false);
            path.LineTo(cx - 2.8f, cy + 2.2f);
            path.Close();
            
            canvas.DrawPath(path, _whitePaint);
        }

        private void DrawPlusIcon(SKCanvas canvas, float cx, float cy)
        {
            // Each bar is 9.6 long and centered on the badge, and the paint's round caps soften
            // the ends.
            canvas.DrawLine(cx - 4.8f, cy, cx + 4.8f, cy, _greenPaint);
            canvas.DrawLine(cx, cy - 4.8f, cx, cy + 4.8f, _greenPaint);
        }

        private void DrawKeyboardIcon(SKCanvas canvas, float cx, float cy)
        {
            // The label comes from CanvasGridRenderer and depends on the platform.
            string label = Rendering.CanvasGridRenderer.GetPlatformModifierKeyPrefix();

            var bounds = new SKRect();
            _textFont.MeasureText(label, out bounds);
            
            // The measured bounds are relative to the text origin, so subtracting their midpoint
            // centers the glyphs on the badge. For example, a MidX of 4 places the origin at cx -
            // 4. The extra -0.5 nudges the text up slightly.
            float textX = cx - bounds.MidX;
            float textY = cy - bounds.MidY - 0.5f;
            
            canvas.DrawText(label, textX, textY, SKTextAlign.Left, _textFont, _amberPaint);
            
            // Draw subtle inner ring
            canvas.DrawCircle(cx, cy, 7.8f, _amberStrokePaint);
        }

        public void Dispose()
        {
            // The flag makes a second Dispose call a no-op.
            if (_disposed) return;
            _disposed = true;

            _shadowPaint.Dispose();
            _bgPaint.Dispose();
            _borderPaint.Dispose();
            _whitePaint.Dispose();
            _greenPaint.Dispose();
            _amberPaint.Dispose();
            _amberStrokePaint.Dispose();
            _textFont.Dispose();
        }
    }
}
