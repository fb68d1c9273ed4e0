/*
 * Builds the MAUI app. It enables SkiaSharp and Sentry, registers domain, export, presentation and
 * platform services, view models, pages and converters, then hooks process-wide exception handlers
 * before building. The bootstrapper is created before the container exists, so its platform
 * handlers and default components directory are available while registrations are still being
 * made. Most services are singletons. Editor pieces such as the viewport, renderer, tool
 * controller, platform input and undo/redo are transient, so each editor page gets its own.
 * Several view models are built by factories that pass null for some constructor arguments and use
 * GetService, so unregistered optional services arrive as null.
 */
using CommunityToolkit.Mvvm.Messaging;
using ZenteVia.ComponentEditor.Services;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Application.Services.SvgOutline;
using ZenteVia.MAUI.Converters;
using ZenteVia.MAUI.Infrastructure;
using ZenteVia.MAUI.Services;
using ZenteVia.MAUI.Services.Platform;
using ZenteVia.MAUI.Views;
using ZenteVia.Application.Services;
using ZenteVia.Components;
using ZenteVia.Infrastructure.Export;
using ZenteVia.Presentation.Drawing;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.History;
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.Modals;
using ZenteVia.Presentation.Rendering;
using ZenteVia.Presentation.Services;
using ZenteVia.Presentation.Shapes;
using ZenteVia.Presentation.Viewport;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp.Views.Maui.Controls.Hosting;

