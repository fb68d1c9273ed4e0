/*
 * Builds the app's one main window on first request: it resolves the main view model and its child
 * view models from the service provider, wires them together and wraps them in an AppShell. Later
 * window requests reuse an existing non-main window or fall back to a blank page. If building the
 * shell throws, the error is logged and shown as a red error page instead of being thrown.
 */
using System;
using System.Linq;
using ZenteVia.Presentation.ViewModels;
using ZenteVia.MAUI.Services.Platform;
using CompiledBindings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ZenteVia.MAUI;

public partial class App : Microsoft.Maui.Controls.Application
{
    /// <summary>
    /// Kept so CreateAppShell can resolve the view models when the first window is created rather
    /// than in the constructor.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Null until the first CreateWindow call; after that, every call takes the reuse branch, so
    /// the shell is built once.
    /// </summary>
    private Window? _mainWindow;

    /// <summary>
    /// Passing false skips XAML loading and its logging, leaving only the service provider set.
    /// </summary>
    public App(IServiceProvider serviceProvider, bool initializeComponent = true)
    {
        _serviceProvider = serviceProvider;
        
        if (initializeComponent)
        {
            AppLogger.WriteLog("App constructor called");
            InitializeComponent();
            AppLogger.WriteLog("App.InitializeComponent completed");
        }
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        if (_mainWindow == null)
        {
            AppLogger.WriteLog("Creating new main window...");
            var shell = CreateAppShell();
            _mainWindow = new Window(shell)
            {
                Title = "ZenteVia"
            };
            // Platform-specific window setup runs only here, for the main window.
            PlatformWindowServiceFactory.Instance.ConfigureMainWindow(_mainWindow);
            AppLogger.WriteLog("Main window created successfully");
            return _mainWindow;
        }

        AppLogger.WriteLog("Returning existing main window");
        // Prefers a non-main window with no handler yet, else the last non-main window in the
        // list; the main window is never handed out a second time.
        var activeWindow = Windows.FirstOrDefault(window => window != _mainWindow && window.Handler == null)
            ?? Windows.LastOrDefault(window => window != _mainWindow);

        if (activeWindow != null)
        {
            AppLogger.WriteLog($"Activating existing window: {activeWindow.Title}");
            return activeWindow;
        }

        AppLogger.WriteLog("No recoverable window found, creating fallback window");
        // The fallback page has no view models bound to it.
        return new Window(new ContentPage());
    }

    private Page CreateAppShell()
    {
        try
        {
            AppLogger.WriteLog("Creating AppShell using DI...");

            // GetRequiredService throws for any unregistered type, which lands in the catch below;
            // platform info uses GetService, so it may be null and is still passed on.
            var mainViewModel = _serviceProvider.GetRequiredService<MainViewModel>();
            var sidebarVm = _serviceProvider.GetRequiredService<SidebarViewModel>();
            var inspectorVm = _serviceProvider.GetRequiredService<InspectorViewModel>();
            var canvasVm = _serviceProvider.GetRequiredService<PCBCanvasViewModel>();
            var toolbarVm = _serviceProvider.GetRequiredService<ToolbarViewModel>();
            var modalVm = _serviceProvider.GetRequiredService<ModalViewModel>();
            var platformInfo = _serviceProvider.GetService<ZenteVia.Presentation.Services.IPlatformInfoService>();
            var dispatcher = _serviceProvider.GetRequiredService<ZenteVia.Presentation.Services.IDispatcherService>();

            // The children are attached after construction, so the main view model already holds
            // them when AppShell and MainPage are built from it.
            mainViewModel.InitializeChildViewModels(sidebarVm, inspectorVm, canvasVm, toolbarVm, modalVm, platformInfo, dispatcher);

            AppLogger.WriteLog("Main view models initialized via DI and post-construction step");

            return new AppShell(mainViewModel);
        }
        catch (Exception ex)
        {
            AppLogger.WriteLog($"Exception in CreateAppShell: {ex}");
            Console.WriteLine("[CREATE1] Exception in CreateAppShell: " + ex);
            
            // A scrollable red label with the full exception keeps the window usable and makes the
            // failure visible.
            return new ContentPage
                {
                    Content = new ScrollView
                    {
                        Content = new Label
                        {
                            Text = "AppShell変換エラー:\n" + ex.ToString(),
                            TextColor = Colors.Red,
                            Margin = new Thickness(20)
                        }
                    }
                };
        }
    }

    protected override void OnStart()
    {
    }

    protected override void OnSleep()
    {
    }

    protected override void OnResume()
    {
    }
}
