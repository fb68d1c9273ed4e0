/*
 * Supplies Mac Catalyst versions of the main page's platform hooks, overriding the default helper.
 * The global cursor position comes from CoreGraphics, and pressed buttons come from the
 * Objective-C runtime through direct native calls. Right-click detection checks the global button
 * state first, then the native event behind the MAUI args, then the base helper. Screen scale and
 * window-coordinate mapping use UIKit's main screen. Scroll and drag tweaks act only once a UIKit
 * platform view or platform drag args exist.
 */
using System.Runtime.InteropServices;
using Microsoft.Maui.Controls;

namespace ZenteVia.MAUI.Services.Platform;

/// <summary>
/// Mac-specific UI tweaks (ScrollView indicators, drag preview suppression).
/// </summary>
public sealed class MacMainPagePlatformHelper : DefaultMainPagePlatformHelper
{
	public override bool SupportsGlobalCursorPolling => OperatingSystem.IsMacCatalyst();

	public override (double x, double y)? GetGlobalMouseLocation()
	{
		// A zero source yields an event that carries the current pointer position, so no real
		// input event is needed.
		var evt = CGEventCreate(IntPtr.Zero);
		if (evt == IntPtr.Zero)
			return null;

		try
		{
			var loc = CGEventGetLocation(evt);
			return (loc.X, loc.Y);
		}
		finally
		{
			// Runs even if reading the location throws, so the created event is always released.
			CFRelease(evt);
		}
	}

	/// <summary>
	/// Sequential layout of two doubles matches the native point, so the P/Invoke return value
	/// marshals field for field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct CGPoint
	{
		public double X;
		public double Y;
	}