namespace ZenteVia.MAUI;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		// Initialize debug logging
		global::CompiledBindings.AppLogger.WriteLog("=== ZenteVia Application Starting ===");
		var builder = MauiApp.CreateBuilder();

		builder
			.UseMauiApp<App>()
			.UseSkiaSharp(); // Enable SkiaSharp rendering

		// Initialize Sentry for exception logging
		Sentry.SentrySdk.Init(options =>
		{
			options.Dsn = "https://public-key@sentry.example/1";
			// Enable Debug to verify Sentry is working
			options.Debug = true;
			// Capture 100% of transactions for performance data
			options.TracesSampleRate = 1.0;
		});

		var bootstrapper = new ApplicationBootstrapper();
		bootstrapper.ConfigurePlatformHandlers();
		builder.Services.AddSingleton<IApplicationBootstrapper>(bootstrapper);

		// WeakReferenceMessenger.Default is the canonical MAUI messenger.
		builder.Services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);

		builder.Services.AddSingleton<ISvgPathNormalizerRegistry, SvgPathNormalizerRegistry>();
		builder.Services.AddSingleton<ISvgUnitConverter, SvgUnitConverter>();
		builder.Services.AddSingleton<IBoardOutlineParser, BoardOutlineParser>();
		builder.Services.AddSingleton<IBezierCurveService, BezierCurveService>();
		builder.Services.AddSingleton<ICollisionDetectionService, CollisionDetectionService>();
		builder.Services.AddSingleton<IDesignRuleCheckService, DesignRuleCheckService>();

		// Register default components directory
		var defaultComponentsDirectory = bootstrapper.GetDefaultComponentsDirectory();
		// The directory is read once here and captured by the lambda, so FootprintFactory is only
		// constructed on first resolve but always uses this value.
		builder.Services.AddSingleton<IFootprintFactory>(_ => new FootprintFactory(defaultComponentsDirectory));

		// Register export services
		builder.Services.AddSingleton<ISvgExportService, SvgExportService>();
		builder.Services.AddSingleton<IGerberExportService, GerberExportService>();
		builder.Services.AddSingleton<IGrblExportService, GrblExportService>();

		// Register desktop/presentation services
		builder.Services.AddSingleton<ZenteVia.Presentation.Services.IComponentEditorWindowService, ZenteVia.MAUI.Services.ComponentEditorWindowService>();
		builder.Services.AddSingleton<ZenteVia.MAUI.Services.Popups.IPopupPageRegistry, ZenteVia.MAUI.Services.Popups.PopupPageRegistry>();
		builder.Services.AddSingleton<ZenteVia.Presentation.Services.IPopupWindowService, ZenteVia.MAUI.Services.PopupWindowService>();
		builder.Services.AddSingleton<IFileStorageService, DesktopFileStorageService>();
		builder.Services.AddSingleton<ZenteVia.Presentation.Services.IPlatformInfoService, ZenteVia.MAUI.Services.MauiPlatformInfoService>();
		builder.Services.AddSingleton<ZenteVia.Presentation.Services.IDispatcherService, ZenteVia.Presentation.Services.DefaultDispatcherService>();

		builder.Services.AddSingleton<ZenteVia.Presentation.Services.IConfirmationDialogService, ZenteVia.Presentation.Services.DefaultConfirmationDialogService>();

		builder.Services.AddSingleton<IComponentEditorGeometryService, ComponentEditorGeometryService>();
		builder.Services.AddSingleton<IDrawingShapeRegistry, DrawingShapeRegistry>();
		builder.Services.AddSingleton<IComponentEditorShapeRegistry, ComponentEditorShapeRegistry>();
		builder.Services.AddSingleton<IModalRegistry, ModalRegistry>();
		builder.Services.AddSingleton<IAngleParameterParser, AngleParameterParser>();
		builder.Services.AddSingleton<IComponentEditorFootprintService, ComponentEditorFootprintService>();
		builder.Services.AddSingleton<IComponentEditorShortcutService, ComponentEditorShortcutService>();
		
		// Open generic registration: each closed IUndoRedoManager<T> request gets a new
		// UndoRedoManager<T>, such as the List<ComponentEditorShape> one requested by
		// ComponentEditorViewModel below.
		builder.Services.AddTransient(typeof(IUndoRedoManager<>), typeof(UndoRedoManager<>));
		builder.Services.AddTransient<IComponentEditorViewport, ComponentEditorViewport>();
		builder.Services.AddTransient<IComponentEditorRenderer, ComponentEditorRenderer>();
		builder.Services.AddTransient<IComponentEditorToolController, ComponentEditorToolController>();
		// The factory delegate lets ComponentEditorPlatformInputFactory pick the platform-specific
		// implementation at resolve time, creating a new one per request.
		builder.Services.AddTransient<IComponentEditorPlatformInput>(sp => ComponentEditorPlatformInputFactory.Create());
		builder.Services.AddSingleton<IComponentPreviewRenderer, ComponentPreviewRenderer>();

		// ViewModels
		builder.Services.AddSingleton<MainViewModel>();
		builder.Services.AddTransient<SidebarViewModel>(sp => new SidebarViewModel(
			sp.GetRequiredService<IFootprintFactory>(),
			sp.GetRequiredService<IComponentEditorWindowService>(),
			sp.GetRequiredService<IMessenger>(),
			sp.GetService<ZenteVia.Presentation.Services.IDispatcherService>(),
			sp.GetService<IComponentPreviewRenderer>()));
		// Three middle parameters are passed as null, and IFootprintFactory and the dispatcher
		// come from GetService, so they are null if unregistered.
		builder.Services.AddTransient<InspectorViewModel>(sp => new InspectorViewModel(
			sp.GetService<IFootprintFactory>(),
			sp.GetRequiredService<IMessenger>(),
			null, null, null,
			sp.GetService<ZenteVia.Presentation.Services.IDispatcherService>()));
		builder.Services.AddTransient<PCBCanvasViewModel>(sp => new PCBCanvasViewModel(
			sp.GetRequiredService<MainViewModel>(),
			sp.GetService<IFootprintFactory>(),
			null, null, null));
		builder.Services.AddTransient<ToolbarViewModel>(sp => new ToolbarViewModel(
			sp.GetRequiredService<IComponentEditorWindowService>(),
			sp.GetRequiredService<IMessenger>(),
			null));
		// The provider itself is handed in so the modal view model can resolve further services
		// later; being a singleton, it holds the root provider.
		builder.Services.AddSingleton<ModalViewModel>(sp => new ModalViewModel(
			sp.GetService<ZenteVia.Presentation.Services.IComponentEditorWindowService>(),
			sp.GetService<ZenteVia.Presentation.Services.IPopupWindowService>(),
			sp.GetService<ZenteVia.Presentation.Services.IPlatformInfoService>(),
			sp,
			sp.GetRequiredService<IMessenger>(),
			sp.GetService<IModalRegistry>(),
			sp.GetService<ZenteVia.Presentation.Services.IDispatcherService>()));
		builder.Services.AddTransient<ComponentEditorViewModel>(sp => new ComponentEditorViewModel(
			sp.GetRequiredService<IFootprintFactory>(),
			sp.GetRequiredService<IMessenger>(),
			sp.GetService<ZenteVia.Presentation.Services.ISvgFilePickerService>(),
			sp.GetRequiredService<IComponentEditorFootprintService>(),
			sp.GetRequiredService<IComponentEditorGeometryService>(),
			(ZenteVia.ComponentEditor.Interfaces.IComponentEditorHost)sp.GetService<MainViewModel>(),
			sp.GetRequiredService<IComponentEditorShapeRegistry>(),
			sp.GetService<IComponentEditorShortcutService>(),
			sp.GetService<ZenteVia.Presentation.History.IUndoRedoManager<List<ZenteVia.Presentation.Models.ComponentEditorShape>>>()));

		// Pages
		builder.Services.AddTransient<ComponentEditorPage>(sp => new ComponentEditorPage(
			sp.GetRequiredService<ComponentEditorViewModel>(),
			sp.GetRequiredService<IComponentEditorViewport>(),
			sp.GetRequiredService<IComponentEditorRenderer>(),
			sp.GetRequiredService<IComponentEditorToolController>(),
			sp.GetRequiredService<IComponentEditorPlatformInput>()));
		builder.Services.AddTransient<ZenteVia.MAUI.Views.ShortcutsPage>();
		builder.Services.AddTransient<ZenteVia.MAUI.Views.SettingsPage>();
		builder.Services.AddTransient<ZenteVia.MAUI.Views.DrcCheckPage>();
		builder.Services.AddTransient<ZenteVia.MAUI.Views.AboutPage>();

		// Register converters
		builder.Services.AddSingleton<NullToTrueConverter>();
		builder.Services.AddSingleton<NullToFalseConverter>();
		builder.Services.AddSingleton<InvertedBoolConverter>();
		builder.Services.AddSingleton<DrcStatusToColorConverter>();
		builder.Services.AddSingleton<FootprintIdToColorConverter>();
		builder.Services.AddSingleton<CountToVisibilityConverter>();
		builder.Services.AddSingleton<FirstLetterConverter>();
		builder.Services.AddSingleton<CollectionCountConverter>();
		builder.Services.AddSingleton<BoolToOpacityConverter>();

		bootstrapper.LogPlatformDiagnostics();
		
		// Enable comprehensive exception logging
		AppDomain.CurrentDomain.UnhandledException += (_, e) =>
		{
			var ex = e.ExceptionObject as Exception;
			Console.WriteLine($"[UNHANDLED_EXCEPTION] {ex}");
			try
			{
				var logPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "exceptions.log");
				File.WriteAllText(logPath, ex?.ToString());
			}
			catch { /* Ignore logging errors */ }
		};
		
		// Raised when a faulted task's exception is never observed before the task is collected.
		// The file is likewise overwritten each time, and console output still happens if the file
		// write fails.
		TaskScheduler.UnobservedTaskException += (sender, e) =>
		{
			// Log to file
			try
			{
				var logPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "unobserved_tasks.log");
				File.WriteAllText(logPath, e.Exception.ToString());
			}
			catch { /* Ignore logging errors */ }
			
			System.Console.WriteLine($"[UNOBSERVED_TASK_EXCEPTION] {e.Exception}");
		};

		// Logging on both sides of Build means a failure during container construction shows as a
		// start entry with no completion entry.
		global::CompiledBindings.AppLogger.WriteLog("Beginning MAUI app build");
		var app = builder.Build();
		global::CompiledBindings.AppLogger.WriteLog("MAUI app build completed");

		return app;
	}
}
