using System.Text.Json;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// New, save, open and the example, through the sidebar of the started program. The
/// registered storage service saves into the user's Documents folder, here one under the test's
/// folder (XDG_DOCUMENTS_DIR names it on Linux).
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class ProjectFileTests : IDisposable
{
    private readonly EditorSession _editor = new();
    /// <summary>
    /// Kept so that Dispose can restore it for later tests in this process. A null value unsets it
    /// again.
    /// </summary>
    private readonly string? _documentsBefore = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");

    /// <summary>
    /// This is set before anything is saved, because SavedFile expects the file inside this folder.
    /// </summary>
    public ProjectFileTests() =>
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(_editor.Folder, "Documents"));

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _documentsBefore);
        _editor.Dispose();
    }

    private MainViewModel Main => _editor.Main;
    private SidebarViewModel Sidebar => _editor.Sidebar;
    private string SavedFile => Path.Combine(_editor.Folder, "Documents", "ZenteVia_Project.json");

    /// <summary>Clicks a sidebar button and waits until the status line tells the outcome.</summary>
    private void Click(System.Windows.Input.ICommand command, string statusStart)
    {
        command.Execute(null);
        // The status line is polled because the outcome may arrive after Execute returns. After 10
        // seconds the test fails and shows the last status.
        Assert.True(SpinWait.SpinUntil(() => Main.StatusMessage.StartsWith(statusStart), TimeSpan.FromSeconds(10)),
            $"status: {Main.StatusMessage}");
    }

    /// <summary>What the board holds: its size, parts and traces.</summary>
    private object[] Board() => [Main.BoardWidth, Main.BoardHeight, Main.BoardOutlinePath ?? "", .. Main.Components, .. Main.Traces];

    private void LoadExampleAndSave()
    {
        Click(Sidebar.LoadExampleCommand, "Arduino example loaded");
        Click(Sidebar.SaveProjectCommand, "Saved ZenteVia_Project.json");
    }

    [Fact]
    public void Load_example_shows_the_Arduino_board_zoomed_to_fit_with_clean_history()
    {
        var viewportBefore = Main.Viewport;

        Click(Sidebar.LoadExampleCommand, "Arduino example loaded");

        Assert.Equal(9, Main.Components.Count);
        Assert.Equal(17, Main.Traces.Count);
        Assert.Equal((110f, 76f), (Main.BoardWidth, Main.BoardHeight));
        // Zoomed to fit: the whole board lies inside the canvas.
        var vp = Main.Viewport;
        // A changed viewport shows that the fit was applied.
        Assert.NotEqual(viewportBefore, vp);
        // The left edge must sit between 0 and the canvas width minus the board's 110 units in
        // screen pixels, so the board is neither clipped nor off-canvas.
        Assert.InRange(vp.X, 0, Main.CanvasViewModel!.CanvasWidth - 110 * vp.Scale);
        Assert.InRange(vp.Y, 0, Main.CanvasViewModel.CanvasHeight - 76 * vp.Scale);
        // Loading the example starts a fresh history and an unchanged document.
        Assert.False(Main.CanUndo);
        Assert.False(Main.HasUnsavedChanges);
    }

    [Fact]
    public void Save_writes_the_project_json_with_board_size_parts_and_traces()
    {
        LoadExampleAndSave();

        using var json = JsonDocument.Parse(File.ReadAllText(SavedFile));
        var root = json.RootElement;
        Assert.Equal(110f, root.GetProperty("BoardWidth").GetSingle());
        Assert.Equal(76f, root.GetProperty("BoardHeight").GetSingle());
        Assert.Equal(Main.Components.Select(c => c.Id),
            root.GetProperty("Components").EnumerateArray().Select(c => c.GetProperty("Id").GetString()));
        Assert.Equal(17, root.GetProperty("Traces").GetArrayLength());
        Assert.False(Main.HasUnsavedChanges);
    }

    [Fact]
    public void New_after_the_save_prompt_gives_an_empty_board()
    {
        Click(Sidebar.LoadExampleCommand, "Arduino example loaded");
        // Deleting U1 leaves unsaved changes, so New has to go through the save prompt.
        Main.SelectItemCommand.Execute("U1");
        _editor.Toolbar.DeleteCommand.Execute(null);
        Assert.True(Main.HasUnsavedChanges);

        Click(Sidebar.NewProjectCommand, "New project created");

        // The registered confirmation service answers "don't save": nothing was written.
        Assert.False(File.Exists(SavedFile));
        Assert.Empty(Main.Components);
        Assert.Empty(Main.Traces);
        Assert.Equal((50.8f, 50.8f), (Main.BoardWidth, Main.BoardHeight));
        Assert.False(Main.CanUndo);
    }

    [Fact]
    public void Open_brings_back_the_saved_board()
    {
        LoadExampleAndSave();
        var saved = Board();
        Click(Sidebar.NewProjectCommand, "New project created");

        // The picker returns this path instead of asking.
        _editor.Host.FilePicker.ChosenFile = SavedFile;
        Click(Sidebar.LoadProjectCommand, "Loaded ZenteVia_Project.json");

        // Assert.Equal compares the arrays element by element, so after the round trip each part
        // and trace must compare equal to the one saved.
        Assert.Equal(saved, Board());
        Assert.Equal(9, Main.Components.Count);
        Assert.False(Main.CanUndo);
    }

    [Fact]
    public void Open_of_a_file_that_is_no_project_keeps_the_board_and_says_so()
    {
        Click(Sidebar.LoadExampleCommand, "Arduino example loaded");
        var before = Board();
        var notAProject = Path.Combine(_editor.Folder, "notes.json");
        // Despite the .json name, the content is not JSON at all.
        File.WriteAllText(notAProject, "<svg>not a project</svg>");

        _editor.Host.FilePicker.ChosenFile = notAProject;
        Click(Sidebar.LoadProjectCommand, "Load failed");

        // A failed load leaves the board exactly as it was.
        Assert.Equal(before, Board());
    }
}
