using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ZenteVia.MAUI;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// Settings, DRC report, keyboard shortcuts and About, opened from the toolbar of the
/// started program; on this platform each shows as a modal page on the main window.
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class PopupPagesTests : IDisposable
{
    private readonly EditorSession _editor = new();

    public void Dispose() => _editor.Dispose();

    private MainViewModel Main => _editor.Main;
    private ToolbarViewModel Toolbar => _editor.Toolbar;
    private Window MainWindow => _editor.Host.Windows[0];

    /// <summary>Clicks the toolbar button and returns the page it opened on the main window.</summary>
    private T Open<T>(ICommand toolbarCommand) where T : Page
    {
        toolbarCommand.Execute(null);
        // Exactly one modal page per click; the last page on the window is that one.
        Assert.Single(_editor.Host.ModalPages(MainWindow));
        return Assert.IsType<T>(_editor.Host.Pages(MainWindow).Last());
    }

    private static IEnumerable<T> All<T>(IVisualTreeElement element) => element.GetVisualTreeDescendants().OfType<T>();

    private static Button ButtonOn(Page page, string text) => All<Button>(page).Single(b => b.Text == text);

    /// <summary>Clicks the page's close button: the page leaves the main window.</summary>
    private void AssertCloses(Page page, string closeText = "Close")
    {
        ButtonOn(page, closeText).SendClicked();
        Assert.Empty(_editor.Host.ModalPages(MainWindow));
        // Only the main page may remain.
        Assert.IsType<MainPage>(Assert.Single(_editor.Host.Pages(MainWindow)));
    }

    [Fact]
    public void Settings_show_the_board_and_grid_and_their_changes_reach_the_board()
    {
        var page = Open<SettingsPage>(Toolbar.ShowSettingsCommand);
        Assert.Equal("Settings", page.Title);
        // Shown with at most two decimals in invariant culture.
        Assert.Equal(Main.BoardWidth.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), page.FindByName<Entry>("BoardWidthEntry").Text);
        Assert.Equal(2.54f, page.FindByName<Picker>("GridSizePicker").SelectedItem);

        page.FindByName<Entry>("BoardWidthEntry").Text = "80";
        // Entries take effect as typed, with no save step; "60,5" is read as 60.5.
        page.FindByName<Entry>("BoardHeightEntry").Text = "60,5";
        page.FindByName<Entry>("TraceClearanceEntry").Text = "0.3";
        // Index 1 is the 1.27 mm grid.
        page.FindByName<Picker>("GridSizePicker").SelectedIndex = 1;
        page.FindByName<Switch>("GridVisibleSwitch").IsToggled = false;
        page.FindByName<Switch>("GridSnappedSwitch").IsToggled = false;

        Assert.Equal((80f, 60.5f, 0.3f), (Main.BoardWidth, Main.BoardHeight, Main.TraceClearance));
        Assert.Equal((1.27f, false, false), (Toolbar.GridSize, Toolbar.IsGridVisible, Toolbar.IsGridSnapped));

        var outline = Path.Combine(_editor.Folder, "outline.svg");
        File.WriteAllText(outline, """<svg xmlns="http://www.w3.org/2000/svg"><path d="M0 0 L40 0 L40 30 Z"/></svg>""");
        _editor.Host.FilePicker.ChosenFile = outline;
        ButtonOn(page, "Upload SVG outline").SendClicked();
        // The upload reads the file off this thread; its last step is the status line.
        Assert.True(SpinWait.SpinUntil(() => Main.StatusMessage == "SVG board outline uploaded.", TimeSpan.FromSeconds(10)), Main.StatusMessage);
        Assert.True(ButtonOn(page, "Clear outline").IsVisible);
        ButtonOn(page, "Clear outline").SendClicked();
        Assert.Null(Main.BoardOutlinePath);
        // The clear button shows only while an outline is set.
        Assert.False(ButtonOn(page, "Clear outline").IsVisible);

        AssertCloses(page);
    }

    [Fact]
    public void Drc_report_shows_the_last_run_and_runs_and_clears_from_the_page()
    {
        _editor.Sidebar.LoadExampleCommand.Execute(null);
        // The example's delayed check must finish so it cannot change the summary during the test.
        Main.PendingDelayedDrcTask!.Wait();
        var page = Open<DrcCheckPage>(Toolbar.ShowDrcReportCommand);
        var messages = page.FindByName<VerticalStackLayout>("DrcMessagesList");
        var summary = page.FindByName<Label>("DrcSummaryLabel");

        ButtonOn(page, "Clear").SendClicked();
        // After a clear the summary reads "Idle" and the list is empty.
        Assert.Equal("Idle", summary.Text);
        Assert.Empty(messages.Children);

        ButtonOn(page, "Run DRC").SendClicked();
        // The summary shows the status name, and the list fills with the messages.
        Assert.True(SpinWait.SpinUntil(() => !Main.IsDrcRunning && Main.DrcStatus != DrcStatus.Idle && summary.Text == Main.DrcStatus.ToString(), TimeSpan.FromSeconds(10)), summary.Text);
        Assert.Equal(Main.DrcMessages, messages.Children.Cast<Label>().Select(l => l.Text));
        Assert.NotEmpty(messages.Children);

        AssertCloses(page);
    }

    [Fact]
    public void Keyboard_shortcuts_list_this_platforms_keys()
    {
        var page = Open<ShortcutsPage>(Toolbar.ShowShortcutsCommand);

        var rows = page.FindByName<ScrollView>("ShortcutsScrollView").Content as VerticalStackLayout;
        Assert.Equal(Main.ModalViewModel!.KeyboardShortcuts.Count, rows!.Children.Count);
        var labels = All<Label>(page).Select(l => l.Text).ToList();
        Assert.Contains("Undo", labels);
        // This platform uses Ctrl; the ⌘ key must not appear.
        Assert.Contains("Ctrl", labels);
        Assert.DoesNotContain("⌘", labels);

        // The page's own close button reads "关闭" (as the first commit wrote it).
        AssertCloses(page, "关闭");
    }

    [Fact]
    public void About_shows_the_version_and_the_os_it_runs_on()
    {
        var page = Open<AboutPage>(Toolbar.ShowInfoCommand);

        // Three parts of the assembly version: major, minor, build.
        Assert.Equal($"Version {typeof(MauiProgram).Assembly.GetName().Version!.ToString(3)}", page.FindByName<Label>("VersionLabel").Text);
        Assert.Contains(Environment.OSVersion.Version.ToString(), page.FindByName<Label>("OsLabel").Text);

        AssertCloses(page);
    }
}
