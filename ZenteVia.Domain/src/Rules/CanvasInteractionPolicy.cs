/*
 * Decides from a mouse-button bit mask and two modifier flags whether a canvas drag should pan or
 * counts as a plain left-click. It also snaps a drag endpoint to the nearest 45-degree direction
 * from its start point.
 */
using System;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Rules;

public static class CanvasInteractionPolicy
{
    public const ulong LeftMouseButtonMask = 1UL << 0;
    public const ulong RightMouseButtonMask = 1UL << 1;
    public const ulong MiddleMouseButtonMask = 1UL << 2;

    /// <summary>
    /// The pan tool or a held space key pans regardless of buttons. Otherwise right or middle pans
    /// even with left held, so mask 0b011 gives true, while left alone or no button gives false.
    /// </summary>
    public static bool ShouldPan(ulong mouseButtons, bool isSpaceDown = false, bool isPanToolActive = false)
    {
        if (isPanToolActive || isSpaceDown)
        {
            return true;
        }

        bool isRightDown = (mouseButtons & RightMouseButtonMask) != 0UL;
        bool isMiddleDown = (mouseButtons & MiddleMouseButtonMask) != 0UL;

        if ((mouseButtons & LeftMouseButtonMask) != 0UL && !isRightDown && !isMiddleDown)
        {
            return false;
        }

        return isRightDown || isMiddleDown;
    }

    public static bool IsLeftClickOnly(ulong mouseButtons)
    {
        bool isLeftDown = (mouseButtons & LeftMouseButtonMask) != 0UL;
        bool isRightDown = (mouseButtons & RightMouseButtonMask) != 0UL;
        bool isMiddleDown = (mouseButtons & MiddleMouseButtonMask) != 0UL;

        return isLeftDown && !isRightDown && !isMiddleDown;
    }

    public static Vector2 SnapToStraightAngle(Vector2 start, Vector2 current)
    {
        // 始点～現在地の方向
        float dx = current.X - start.X;
        float dy = current.Y - start.Y;

        // 角度の検知範囲外
        if (Math.Abs(dx) < 0.0001f && Math.Abs(dy) < 0.0001f) return current;

        // 現在の角度(ラジアン)
        float angle = MathF.Atan2(dy, dx);

        // 角度スナップのため、45度(π/4)単位で丸める
        float snappedAngle = MathF.Round(angle / (MathF.PI / 4f)) * (MathF.PI / 4f);

        // スナップ先の座標
        float dist = MathF.Sqrt(dx * dx + dy * dy);
        // The length is kept and only the direction moves: start (0,0) and current (3,1) give
        // about 18.4 degrees, which rounds to 0, so the result is about (3.16, 0).
        return new Vector2(
            start.X + dist * MathF.Cos(snappedAngle),
            start.Y + dist * MathF.Sin(snappedAngle)
        );
    }
}
