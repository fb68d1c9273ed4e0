#if WINDOWS
using ZenteVia.Domain.Models;
using Microsoft.UI.Input;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using WindowsPlatform = Microsoft.UI.Xaml;

#pragma warning disable CA1416 

namespace ZenteVia.MAUI.Services.Platform;

public static class WindowsCursorHelper
{
    private static readonly PropertyInfo? _protectedCursorProperty =
        typeof(WindowsPlatform.UIElement).GetProperty(
            "ProtectedCursor",
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

    private static readonly Dictionary<CanvasCursorType, InputSystemCursor> _cursorCache = new();

    private static CanvasCursorType? _lastCursorType;

    private static WeakReference<WindowsPlatform.UIElement>? _lastElement;

    private const int IDC_ARROW = 32512;
    private const int IDC_HAND = 32649;
    private const int IDC_CROSS = 32515;
    private const int IDC_SIZEALL = 32646;

    [DllImport("user32.dll")]
    private static extern IntPtr SetCursor(IntPtr hCursor);

    [DllImport("user32.dll")]
    private static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

    public static void SetCursor(WindowsPlatform.UIElement? element, CanvasCursorType cursorType)
    {
        try
        {
            if (element == null) return;

            if (_lastCursorType == cursorType && _lastElement?.TryGetTarget(out var lastElem) == true && lastElem == element)
                return;

            _lastCursorType = cursorType;
            _lastElement = new WeakReference<WindowsPlatform.UIElement>(element);

            if (!_cursorCache.TryGetValue(cursorType, out var inputCursor))
            {
                InputSystemCursorShape shape = cursorType switch
                {
                    CanvasCursorType.Hand => InputSystemCursorShape.Hand,
                    CanvasCursorType.Cross => InputSystemCursorShape.Cross,
                    CanvasCursorType.Move => InputSystemCursorShape.SizeAll,
                    _ => InputSystemCursorShape.Arrow
                };

                inputCursor = InputSystemCursor.Create(shape);
                _cursorCache[cursorType] = inputCursor;
            }

            if (_protectedCursorProperty != null)
            {
                _protectedCursorProperty.SetValue(element, inputCursor);
            }

            var cursorId = cursorType switch
            {
                CanvasCursorType.Hand => IDC_HAND,
                CanvasCursorType.Cross => IDC_CROSS,
                CanvasCursorType.Move => IDC_SIZEALL,
                _ => IDC_ARROW
            };

            var hCursor = LoadCursor(IntPtr.Zero, cursorId);
            if (hCursor != IntPtr.Zero)
            {
                SetCursor(hCursor);
            }
        }
        catch { }
    }
}
#endif
