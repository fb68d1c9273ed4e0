// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;
using ZenteVia.MAUI;

namespace ZenteVia.Host;

/// <summary>
/// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"). It does the platform's
/// part and no more: a dispatcher, the Essentials services MAUI lacks on plain net10.0, starting
/// the program through its own MauiProgram and App, the layout pass and the window list; it writes
/// what each canvas shows as a PNG file. The console program and the tests start ZenteVia through it.
/// </summary>
public sealed class MauiHost : IDisposable
{
    private const double DefaultWindowWidth = 1280;
    private const double DefaultWindowHeight = 800;

    private readonly List<Window> _windows = new();
    private readonly Dictionary<Window, List<Page>> _modalPages = new();

    private MauiHost(MauiApp mauiApp, HostFilePicker filePicker)
    {
        MauiApp = mauiApp;
        FilePicker = filePicker;
    }

    public MauiApp MauiApp { get; }

    public IServiceProvider Services => MauiApp.Services;

    /// <summary>The file dialog: the file named here is what the user picks next.</summary>
    public HostFilePicker FilePicker { get; }

    /// <summary>The windows the program has open, the main window first.</summary>
    public IReadOnlyList<Window> Windows => _windows;

    /// <summary>
    /// Starts the program: app data and cache go under dataFolder; the main window is 1280×800.
    /// </summary>
    public static MauiHost Start(string dataFolder)
    {
        var filePicker = new HostFilePicker();
        InstallPlatformServices(Path.GetFullPath(dataFolder), filePicker);

        var mauiApp = MauiProgram.CreateMauiApp();
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        var host = new MauiHost(mauiApp, filePicker);

        var window = (Window)application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
        host.AddWindow(window);
        return host;
    }

    /// <summary>
    /// Gives MAUI a dispatcher and plugs the host's Essentials services into MAUI's own hooks
    /// (internal on plain net10.0, so they are called by reflection).
    /// </summary>
    private static void InstallPlatformServices(string dataFolder, HostFilePicker filePicker)
    {
        // Only the first call takes; every host uses the same inline dispatcher.
        DispatcherProvider.SetCurrent(InlineDispatcher.Instance);

        CallHook(typeof(MainThread), "SetCustomImplementation",
            new Func<bool>(() => true), new Action<Action>(action => action()));
        CallHook(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataFolder));
        CallHook(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        CallHook(typeof(AppInfo), "SetCurrent", new HostAppInfo(typeof(MauiProgram).Assembly));
        CallHook(typeof(Preferences), "SetDefault", new HostPreferences());
        CallHook(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", filePicker);
    }

    private static void CallHook(Type type, string name, params object[] arguments)
    {
        var method = type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingMethodException(type.FullName, name);
        method.Invoke(null, arguments);
    }

    /// <summary>
    /// Takes a window the program created into the window list, as the platform shows it at the
    /// default size, and follows the modal pages pushed onto it.
    /// </summary>
    private void AddWindow(Window window)
    {
        _windows.Add(window);
        _modalPages[window] = new List<Page>();
        window.ModalPushed += (_, e) => _modalPages[window].Add(e.Modal);
        window.ModalPopped += (_, e) => _modalPages[window].Remove(e.Modal);

        var platformWindow = (IWindow)window;
        platformWindow.FrameChanged(new Rect(0, 0, DefaultWindowWidth, DefaultWindowHeight));
        platformWindow.Created();
        platformWindow.Activated();
        Layout();
    }

    /// <summary>The modal pages open on a window, the top one last.</summary>
    public IReadOnlyList<Page> ModalPages(Window window) => _modalPages[window];

    /// <summary>The page the window shows under its modal pages (a shell shows its current content).</summary>
    public static Page? ShownPage(Window window)
    {
        if (window.Page is Shell shell)
        {
            return shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content
                ? content.GetOrCreateContent()
                : null;
        }

        return window.Page;
    }

    /// <summary>Every page a window shows: its content page, then its modal pages.</summary>
    public IEnumerable<Page> Pages(Window window)
    {
        if (ShownPage(window) is { } page)
        {
            yield return page;
        }

        foreach (var modal in _modalPages[window])
        {
            yield return modal is NavigationPage { CurrentPage: { } current } ? current : modal;
        }
    }

    /// <summary>
    /// The layout pass a platform runs: each page fills its window, and each layout measures and
    /// arranges its children inside the frame it was given.
    /// </summary>
    public void Layout()
    {
        foreach (var window in _windows)
        {
            var bounds = new Rect(0, 0, window.Width, window.Height);
            foreach (var page in Pages(window))
            {
                IView view = page;
                view.Measure(bounds.Width, bounds.Height);
                view.Arrange(bounds);
                ArrangeContent(view);
            }
        }
    }

    private static void ArrangeContent(IView view)
    {
        if (view is ICrossPlatformLayout layout)
        {
            var size = view.Frame.Size;
            layout.CrossPlatformMeasure(size.Width, size.Height);
            layout.CrossPlatformArrange(new Rect(Point.Zero, size));
        }

        if (view is IVisualTreeElement element)
        {
            foreach (var child in element.GetVisualChildren().OfType<IView>())
            {
                ArrangeContent(child);
            }
        }
    }

    /// <summary>All canvases on a page, in visual-tree order.</summary>
    public static IEnumerable<SKCanvasView> Canvases(Page page) =>
        page.GetVisualTreeDescendants().OfType<SKCanvasView>();

    /// <summary>
    /// Writes the last frame of every canvas on every page as PNG into outputFolder and returns
    /// the files written. A canvas that has not painted yet (no size) is left out.
    /// </summary>
    public IReadOnlyList<string> WriteScreens(string outputFolder)
    {
        Layout();
        Directory.CreateDirectory(outputFolder);
        var files = new List<string>();
        for (var w = 0; w < _windows.Count; w++)
        {
            foreach (var page in Pages(_windows[w]))
            {
                var c = 0;
                foreach (var canvas in Canvases(page))
                {
                    c++;
                    if (canvas.LastFrame is not { } frame)
                    {
                        continue;
                    }

                    var file = Path.Combine(outputFolder, $"window{w + 1}-{page.GetType().Name}-canvas{c}.png");
                    using var data = frame.Encode(SKEncodedImageFormat.Png, 100);
                    using (var stream = File.Create(file))
                    {
                        data.SaveTo(stream);
                    }

                    files.Add(file);
                }
            }
        }

        return files;
    }

    /// <summary>One line per window: its title and the pages it shows.</summary>
    public IEnumerable<string> Describe() =>
        _windows.Select((window, i) =>
            $"Window {i + 1}: \"{window.Title}\" shows {string.Join(" > ", Pages(window).Select(p => p.GetType().FullName))}");

    /// <summary>
    /// Ends the program as the process would: the app's services are disposed and the shared
    /// messenger forgets its recipients.
    /// </summary>
    public void Dispose()
    {
        foreach (var window in _windows)
        {
            ((IWindow)window).Destroying();
        }

        _windows.Clear();
        MauiApp.Dispose();
        WeakReferenceMessenger.Default.Reset();
    }
}