	[DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_getClass")]
	private static extern IntPtr ObjcGetClass(string name);

	[DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName")]
	private static extern IntPtr SelRegisterName(string name);

	/// <summary>
	/// Binds the same objc_msgSend symbol as MsgSend, but with a different declared return type, so
	/// each call site picks the signature that fits its result.
	/// </summary>
	[DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
	private static extern nuint MsgSendNUInt(IntPtr self, IntPtr op);

	[DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
	private static extern IntPtr MsgSend(IntPtr self, IntPtr op);

	[DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint = "CGEventCreate")]
	private static extern IntPtr CGEventCreate(IntPtr source);

	[DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint = "CGEventGetLocation")]
	private static extern CGPoint CGEventGetLocation(IntPtr @event);

	[DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
	private static extern void CFRelease(IntPtr cf);

	private static nuint GetPressedMouseButtons()
	{
		try
		{
			var cls = ObjcGetClass("NSEvent");
			if (cls != IntPtr.Zero)
			{
				var sel = SelRegisterName("pressedMouseButtons");
				// The selector is sent to the class object itself, so no NSEvent instance is
				// needed.
				return MsgSendNUInt(cls, sel);
			}
		}
		catch { }
		// Returns 0 (no buttons) when NSEvent is unavailable or the call throws. The native event is
		// then checked instead.
		return 0;
	}

	public override bool IsRightClick(object eventArgs)
	{
		var buttons = GetPressedMouseButtons();
		// The global mouse button state is checked first and wins over whatever the native event
		// reports. Bits 1 or 2 mean right-click; bit 0 alone means not right-click.
		if ((buttons & 1 << 1) != 0 || (buttons & 1 << 2) != 0) 
		{
			return true;
		}
		if ((buttons & 1 << 0) != 0) 
		{
			return false;
		}

		// Extract the native event handle from the MAUI event args.
		var args = eventArgs.GetType().GetProperty("PlatformArgs")?.GetValue(eventArgs) ?? eventArgs;
		if (args == null) return false;

		try
		{
			var handle = IntPtr.Zero;
			// The handle is looked up in order: the args object itself, then a NativeEvent
			// property, then a nativeEvent property; the first NSObject found wins.
			if (args is Foundation.NSObject nsObj)
			{
				handle = nsObj.Handle;
			}
			else
			{
				var prop = args.GetType().GetProperty("NativeEvent");
				if (prop?.GetValue(args) is Foundation.NSObject nativeEvent)
				{
					handle = nativeEvent.Handle;
				}
				else
				{
					var prop2 = args.GetType().GetProperty("nativeEvent");
					if (prop2?.GetValue(args) is Foundation.NSObject lowerCaseNativeEvent)
					{
						handle = lowerCaseNativeEvent.Handle;
					}
				}
			}

			if (handle != IntPtr.Zero)
			{
				var selModifierFlags = new ObjCRuntime.Selector("modifierFlags");
				var selButtonsMask = new ObjCRuntime.Selector("buttonsMask");

				var target = ObjCRuntime.Runtime.GetNSObject(handle);
				nint evFlags = 0;
				nint evButtons = 0;

				// Each selector is sent only when the object responds to it; otherwise the value
				// stays 0 and cannot set any bit.
				if (target?.RespondsToSelector(selModifierFlags) == true)
				{
					evFlags = MsgSend(handle, selModifierFlags.Handle);
				}
				if (target?.RespondsToSelector(selButtonsMask) == true)
				{
					evButtons = MsgSend(handle, selButtonsMask.Handle);
				}

				if ((evFlags & 1 << 1) != 0 || (evFlags & 1 << 2) != 0 || (evButtons & 1 << 18) != 0)
				{
					return true;
				}
				if ((evFlags & 1 << 0) != 0)
				{
					return false;
				}
			}
		}
		catch { }

		// Reached when neither the global button state nor the native event settled the question, or a
		// lookup threw.
		return base.IsRightClick(eventArgs);
	}

	public override double GetScreenScale()
	{
		try
		{
			if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS())
			{
				return (double)UIKit.UIScreen.MainScreen.Scale;
			}
		}
		catch { }
		// Used on other operating systems or when reading UIScreen throws.
		return 1.0;
	}

	public override (double x, double y)? MapGlobalPointToCanvasFallback(
		(double x, double y) pt,
		object? nativeCanvas,
		double canvasX,
		double canvasY,
		Action<string>? logAction = null)
	{
		try
		{
			var scale = (double)UIKit.UIScreen.MainScreen.Scale;
			var screenHeight = (double)UIKit.UIScreen.MainScreen.Bounds.Height;

			// The incoming point is divided by the screen scale before the offsets are applied.
			var ptX = pt.x / scale;
			var ptY = pt.y / scale;

			var resolvedCanvasLocalX = canvasX;
			var resolvedCanvasLocalY = canvasY;

			try
			{
				if (nativeCanvas is not null)
				{
					// Dynamic access lets any view type with Frame and Parent members be walked;
					// the walk stops at the first member that is missing or throws.
					dynamic? cur = nativeCanvas;
					double cx = 0;
					double cy = 0;
					while (cur != null)
					{
						try
						{
							cx += (double)cur.Frame.X;
							cy += (double)cur.Frame.Y;
						}
						catch { break; }

						try
						{
							cur = cur.Parent;
						}
						catch { break; }
					}

					// These replace canvasX and canvasY only when nativeCanvas is set and the walk
					// finishes; a throw here leaves the passed-in values.
					resolvedCanvasLocalX = cx;
					resolvedCanvasLocalY = cy;
				}
			}
			catch (Exception ex)
			{
				logAction?.Invoke("MacMainPagePlatformHelper.MapGlobalPointToCanvasFallback traverse error: " + ex.Message);
			}

			var canvasWinX = ptX - resolvedCanvasLocalX;
			// The Y axis is flipped against the screen height. Example: pt (400,600), scale 2,
			// height 900, offset (50,100) gives ptY 300 and a result of (150, 500).
			var canvasWinY = screenHeight - ptY - resolvedCanvasLocalY;

			logAction?.Invoke($"MacMainPagePlatformHelper.MapGlobalPointToCanvasFallback: pt=({ptX:F1},{ptY:F1}) screenHeight={screenHeight:F1}, scale={scale}, canvasLocal=({resolvedCanvasLocalX:F1},{resolvedCanvasLocalY:F1})");

			return (canvasWinX, canvasWinY);
		}
		catch (Exception ex)
		{
			logAction?.Invoke("MacMainPagePlatformHelper.MapGlobalPointToCanvasFallback error: " + ex.Message);
			return null;
		}
	}

	public override void ConfigureScrollView(ScrollView scrollView)
	{
		try
		{
			// Does nothing until the handler has created a UIScrollView, so calling it before the
			// handler exists has no effect.
			if (scrollView?.Handler?.PlatformView is UIKit.UIScrollView iosScroll)
			{
				iosScroll.ShowsVerticalScrollIndicator = true;
				iosScroll.AlwaysBounceVertical = true;
				iosScroll.ScrollEnabled = true;
			}
		}
		catch { }
	}

	public override void SetDragPreviewInvisible(DragStartingEventArgs e)
	{
		try
		{
			// The provider runs when the drag begins, not when this method is called, so a new
			// preview view is built for each drag.
			e.PlatformArgs?.SetPreviewProvider(() =>
			{
				// Keep a 1x1 transparent non-empty container as the drag source.
				// A 1x1 source keeps a legal target path while being effectively invisible.
				var v = new UIKit.UIView(new CoreGraphics.CGRect(0, 0, 1, 1))
				{
					BackgroundColor = UIKit.UIColor.Clear,
					Alpha = 0,
					Hidden = true
				};

				var parameters = new UIKit.UIDragPreviewParameters
				{
					BackgroundColor = UIKit.UIColor.Clear,
					VisiblePath = UIKit.UIBezierPath.FromRect(CoreGraphics.CGRect.Empty)
				};

				// Clear the drag shadow/visible bounds, but do not pass CGRect.Empty
				// as the preview target path.
				return new UIKit.UIDragPreview(v, parameters);
			});
		}
		catch { }
	}
}
