/*
 * Adds macOS input handling for the board canvas on top of the null implementation. It does this
 * in two ways: UIKit gesture recognizers on the canvas and its input overlay, and one process-wide
 * native event monitor reached through the Objective-C runtime. The recognizers turn
 * non-primary-button drags into pans, pinches into step-by-step zooms, and direct or stylus
 * touches on pins or routing into immediate pointer calls. The monitor sees key, scroll and
 * non-primary mouse events first and routes them to focused text inputs, the component editor, the
 * main page or the active canvas. Events it handles are swallowed by returning zero. The monitor,
 * its target canvas and its pan state live in static fields that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using UIKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Application.ViewModels;
using ZenteVia.MAUI.Views;
using ZenteVia.Domain.Rules;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// Button state, modifier flags and the native hooks are all read from the process-wide event
/// class. Instances hold only the recognizers they attached, so that Detach can remove them again.
/// </summary>
public sealed class MacPCBCanvasPlatformInput : NullPCBCanvasPlatformInput
{
    /// <summary>
    /// Bit masks tested against modifier flag words. Shift is read for IsShiftDown, and Command or
    /// Control marks a key press as a shortcut in the monitor.
    /// </summary>
    private const nuint ShiftKeyMask = 1 << 17;
    private const nuint ControlKeyMask = 1 << 18;
    private const nuint CommandKeyMask = 1 << 20;

    /// <summary>
    /// Event type values compared with the result of the type selector in HandleMonitoredEvent.
    /// Only these types, and not the mouse-moved bit in the mask, have branches there.
    /// </summary>
    private const nuint NSEventTypeRightMouseDown = 3;
    private const nuint NSEventTypeRightMouseUp = 4;
    private const nuint NSEventTypeRightMouseDragged = 7;
    private const nuint NSEventTypeKeyDown = 10;
    private const nuint NSEventTypeScrollWheel = 22;
    private const nuint NSEventTypeOtherMouseDown = 25;
    private const nuint NSEventTypeOtherMouseUp = 26;
    private const nuint NSEventTypeOtherMouseDragged = 27;

    // Right/other mouse down, up and dragged, mouse moved, key down and scroll wheel
    private const nuint MonitoredEventMask =
        (1 << 3) | (1 << 4) | (1 << 5) | (1 << 7) | (1 << 10) | (1 << 22) | (1 << 25) | (1 << 26) | (1 << 27);

    /// <summary>
    /// Virtual key codes tested in the key-down branch: both delete keys delete the canvas
    /// selection, and the plus and minus pairs step a focused numeric input.
    /// </summary>
    private const ushort KeyCodeDelete = 51;
    private const ushort KeyCodeForwardDelete = 117;
    private const ushort KeyCodeEquals = 24;
    private const ushort KeyCodeKeypadPlus = 69;
    private const ushort KeyCodeMinus = 27;
    private const ushort KeyCodeKeypadMinus = 78;

    /// <summary>
    /// Set by Attach and cleared by Detach. It is null between those calls, and
    /// CheckAndHandleMacPan then does nothing.
    /// </summary>
    private PCBCanvasView? _canvasView;
    /// <summary>
    /// One list per recognizer kind. The Any checks in EnsureMacPanGestureInstalled use them so
    /// that each platform view gets at most one recognizer of each kind.
    /// </summary>
    private readonly List<RightMousePanGestureRecognizer> _recognizers = [];
    private readonly List<ImmediateRouteGestureRecognizer> _immediateRouteRecognizers = [];
    private readonly List<CanvasPinchGestureRecognizer> _canvasPinchRecognizers = [];

    public override bool IsMiddlePanActive => IsMacMiddlePanActive();
    public override bool IsShiftDown => (GetCurrentModifierFlags() & ShiftKeyMask) != 0;

    /// <summary>
    /// The order matters: _canvasView must be set first, because the gesture install step returns
    /// early while it is null. The static monitor is installed only on the first call, and later
    /// calls only change which canvas it targets.
    /// </summary>
    public override void Attach(PCBCanvasView canvasView, Grid inputOverlay, SKCanvasView canvasControl)
    {
        _canvasView = canvasView;
        EnsureMacPanGestureInstalled();
        InstallGlobalEventMonitors(_canvasView);
    }

    public override void Detach()
    {
        // Each recognizer is taken off its view before it is disposed. The lists are then cleared
        // so that a later Attach installs fresh ones. The static monitor and
        // _activeGlobalCanvasView are not touched here.
        foreach (var recognizer in _recognizers)
        {
            recognizer.View?.RemoveGestureRecognizer(recognizer);
            recognizer.Dispose();
        }
        _recognizers.Clear();

        foreach (var recognizer in _immediateRouteRecognizers)
        {
            recognizer.View?.RemoveGestureRecognizer(recognizer);
            recognizer.Dispose();
        }
        _immediateRouteRecognizers.Clear();

        foreach (var recognizer in _canvasPinchRecognizers)
        {
            recognizer.View?.RemoveGestureRecognizer(recognizer);
            recognizer.Dispose();
        }
        _canvasPinchRecognizers.Clear();

        _canvasView = null;
    }

    public override bool IsRightClick(PointerEventArgs e)
    {
        // The live button state decides first. Button values 2 or 4 count as a right click, and a
        // held primary bit (1) rules one out, before any native event is inspected.
        var buttons = GetPressedMouseButtons();
        if ((buttons & 2) != 0 || (buttons & 4) != 0)
        {
            return true;
        }

        if ((buttons & 1) != 0)
        {
            return false;
        }

        // With no button state to go on, the code looks for a native object. It tries the platform
        // args themselves, then the property named by StringCache.pcb_1, then the one named by
        // StringCache.pcb_2. The first handle found is used.
        var platformArgs = e.PlatformArgs;
        if (platformArgs == null)
        {
            return false;
        }

        try
        {
            var eventPtr = IntPtr.Zero;
            if (platformArgs is NSObject nsObj)
            {
                eventPtr = nsObj.Handle;
            }
            else
            {
                var nativeView = platformArgs.GetType().GetProperty(StringCache.pcb_1)?.GetValue(platformArgs) as NSObject;
                if (nativeView != null) eventPtr = nativeView.Handle;
                else
                {
                    var nativeEvent = platformArgs.GetType().GetProperty(StringCache.pcb_2)?.GetValue(platformArgs) as NSObject;
                    if (nativeEvent != null) eventPtr = nativeEvent.Handle;
                }
            }

            // The selector from StringCache.pcb_3 is sent to the found handle, and a result of 1
            // or 2 is taken as a right click. Any fault from reflection or messaging falls through
            // to false.
            if (eventPtr != IntPtr.Zero)
            {
                var sel = sel_registerName(StringCache.pcb_3);
                var m = objc_msgSend(eventPtr, sel);
                if (m == 1 || m == 2)
                {
                    return true;
                }
            }
        }
        catch
        {
            // Silently swallow native event property inspection faults.
        }

        return false;
    }

    /// <summary>
    /// Called on pointer moves. It forwards the point to the canvas pan only while button 2 or 4 is
    /// held, and it returns whether it did so, so the caller can skip its normal handling.
    /// </summary>
    public override bool CheckAndHandleMacPan(SKPoint currentPoint)
    {
        if (_canvasView == null)
        {
            return false;
        }

        var buttons = GetPressedMouseButtons();
        if ((buttons & 2) != 0 || (buttons & 4) != 0)
        {
            _canvasView.HandleMacPanMove(currentPoint);
            return true;
        }

        return false;
    }

    public override bool ShouldBlockLeftPan()
    {
        // The canvas interaction policy decides whether the button word means the primary button
        // alone, which keeps left-button drags from panning.
        return CanvasInteractionPolicy.IsLeftClickOnly(GetPressedMouseButtons());
    }

    public override bool IsPanButtonPressed()
    {
        var buttons = GetPressedMouseButtons();
        return (buttons & 2) != 0 || (buttons & 4) != 0;
    }

    /// <summary>
    /// Window coordinates come in with a bottom-left origin. For example, with a window 800 points
    /// high, windowY 100 becomes UIKit Y 700 before being converted into the canvas view's space.
    /// The caller's fallback is returned when there is no window or a fault occurs.
    /// </summary>
    public override bool IsWindowPointInside(double windowX, double windowY, SKCanvasView canvasView, bool fallback)
    {
        try
        {
            var platformView = canvasView?.Handler?.PlatformView as UIView;
            if (platformView?.Window != null)
            {
                // Flip AppKit Y to UIKit Y
                var uiPoint = new CGPoint(windowX, (double)platformView.Window.Bounds.Height - windowY);
                var viewPoint = platformView.ConvertPointFromView(uiPoint, null);
                return platformView.Bounds.Contains(viewPoint);
            }
        }
        catch { }

        return fallback;
    }

    /// <summary>
    /// Uses the same Y flip and conversion as IsWindowPointInside, but returns the view-local
    /// point. It returns null instead of a fallback when the view is not in a window.
    /// </summary>
    public override Vector2? GetCanvasPointFromWindow(double windowX, double windowY, SKCanvasView canvasView)
    {
        try
        {
            var platformView = canvasView?.Handler?.PlatformView as UIView;
            if (platformView?.Window != null)
            {
                var uiPoint = new CGPoint(windowX, (double)platformView.Window.Bounds.Height - windowY);
                var viewPoint = platformView.ConvertPointFromView(uiPoint, null);
                return new Vector2((float)viewPoint.X, (float)viewPoint.Y);
            }
        }
        catch { }

        return null;
    }

    /// <summary>
    /// The canvas view gets only a pan recognizer. The input overlay gets pan, immediate-route and
    /// pinch recognizers. A view whose handler has no platform UIView yet is skipped, and calling
    /// this again only adds what is still missing.
    /// </summary>
    private void EnsureMacPanGestureInstalled()
    {
        try
        {
            if (_canvasView == null)
            {
                return;
            }

            var canvasViewHandler = _canvasView.CanvasView.Handler?.PlatformView as UIView;
            var inputOverlayHandler = _canvasView.InputOverlay.Handler?.PlatformView as UIView;

            if (canvasViewHandler != null && !_recognizers.Any(r => r.View == canvasViewHandler))
            {
                var recognizer = new RightMousePanGestureRecognizer(_canvasView);
                canvasViewHandler.AddGestureRecognizer(recognizer);
                _recognizers.Add(recognizer);
            }

            if (inputOverlayHandler != null && !_recognizers.Any(r => r.View == inputOverlayHandler))
            {
                var recognizer = new RightMousePanGestureRecognizer(_canvasView);
                inputOverlayHandler.AddGestureRecognizer(recognizer);
                _recognizers.Add(recognizer);
            }

            if (inputOverlayHandler != null && !_immediateRouteRecognizers.Any(r => r.View == inputOverlayHandler))
            {
                var route = new ImmediateRouteGestureRecognizer(_canvasView);
                inputOverlayHandler.AddGestureRecognizer(route);
                _immediateRouteRecognizers.Add(route);
            }

            if (inputOverlayHandler != null && !_canvasPinchRecognizers.Any(r => r.View == inputOverlayHandler))
            {
                var pinch = new CanvasPinchGestureRecognizer(_canvasView);
                inputOverlayHandler.AddGestureRecognizer(pinch);
                _canvasPinchRecognizers.Add(pinch);
            }
        }
        catch (Exception)
        {
            // Ignore setup failures
        }
    }

    /// <summary>
    /// Pans the canvas for drags with a non-primary button or with two touches. Each change is
    /// turned into a delta, and every way out of the gesture ends the canvas pan.
    /// </summary>
    public sealed class RightMousePanGestureRecognizer : UIPanGestureRecognizer
    {
        private readonly PCBCanvasView _canvasView;

        public RightMousePanGestureRecognizer(PCBCanvasView view)
        {
            _canvasView = view;
            // The recognizer takes touches at once and cancels them in the view. Allowing up to
            // two touches lets a two-finger trackpad drag pan without any button.
            CancelsTouchesInView = true;
            DelaysTouchesBegan = false;
            DelaysTouchesEnded = false;
            MinimumNumberOfTouches = 1;
            MaximumNumberOfTouches = 2;

            // Refuses to begin while only the primary button is down, so left drags stay with
            // selection and routing.
            ShouldBegin = _ =>
            {
                if (CanvasInteractionPolicy.IsLeftClickOnly(GetPressedMouseButtons()))
                {
                    return false;
                }

                return true;
            };

            AddTarget(HandleAction);
        }

        public override void TouchesBegan(NSSet touches, UIEvent? evt)
        {
            // Primary-button events fail straight away. For example, a plain left click on the
            // overlay never becomes a pan and reaches the other handlers.
            if (evt != null && evt.ButtonMask == UIEventButtonMask.Primary)
            {
                State = UIGestureRecognizerState.Failed;
                return;
            }

            var pressedButtons = GetPressedMouseButtons();
            if (CanvasInteractionPolicy.IsLeftClickOnly(pressedButtons))
            {
                State = UIGestureRecognizerState.Failed;
                return;
            }

            // A single touch needs the secondary button in the event mask, or button 2 or 4 in the
            // live state. A two-touch begin skips this check.
            if ((int)touches.Count == 1)
            {
                bool isPanButtonActive = (evt != null && (evt.ButtonMask & UIEventButtonMask.Secondary) != 0) ||
                                         (pressedButtons & 2) != 0 || (pressedButtons & 4) != 0;
                if (!isPanButtonActive)
                {
                    State = UIGestureRecognizerState.Failed;
                    return;
                }
            }

            // The base class is told about the touches only when a UIEvent is present.
            if (evt != null)
            {
                base.TouchesBegan(touches, evt);
            }
        }

        /// <summary>
        /// EndMacPan is called in both end paths, in addition to the Ended state in HandleAction,
        /// so the canvas pan is closed however the touches finish.
        /// </summary>
        public override void TouchesEnded(NSSet touches, UIEvent? evt)
        {
            base.TouchesEnded(touches, evt);
            _canvasView.EndMacPan();
        }

        public override void TouchesCancelled(NSSet touches, UIEvent? evt)
        {
            base.TouchesCancelled(touches, evt);
            _canvasView.EndMacPan();
        }

        private void HandleAction()
        {
            // The button state is checked again on every callback. A primary-only press seen
            // mid-gesture ends the pan at once.
            var pressedButtons = GetPressedMouseButtons();
            if (CanvasInteractionPolicy.IsLeftClickOnly(pressedButtons))
            {
                _canvasView.EndMacPan();
                return;
            }

            if (State == UIGestureRecognizerState.Began)
            {
                _canvasView.BeginMacPan();
            }
            else if (State == UIGestureRecognizerState.Changed)
            {
                // The translation is reset to zero after it is read, so each Changed callback
                // gives only the movement since the last one. For example, moves of 5 then 8
                // points give deltas 5 and 3 instead of 5 and 8.
                var translation = TranslationInView(View);
                SetTranslation(CGPoint.Empty, View);

                _canvasView.OnMacDeltaPan((float)translation.X, (float)translation.Y);
            }
            else if (State == UIGestureRecognizerState.Ended ||
                     State == UIGestureRecognizerState.Cancelled ||
                     State == UIGestureRecognizerState.Failed)
            {
                _canvasView.EndMacPan();
            }
        }
    }

    /// <summary>
    /// Turns pinch gestures into zoom calls on the canvas. Each change passes a scale factor
    /// relative to the last change, together with the pinch centre in view coordinates.
    /// </summary>
    public sealed class CanvasPinchGestureRecognizer : UIPinchGestureRecognizer
    {
        private readonly PCBCanvasView _canvasView;

        public CanvasPinchGestureRecognizer(PCBCanvasView view)
        {
            _canvasView = view;
            CancelsTouchesInView = true;
            DelaysTouchesBegan = false;
            DelaysTouchesEnded = false;

            // Lets the pinch run together with any pan recognizer, so a two-finger gesture can pan
            // and zoom at the same time.
            ShouldRecognizeSimultaneously = (_, other) => other is UIPanGestureRecognizer;

            AddTarget(HandleAction);
        }

        private void HandleAction()
        {
            if (State == UIGestureRecognizerState.Began)
            {
                var loc = LocationInView(View);
                var pt = new Vector2((float)loc.X, (float)loc.Y);
                _canvasView.BeginPinch(pt);
            }
            else if (State == UIGestureRecognizerState.Changed)
            {
                var loc = LocationInView(View);
                var pt = new Vector2((float)loc.X, (float)loc.Y);

                // Scale is set back to 1 after it is read, so each update is an incremental
                // factor. For example, 1.05 followed by 1.02 means the canvas multiplies its zoom
                // by each of these in turn.
                float incrementalScale = (float)Scale;
                Scale = 1.0f;
                _canvasView.UpdatePinch(incrementalScale, pt);
            }
            else if (State == UIGestureRecognizerState.Ended ||
                     State == UIGestureRecognizerState.Cancelled)
            {
                _canvasView.EndPinch();
            }
        }
    }

    /// <summary>
    /// Claims a single direct or stylus touch that starts on a pin or on routing, and passes its
    /// down, move, up and cancel to the canvas in world coordinates. Anything else makes the
    /// recognizer fail so that other handlers get the touches.
    /// </summary>
    public sealed class ImmediateRouteGestureRecognizer : UIGestureRecognizer
    {
        private readonly PCBCanvasView _canvasView;
        /// <summary>
        /// The one touch being followed. Later touches are ignored while it is set, and it is
        /// cleared on end, cancel and Reset.
        /// </summary>
        private UITouch? _trackingTouch;

        public ImmediateRouteGestureRecognizer(PCBCanvasView view)
        {
            _canvasView = view;
            CancelsTouchesInView = true;
            DelaysTouchesBegan = false;
            DelaysTouchesEnded = false;
        }

        public override void TouchesBegan(NSSet touches, UIEvent? evt)
        {
            base.TouchesBegan(touches, evt);

            if (_trackingTouch != null)
            {
                return;
            }

            // More than one touch, whether in this set or anywhere in the event, fails the
            // recognizer and tells the canvas to drop any multi-touch action it has started.
            if (touches.Count > 1 || (evt?.AllTouches != null && evt.AllTouches.Count > 1))
            {
                State = UIGestureRecognizerState.Failed;
                _canvasView.CancelMultiTouchAction();
                return;
            }

            foreach (var touchObj in touches)
            {
                if (touchObj is not UITouch touch)
                    continue;

                // Mouse and other indirect touches are skipped here. If no touch qualifies, the
                // loop ends and the state falls to Failed.
                if (touch.Type != UITouchType.Direct && touch.Type != UITouchType.Stylus)
                {
                    continue;
                }

                // Falls back to the canvas's platform view when the recognizer is not attached to
                // a view.
                var view = View ?? _canvasView.CanvasView.Handler?.PlatformView as UIView;
                var loc = touch.LocationInView(view);
                var screenPt = new Vector2((float)loc.X, (float)loc.Y);

                // The canvas hit test gives the world point, so the down call uses it as is. Moves
                // and ups convert through ScreenToWorld instead.
                if (_canvasView.IsPinOrRoutingAtScreen(screenPt, out var worldPt))
                {
                    _trackingTouch = touch;
                    State = UIGestureRecognizerState.Began;
                    _canvasView.HandleImmediatePointerDown(worldPt);
                    return;
                }
            }

            State = UIGestureRecognizerState.Failed;
        }

        public override void TouchesMoved(NSSet touches, UIEvent? evt)
        {
            base.TouchesMoved(touches, evt);
            // Movement of other touches is ignored, so only the touch that began on a pin or
            // routing drives HandleImmediatePointerMove.
            if (_trackingTouch == null || !touches.Contains(_trackingTouch))
            {
                return;
            }

            var view = View ?? _canvasView.CanvasView.Handler?.PlatformView as UIView;
            var loc = _trackingTouch.LocationInView(view);
            var screenPt = new Vector2((float)loc.X, (float)loc.Y);
            var worldPt = _canvasView.ScreenToWorld(screenPt);

            State = UIGestureRecognizerState.Changed;
            _canvasView.HandleImmediatePointerMove(worldPt);
        }

        public override void TouchesEnded(NSSet touches, UIEvent? evt)
        {
            base.TouchesEnded(touches, evt);
            if (_trackingTouch == null || !touches.Contains(_trackingTouch))
            {
                return;
            }

            var view = View ?? _canvasView.CanvasView.Handler?.PlatformView as UIView;
            var loc = _trackingTouch.LocationInView(view);
            var screenPt = new Vector2((float)loc.X, (float)loc.Y);
            var worldPt = _canvasView.ScreenToWorld(screenPt);

            // The tracked touch is cleared before the up call, so a new touch can be claimed even
            // if the canvas handler does more work.
            _trackingTouch = null;
            State = UIGestureRecognizerState.Ended;
            _canvasView.HandleImmediatePointerUp(worldPt);
        }

        public override void TouchesCancelled(NSSet touches, UIEvent? evt)
        {
            base.TouchesCancelled(touches, evt);
            if (_trackingTouch != null && touches.Contains(_trackingTouch))
            {
                _trackingTouch = null;
                State = UIGestureRecognizerState.Cancelled;
                _canvasView.HandleImmediatePointerCancel();
            }
        }

        public override void Reset()
        {
            base.Reset();
            _trackingTouch = null;
        }
    }

    public static nuint GetPressedMouseButtons()
    {
        try
        {
            // Sends the class-level selector named by StringCache.pcb_5 to the native event class
            // named by StringCache.pcb_4. If the class is missing or the call throws, the result
            // is 0 and every button test reads as not pressed.
            var nsEventClass = objc_getClass(StringCache.pcb_4);
            if (nsEventClass != IntPtr.Zero)
            {
                var sel = sel_registerName(StringCache.pcb_5);
                return objc_msgSend_NSUInteger(nsEventClass, sel);
            }
        }
        catch { }
        return (nuint)0;
    }

    /// <summary>
    /// Works like GetPressedMouseButtons with the selector from StringCache.pcb_6. Shift and the
    /// shortcut checks test its bits against the masks above.
    /// </summary>
    public static nuint GetCurrentModifierFlags()
    {
        try
        {
            var nsEventClass = objc_getClass(StringCache.pcb_4);
            if (nsEventClass != IntPtr.Zero)
            {
                var sel = sel_registerName(StringCache.pcb_6);
                return objc_msgSend_NSUInteger(nsEventClass, sel);
            }
        }
        catch { }
        return (nuint)0;
    }

    public static bool IsMacMiddlePanActive()
    {
        var buttons = GetPressedMouseButtons();
        return (buttons & 2) != 0 || (buttons & 4) != 0;
    }

    /// <summary>
    /// Each objc_msgSend binding gives the same native entry a different managed signature,
    /// matching the return type or arguments of the selector it is used with.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern nuint objc_msgSend_NSUInteger(IntPtr receiver, IntPtr selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_getClass")]
    private static extern IntPtr objc_getClass(string name);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "object_getClassName")]
    private static extern IntPtr object_getClassName(IntPtr obj);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName")]
    private static extern IntPtr sel_registerName(string name);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr_IntPtr_NSUInteger_IntPtr(IntPtr receiver, IntPtr selector, nuint type, IntPtr handler);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern double objc_msgSend_double(IntPtr receiver, IntPtr selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern CGPoint objc_msgSend_CGPoint(IntPtr receiver, IntPtr selector);

    /// <summary>
    /// The signature of the monitor's invoke function: the block pointer first, then the event. The
    /// returned pointer is either the event or zero.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate IntPtr NSEventMonitorBlock(IntPtr block, IntPtr eventPtr);

    /// <summary>
    /// Lays out an Objective-C block literal in the field order the block ABI expects: class
    /// pointer, flags, reserved, invoke function and descriptor.
    /// </summary>
    private struct BlockLiteralFixed
    {
        public IntPtr isa;
        public int flags;
        public int reserved;
        public IntPtr invoke;
        public IntPtr descriptor;
    }

    private struct BlockDescriptor
    {
        public nuint reserved;
        public nuint size;
    }

    /// <summary>
    /// Static, so one native monitor serves every instance. _monitorBlockCallback keeps the
    /// delegate alive, because native code holds only its function pointer.
    /// </summary>
    private static IntPtr _keyEventBlockPtr = IntPtr.Zero;
    private static IntPtr _keyEventMonitor = IntPtr.Zero;
    private static NSEventMonitorBlock? _monitorBlockCallback;

    private static PCBCanvasView? _activeGlobalCanvasView;

    /// <summary>
    /// Last window positions and active flags for monitor-driven drags: one pair for the main
    /// canvas and one for the component editor. Each drag event turns these into deltas.
    /// </summary>
    private static CGPoint _panLastPoint;
    private static bool _isPanning;
    private static CGPoint _editorPanLastPoint;
    private static bool _isEditorPanning;

    /// <summary>
    /// The target view is always updated when one is given, but the monitor is created only once: a
    /// non-zero _keyEventMonitor returns early.
    /// </summary>
    private static void InstallGlobalEventMonitors(PCBCanvasView? view)
    {
        if (view != null)
        {
            _activeGlobalCanvasView = view;
        }

        if (_keyEventMonitor != IntPtr.Zero)
        {
            return;
        }

        try
        {
            // The block's class pointer is looked up as an export from a native library. Both the
            // library and the symbol are named by StringCache entries.
            var globalBlockClass = NativeLibrary.GetExport(NativeLibrary.Load(StringCache.pcb_7), StringCache.pcb_8);

            _monitorBlockCallback = HandleMonitoredEvent;
            var invokePtr = Marshal.GetFunctionPointerForDelegate(_monitorBlockCallback);

            // The descriptor gives the size of the block literal. The descriptor and the block are
            // both written to unmanaged memory, which this code never frees, so they stay valid
            // for as long as the monitor can call them.
            var blockDescriptor = new BlockDescriptor
            {
                reserved = 0,
                size = (nuint)Marshal.SizeOf<BlockLiteralFixed>()
            };
            var descriptorPtr = Marshal.AllocHGlobal(Marshal.SizeOf<BlockDescriptor>());
            Marshal.StructureToPtr(blockDescriptor, descriptorPtr, false);

            var fixedStaticBlock = new BlockLiteralFixed
            {
                isa = globalBlockClass,
                flags = 0x30000000,
                reserved = 0,
                invoke = invokePtr,
                descriptor = descriptorPtr
            };

            _keyEventBlockPtr = Marshal.AllocHGlobal(Marshal.SizeOf<BlockLiteralFixed>());
            Marshal.StructureToPtr(fixedStaticBlock, _keyEventBlockPtr, false);

            var nsEventClass = objc_getClass(StringCache.pcb_4);
            if (nsEventClass != IntPtr.Zero)
            {
                var sel = sel_registerName(StringCache.pcb_9);
                // The selector from StringCache.pcb_9 is sent with the monitored event mask and
                // the block. The pointer it returns is kept, so the monitor is only installed
                // once.
                _keyEventMonitor = objc_msgSend_IntPtr_IntPtr_NSUInteger_IntPtr(nsEventClass, sel, MonitoredEventMask, _keyEventBlockPtr);
            }
        }
        catch
        {
            // Silently ignore native monitor bridging failures
        }
    }

    /// <summary>
    /// Decides whether a native event belongs to the component editor. editorPage is always set to
    /// the active editor, even when the result is false, and the key handler uses that for its
    /// shortcut context check.
    /// </summary>
    private static bool IsEventForComponentEditor(IntPtr eventPtr, CGPoint windowPoint, out ComponentEditorPage? editorPage)
    {
        editorPage = ComponentEditorPage.ActiveInstance;
        if (editorPage == null)
        {
            return false;
        }

        try
        {
            // A hit on the editor's own area settles it first. Then the event window's delegate is
            // checked: its name accepts the event when it contains StringCache.pcb_13 and rejects
            // it when it contains StringCache.pcb_14.
            if (editorPage.IsWindowPointInside((double)windowPoint.X, (double)windowPoint.Y))
            {
                return true;
            }

            var windowSel = sel_registerName(StringCache.pcb_10);
            var eventWindow = objc_msgSend_IntPtr(eventPtr, windowSel);
            if (eventWindow != IntPtr.Zero)
            {
                var delegateSel = sel_registerName(StringCache.pcb_11);
                var windowDelegate = objc_msgSend_IntPtr(eventWindow, delegateSel);
                if (windowDelegate != IntPtr.Zero)
                {
                    var nameSel = sel_registerName(StringCache.pcb_12);
                    var namePtr = objc_msgSend_IntPtr(windowDelegate, nameSel);
                    if (namePtr != IntPtr.Zero)
                    {
                        var name = Marshal.PtrToStringUTF8(namePtr);
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (name.Contains(StringCache.pcb_13, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }

                            if (name.Contains(StringCache.pcb_14, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                        }
                    }
                }

                // The selector from StringCache.pcb_15 maps a UIKit window handle to the native
                // window, which is compared with the event's window. The editor's window matching
                // wins first.
                var nsWindowSel = sel_registerName(StringCache.pcb_15);

                var editorView = editorPage.Handler?.PlatformView as UIView;
                if (editorView != null && editorView.Window != null)
                {
                    var editorNsWindow = objc_msgSend_IntPtr(editorView.Window.Handle, nsWindowSel);
                    if (editorNsWindow != IntPtr.Zero && editorNsWindow == eventWindow)
                    {
                        return true;
                    }
                }

                // If the event is in the main canvas's native window, it counts as an editor event
                // only when the editor shares that UIKit window.
                var canvasPlatformView = _activeGlobalCanvasView?.CanvasView?.Handler?.PlatformView as UIView;
                if (canvasPlatformView != null && canvasPlatformView.Window != null)
                {
                    var canvasNsWindow = objc_msgSend_IntPtr(canvasPlatformView.Window.Handle, nsWindowSel);
                    if (canvasNsWindow != IntPtr.Zero && canvasNsWindow == eventWindow)
                    {
                        var editorPlatformView = editorPage.Handler?.PlatformView as UIView;
                        if (editorPlatformView != null && editorPlatformView.Window == canvasPlatformView.Window)
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }

            // The same point test runs a second time as a last check. It is reached when the event
            // has no window, or when none of the window checks decided.
            if (editorPage.IsWindowPointInside((double)windowPoint.X, (double)windowPoint.Y))
            {
                return true;
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// There are three tests, in order: the focus tracker; the class name of the event window's
    /// first responder against three StringCache fragments; and a walk over every view of every
    /// connected window scene.
    /// </summary>
    private static bool IsTextInputFocused(IntPtr eventPtr)
    {
        try
        {
            if (PropertyInputFocusTracker.IsAnyInputFocused)
            {
                return true;
            }

            if (eventPtr != IntPtr.Zero)
            {
                var windowSel = sel_registerName(StringCache.pcb_10);
                var eventWindow = objc_msgSend_IntPtr(eventPtr, windowSel);
                if (eventWindow != IntPtr.Zero)
                {
                    var responderSel = sel_registerName(StringCache.pcb_16);
                    var firstResponder = objc_msgSend_IntPtr(eventWindow, responderSel);
                    if (firstResponder != IntPtr.Zero)
                    {
                        var classNamePtr = object_getClassName(firstResponder);
                        if (classNamePtr != IntPtr.Zero)
                        {
                            var className = Marshal.PtrToStringAnsi(classNamePtr) ?? StringCache.pcb_17;
                            if (className.Contains(StringCache.pcb_18, StringComparison.OrdinalIgnoreCase) ||
                                className.Contains(StringCache.pcb_19, StringComparison.OrdinalIgnoreCase) ||
                                className.Contains(StringCache.pcb_20, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            var scenes = UIApplication.SharedApplication?.ConnectedScenes?.ToArray();
            if (scenes != null)
            {
                foreach (var scene in scenes)
                {
                    if (scene is UIWindowScene windowScene)
                    {
                        foreach (var window in windowScene.Windows)
                        {
                            if (HasFocusedTextInput(window))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Depth-first search of the view tree. A first responder counts when it is a UIKit text field
    /// or text view, or when its type name contains the StringCache.pcb_18 fragment.
    /// </summary>
    private static bool HasFocusedTextInput(UIView? view)
    {
        if (view == null)
        {
            return false;
        }

        if (view.IsFirstResponder)
        {
            if (view is UITextField || view is UITextView ||
                view.GetType().Name.Contains(StringCache.pcb_18, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        foreach (var subview in view.Subviews)
        {
            if (HasFocusedTextInput(subview))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs for every monitored event. Type and location are read first, and the editor check runs
    /// before any branch, key events included. An IntPtr.Zero return swallows the event, and any
    /// fault passes it through unchanged.
    /// </summary>
    private static IntPtr HandleMonitoredEvent(IntPtr block, IntPtr eventPtr)
    {
        try
        {
            if (eventPtr == IntPtr.Zero)
            {
                return eventPtr;
            }

            var typeSel = sel_registerName(StringCache.pcb_21);
            var eventType = objc_msgSend_NSUInteger(eventPtr, typeSel);
            var locationSel = sel_registerName(StringCache.pcb_22);
            var location = objc_msgSend_CGPoint(eventPtr, locationSel);
            var isEditorEvent = IsEventForComponentEditor(eventPtr, location, out var editorPage);

            if (eventType == NSEventTypeKeyDown)
            {
                var keyCodeSel = sel_registerName(StringCache.pcb_23);
                // Only the low 16 bits of the key code are kept, which is the width of the ushort
                // key constants.
                var keyCode = (ushort)(objc_msgSend_NSUInteger(eventPtr, keyCodeSel) & 0xFFFF);
                var modifiersSel = sel_registerName(StringCache.pcb_6);
                var modifiers = objc_msgSend_NSUInteger(eventPtr, modifiersSel);
                bool commandDown = (modifiers & CommandKeyMask) != 0;
                bool controlDown = (modifiers & ControlKeyMask) != 0;
                bool hasShortcutModifier = commandDown | controlDown;

                // Without Command or Control, a focused text input keeps its keys. Delete and
                // other keys pass through, and plus or minus steps a focused numeric input on the
                // main thread and swallow the event.
                if ((PropertyInputFocusTracker.IsAnyInputFocused || IsTextInputFocused(eventPtr)) && !hasShortcutModifier)
                {
                    if (keyCode == KeyCodeDelete || keyCode == KeyCodeForwardDelete)
                    {
                        return eventPtr;
                    }

                    bool increment = keyCode == KeyCodeEquals || keyCode == KeyCodeKeypadPlus;
                    bool decrement = keyCode == KeyCodeMinus || keyCode == KeyCodeKeypadMinus;
                    if (increment | decrement)
                    {
                        if (PropertyInputFocusTracker.IsNumericInputFocused)
                        {
                            MainThread.BeginInvokeOnMainThread(() => PropertyInputFocusTracker.StepNumericValue(increment));
                            return IntPtr.Zero;
                        }

                        return eventPtr;
                    }

                    return eventPtr;
                }

                // Once text focus has been ruled out, key routing goes in order: the editor when
                // the event is its own, then the editor when it is the active shortcut context,
                // then the main page, and finally canvas deletion. The first handler that accepts
                // the key swallows it.
                if (isEditorEvent && editorPage != null)
                {
                    if (editorPage.HandleMacKeyDown(keyCode, modifiers))
                    {
                        return IntPtr.Zero;
                    }

                    return eventPtr;
                }

                if (editorPage != null && editorPage.IsActiveShortcutContext)
                {
                    if (editorPage.HandleMacKeyDown(keyCode, modifiers))
                    {
                        return IntPtr.Zero;
                    }

                    return eventPtr;
                }

                if (MainPage.ActiveInstance?.HandleMacKeyDown(keyCode, modifiers) ?? false)
                {
                    return IntPtr.Zero;
                }

                // Delete and forward delete reach the canvas only when no earlier handler took
                // them, and they are always swallowed here.
                if (_activeGlobalCanvasView != null)
                {
                    if (keyCode == KeyCodeDelete || keyCode == KeyCodeForwardDelete)
                    {
                        _activeGlobalCanvasView.DeleteSelected();
                        return IntPtr.Zero;
                    }
                }

                return eventPtr;
            }

            if (isEditorEvent && editorPage != null)
            {
                if (eventType == NSEventTypeScrollWheel)
                {
                    var deltaYSel = sel_registerName(StringCache.pcb_24);
                    var deltaXSel = sel_registerName(StringCache.pcb_25);
                    double deltaX = objc_msgSend_double(eventPtr, deltaXSel);
                    double deltaY = objc_msgSend_double(eventPtr, deltaYSel);
                    // The vertical scroll delta is used unless it is effectively zero (0.0001 or
                    // less), in which case the horizontal delta is used.
                    double delta = Math.Abs(deltaY) > 0.0001 ? deltaY : deltaX;

                    // An open shortcuts modal takes every editor scroll event. The delta is
                    // multiplied by 2.5, so 4 scrolls by 10.
                    if (editorPage.IsShortcutsModalOpen)
                    {
                        if (Math.Abs(delta) > 0.0001)
                        {
                            editorPage.ScrollShortcutsByDelta((float)delta * 2.5f);
                        }

                        return IntPtr.Zero;
                    }

                    if (editorPage.TryGetCanvasPoint((double)location.X, (double)location.Y, out var canvasPoint))
                    {
                        if (Math.Abs(delta) > 0.0001)
                        {
                            // Positive delta zooms in by 1.15 and anything else zooms out by 0.87.
                            // For example, a delta of -3 gives 0.87 at the canvas point under the
                            // pointer. A zero delta over the canvas passes the event through.
                            float zoomFactor = delta > 0d ? 1.15f : 0.87f;
                            editorPage.ZoomAtPoint(zoomFactor, canvasPoint);
                            return IntPtr.Zero;
                        }
                    }
                    else
                    {
                        return eventPtr;
                    }
                }
                else if (eventType == NSEventTypeRightMouseDown || eventType == NSEventTypeOtherMouseDown)
                {
                    // A non-primary press starts an editor pan only over its canvas. The window
                    // location is kept so that later drags can be turned into deltas.
                    if (editorPage.TryGetCanvasPoint((double)location.X, (double)location.Y, out var downPoint))
                    {
                        _editorPanLastPoint = location;
                        _isEditorPanning = true;
                        editorPage.HandlePointerDown(downPoint, true);
                        return IntPtr.Zero;
                    }
                }
                else if (eventType == NSEventTypeRightMouseUp || eventType == NSEventTypeOtherMouseUp)
                {
                    if (_isEditorPanning)
                    {
                        _isEditorPanning = false;
                        // The up point is taken even when it lies outside the canvas, so an editor
                        // pan always gets its pointer-up.
                        editorPage.TryGetCanvasPoint((double)location.X, (double)location.Y, out var upPoint);
                        editorPage.HandlePointerUp(upPoint, true);
                        return IntPtr.Zero;
                    }
                }
                else if (eventType == NSEventTypeRightMouseDragged || eventType == NSEventTypeOtherMouseDragged)
                {
                    if (_isEditorPanning)
                    {
                        // Window Y grows upwards, so the Y difference is negated. For example, a
                        // move from (100,200) to (110,190) pans by dx 10 and dy 10. Zero moves are
                        // not forwarded but are still swallowed.
                        float dx = (float)(location.X - _editorPanLastPoint.X);
                        float dy = (float)(-(location.Y - _editorPanLastPoint.Y));
                        _editorPanLastPoint = location;
                        if (dx != 0f || dy != 0f)
                        {
                            editorPage.OnMacDeltaPan(dx, dy);
                        }

                        return IntPtr.Zero;
                    }
                }

                return eventPtr;
            }

            // Editor events never reach this point. Mouse and scroll events go to the main canvas
            // only while one is attached or remembered.
            if (_activeGlobalCanvasView != null)
            {
                if (eventType == NSEventTypeRightMouseDown || eventType == NSEventTypeOtherMouseDown)
                {
                    // A non-primary press starts a monitor-driven canvas pan only inside the
                    // canvas bounds. The press is swallowed so that the gesture recognizers do not
                    // also start on it.
                    if (_activeGlobalCanvasView.IsWindowPointInside((double)location.X, (double)location.Y))
                    {
                        _panLastPoint = location;
                        _isPanning = true;
                        _activeGlobalCanvasView.BeginMacPan();
                        return IntPtr.Zero;
                    }
                }
                else if (eventType == NSEventTypeRightMouseUp || eventType == NSEventTypeOtherMouseUp)
                {
                    if (_isPanning)
                    {
                        _isPanning = false;
                        _activeGlobalCanvasView.EndMacPan();
                        return IntPtr.Zero;
                    }

                    // An up with no pan in progress still ends any canvas pan, but the event
                    // passes on to the app.
                    _isPanning = false;
                    _activeGlobalCanvasView.EndMacPan();
                }
                else if (eventType == NSEventTypeRightMouseDragged || eventType == NSEventTypeOtherMouseDragged)
                {
                    if (_isPanning)
                    {
                        float dx = (float)(location.X - _panLastPoint.X);
                        float dy = (float)(-(location.Y - _panLastPoint.Y));
                        _panLastPoint = location;
                        if (dx != 0f || dy != 0f)
                        {
                            _activeGlobalCanvasView.OnMacDeltaPan(dx, dy);
                        }

                        return IntPtr.Zero;
                    }
                }
                else if (eventType == NSEventTypeScrollWheel)
                {
                    // Scroll zoom is limited to the canvas area. It uses the same delta choice and
                    // the same 1.15 / 0.87 factors as the editor branch, anchored at the window
                    // point.
                    if (!_activeGlobalCanvasView.IsWindowPointInside((double)location.X, (double)location.Y))
                    {
                        return eventPtr;
                    }

                    var deltaYSel = sel_registerName(StringCache.pcb_24);
                    var deltaXSel = sel_registerName(StringCache.pcb_25);
                    double deltaX = objc_msgSend_double(eventPtr, deltaXSel);
                    double deltaY = objc_msgSend_double(eventPtr, deltaYSel);
                    double delta = Math.Abs(deltaY) > 0.0001 ? deltaY : deltaX;
                    if (Math.Abs(delta) > 0.0001)
                    {
                        float zoomFactor = delta > 0d ? 1.15f : 0.87f;
                        _activeGlobalCanvasView.ZoomAtWindowPoint(zoomFactor, (double)location.X, (double)location.Y);
                        return IntPtr.Zero;
                    }
                }
            }
        }
        catch { }

        return eventPtr;
    }
}
