#if WINDOWS
using Microsoft.UI.Xaml.Input;
using System.Runtime.InteropServices;
using WindowsControls = Microsoft.UI.Xaml.Controls;
using WindowsUI = Microsoft.UI.Xaml;

namespace ZenteVia.MAUI.Services.Platform;

public sealed class WindowsMainPagePlatformHelper : DefaultMainPagePlatformHelper
{
    private WindowsUI.UIElement? _targetNative;
    private WindowsUI.Input.KeyEventHandler? _keyDownHandlerNative;

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    public override void AttachKeyboardShortcuts(Microsoft.Maui.Controls.Window window, Action<int, bool, bool> onKeyAction)
    {
        try
        {
            var nativeWindow = window.Handler?.PlatformView as WindowsUI.Window;
            var root = nativeWindow?.Content;

            if (root is null)
                return;                 

            if (ReferenceEquals(_targetNative, root) &&
                _keyDownHandlerNative is not null)
            {
                return;                 
            }

            DetachKeyboardShortcuts();
            _targetNative = root;
            _keyDownHandlerNative = (sender, e) =>
            {
                if (sender is WindowsUI.UIElement element)
                {
                    var focusedElement = WindowsUI.Input.FocusManager.GetFocusedElement(element.XamlRoot);

                    if (focusedElement is WindowsControls.TextBox || PropertyInputFocusTracker.IsAnyInputFocused)
                    {
                        var key = (int)e.Key;
                        if (key == 0xBB || key == 0x6B) 
                        {
                            if (PropertyInputFocusTracker.IsNumericInputFocused)
                            {
                                PropertyInputFocusTracker.StepNumericValue(true);
                                e.Handled = true;
                                return;
                            }
                        }
                        else if (key == 0xBD || key == 0x6D) 
                        {
                            if (PropertyInputFocusTracker.IsNumericInputFocused)
                            {
                                PropertyInputFocusTracker.StepNumericValue(false);
                                e.Handled = true;
                                return;
                            }
                        }
                        return;
                    }
                }

                var isControlDown = (GetAsyncKeyState(0x11) & 0x8000) != 0;
                var isShiftDown = (GetAsyncKeyState(0x10) & 0x8000) != 0;
                onKeyAction((int)e.Key, isControlDown, isShiftDown);
                var isNavigationKey = e.Key is Windows.System.VirtualKey.Tab
                    or Windows.System.VirtualKey.Enter
                    or Windows.System.VirtualKey.Left
                    or Windows.System.VirtualKey.Up
                    or Windows.System.VirtualKey.Right
                    or Windows.System.VirtualKey.Down;
                e.Handled = isControlDown || !isNavigationKey;
            };

            root.KeyDown += _keyDownHandlerNative;
        }
        catch { }

    }

    public override void DetachKeyboardShortcuts()
    {
        try
        {
            if (_targetNative is not null && _keyDownHandlerNative is not null)
            {
                _targetNative.KeyDown -= _keyDownHandlerNative;
                _keyDownHandlerNative = null;
                _targetNative = null;
            }
        }
        catch { }
    }
}
#endif
