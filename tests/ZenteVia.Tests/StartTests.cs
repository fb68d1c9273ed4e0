using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;
using ZenteVia.Host;
using ZenteVia.MAUI;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// Tests that start the program through the host share its process-wide hooks (MAUI's Essentials
/// and the default messenger), so they run one at a time.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class StartedProgramCollection
{
    public const string Name = "Started program";

    /// <summary>
    /// Ends a program the host started. Its delayed design-rule check runs on after the window
    /// closes and would report through the shared messenger to the next program started in this
    /// process, so a pending one is brought forward (a new trigger cancels it) and both are waited for.
    /// </summary>
    public static void Stop(MauiHost host)
    {
        var main = host.Services.GetService<MainViewModel>();
        if (main?.PendingDelayedDrcTask is { IsCompleted: false } pending)
        {
            main.TriggerDelayedDrc(0);
            Task.WhenAll(pending, main.PendingDelayedDrcTask!).ContinueWith(_ => { }).Wait();
        }
        host.Dispose();
    }
}

[Collection(StartedProgramCollection.Name)]
public sealed class StartTests : IDisposable
{
    private readonly EditorSession _editor = new();

    public void Dispose() => _editor.Dispose();

    private MainPage Page => Assert.IsType<MainPage>(MauiHost.ShownPage(_editor.Host.Windows[0]));

    [Fact]
    public void Host_opens_one_window_whose_MainPage_is_bound_to_the_joined_view_models()
    {
        var window = Assert.Single(_editor.Host.Windows);
        Assert.Equal("ZenteVia", window.Title);
        var page = Page;
        var main = Assert.IsType<MainViewModel>(page.BindingContext);
        Assert.Same(_editor.Host.Services.GetRequiredService<MainViewModel>(), main);
        Assert.Same(_editor.Host.Services.GetRequiredService<ModalViewModel>(), main.ModalViewModel);

        Assert.Same(main.ToolbarViewModel, page.FindByName<Border>("ToolbarPanel").BindingContext);
        Assert.Same(main.SidebarViewModel, page.FindByName<Border>("SidebarPanel").BindingContext);
        Assert.Same(main.CanvasViewModel, page.FindByName<PCBCanvasView>("CanvasView").BindingContext);
        Assert.Same(main.InspectorViewModel, page.FindByName<InspectorView>("Inspector").BindingContext);
        Assert.Same(main.ModalViewModel, page.FindByName<Grid>("ModalOverlay").BindingContext);
        Assert.False(page.FindByName<Grid>("ModalOverlay").IsVisible);
        Assert.Equal(main.StatusMessage, page.FindByName<Label>("StatusLabel").Text);
    }

    [Fact]
    public void Sidebar_lists_the_built_in_library_in_its_groups()
    {
        var sidebar = Page.FindByName<Border>("SidebarPanel");
        var library = Assert.IsType<SidebarViewModel>(sidebar.BindingContext);

        var ids = library.LibraryItems.Select(item => item.Id).ToList();
        Assert.Superset(new HashSet<string> { "arduino_nano", "header", "led", "resistor", "capacitor_ceramic",
            "capacitor_electrolytic", "diode", "transistor", "inductor", "dip" }, ids.ToHashSet());
        Assert.DoesNotContain("junction", ids);
        Assert.All(library.LibraryItems, item => Assert.False(item.IsCustom));

        // One group view per category, each holding a row per footprint.
        var groups = Page.FindByName<VerticalStackLayout>("LibraryGroups");
        Assert.Equal(library.GroupedLibraryItems.Count, groups.Children.Count);
        var rows = groups.Children.Cast<VerticalStackLayout>().Sum(group => ((Layout)group.Children[1]).Children.Count);
        Assert.Equal(library.LibraryItems.Count, rows);
    }

    [Fact]
    public void Canvas_image_of_the_empty_board_is_written()
    {
        var file = Assert.Single(_editor.Host.WriteScreens(_editor.Folder));
        var canvas = Page.FindByName<PCBCanvasView>("CanvasView");

        using var image = SKBitmap.Decode(file);
        Assert.Equal((int)canvas.Width, image.Width);
        Assert.Equal((int)canvas.Height, image.Height);
        // The board outline is drawn in green around the fitted board.
        var outline = 0;
        for (var x = 0; x < image.Width; x++)
        {
            for (var y = 0; y < image.Height; y++)
            {
                var pixel = image.GetPixel(x, y);
                if (pixel.Green > 100 && pixel.Green > pixel.Red + 60)
                {
                    outline++;
                }
            }
        }

        Assert.True(outline > image.Height, $"only {outline} outline pixels");
        Assert.Empty(((MainViewModel)Page.BindingContext).Components);
    }
}
