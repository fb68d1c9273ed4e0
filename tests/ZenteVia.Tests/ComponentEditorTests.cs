using Microsoft.Extensions.DependencyInjection;
using ZenteVia.Components;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.Infrastructure;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.History;
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.Localization;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

[Collection(StartedProgramCollection.Name)]
public sealed class ComponentEditorTests : IDisposable
{
    /// <summary>
    /// A new session for each test, ended in Dispose.
    /// </summary>
    private readonly EditorSession _editor = new();

    public void Dispose() => _editor.Dispose();

    /// <summary>The program's footprint library: the one the started program registers.</summary>
    private IFootprintFactory Library => _editor.Host.Services.GetRequiredService<IFootprintFactory>();

    /// <summary>A second library on the started program's components folder, as a new start reads it.</summary>
    private IFootprintFactory ReadAgain() =>
        new FootprintFactory(_editor.Host.Services.GetRequiredService<IApplicationBootstrapper>().GetDefaultComponentsDirectory());

    /// <summary>The editor and its tool controller as the started program builds them.</summary>
    private (ComponentEditorViewModel Editor, ComponentEditorToolController Tool) OpenEditor() =>
        (_editor.Host.Services.GetRequiredService<ComponentEditorViewModel>(),
         (ComponentEditorToolController)_editor.Host.Services.GetRequiredService<IComponentEditorToolController>());

    private static void Drag(ComponentEditorToolController tool, ComponentEditorViewModel editor, float x1, float y1, float x2, float y2)
    {
        tool.HandlePointerDown(new Vector2(x1, y1), false, editor);
        // Only one move, straight to the end point.
        tool.HandlePointerMove(new Vector2(x2, y2), editor);
        tool.HandlePointerUp(new Vector2(x2, y2), editor);
    }

    private static void Click(ComponentEditorToolController tool, ComponentEditorViewModel editor, float x, float y) => Drag(tool, editor, x, y, x, y);

    /// <summary>A 4 × 2 body at the origin with through-hole pins 1 and 2 at x = ∓2.54, saved as "Test Part".</summary>
    private static void DrawAndSavePart(ComponentEditorViewModel editor, ComponentEditorToolController tool)
    {
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameBodyRect);
        // Off-grid clicks snap to the grid. (0.3, −0.2) gives a body centred at the origin, and
        // the pin clicks give x = −2.54 and 2.54.
        Click(tool, editor, 0.3f, -0.2f);
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameThroughHolePin);
        Click(tool, editor, -2.6f, 0.1f);
        Click(tool, editor, 2.5f, 0f);
        editor.ComponentName = "Test Part";
        editor.SaveCommand.Execute(null);
    }

    [Fact]
    public void Placed_body_and_pins_are_saved_to_the_library()
    {
        var (editor, tool) = OpenEditor();

        DrawAndSavePart(editor, tool);

        var saved = ReadAgain().GetAll().Single(d => d.Name == "Test Part");
        // Pins are numbered in placement order.
        Assert.Equal(["1", "2"], saved.Pins.Select(p => p.Id));
        Assert.Equal(-2.54f, saved.Pins[0].LocalPos.X, 3);
        Assert.Equal(2.54f, saved.Pins[1].LocalPos.X, 3);
        Assert.All(saved.Pins, p => Assert.Equal(0f, p.LocalPos.Y, 3));
        Assert.Equal("rect", saved.EffectiveOutline);
        var body = Assert.Single(saved.Symbol!.Shapes);
        // The rect is stored from its corner. A 4 × 2 body centred at (0, 0) gives X = −2 and Y =
        // −1.
        Assert.Equal((DrawingShapeType.Rect, -2f, -1f, 4f, 2f), (body.Type, body.X, body.Y, body.W, body.H));
    }

    [Fact]
    public void Opening_a_saved_footprint_gives_back_its_shapes()
    {
        var (editor, tool) = OpenEditor();
        DrawAndSavePart(editor, tool);
        var library = ReadAgain();
        var (reopened, _) = OpenEditor();

        reopened.LoadFootprint(library.GetAll().Single(d => d.Name == "Test Part").Id);

        // SetEquals ignores order and repeats. The count check catches extra or missing copies.
        Assert.True(editor.Shapes.ToHashSet().SetEquals(reopened.Shapes));
        Assert.Equal(editor.Shapes.Count, reopened.Shapes.Count);
        // Its own name does not count as taken.
        Assert.True(reopened.SaveCommand.CanExecute(null));
    }

    [Fact]
    public void A_pin_drawn_by_dragging_takes_the_hole_size_set_on_the_pin_before()
    {
        var (editor, tool) = OpenEditor();
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameThroughHolePin);
        Click(tool, editor, 0f, 0f);
        // This applies to the pin just placed, which is still selected.
        editor.SelectedShapeHoleDiameter = 0.6;

        Drag(tool, editor, 5.08f, 0f, 6.5f, 0f);

        // Rounded to two places because the value is stored as a float.
        Assert.Equal([0.6f, 0.6f], editor.Shapes.Where(s => s.Kind == ComponentEditorShapeKind.ThroughHolePin).Select(s => MathF.Round(s.HoleDiameter, 2)));
    }

    [Fact]
    public void A_cut_circle_part_reopens_unchanged_after_each_save()
    {
        var (editor, tool) = OpenEditor();
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameBodyCutCircle);
        Click(tool, editor, 0f, 0f);
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameThroughHolePin);
        Click(tool, editor, 2.54f, 0f);
        editor.ComponentName = "Cut Part";
        editor.SaveCommand.Execute(null);

        // Two rounds, so a change that builds up over repeated save and reopen cycles shows.
        for (var round = 0; round < 2; round++)
        {
            var (reopened, _) = OpenEditor();
            reopened.LoadFootprint(ReadAgain().GetAll().Single(d => d.Name == "Cut Part").Id);
            // One round body in its place, and its chord does not come back as a loose line.
            Assert.Equal(editor.Shapes.Select(s => (s.Kind, s.X, s.Y, s.Width)), reopened.Shapes.Select(s => (s.Kind, s.X, s.Y, s.Width)));
            reopened.SaveCommand.Execute(null);
        }
    }

    [Fact]
    public void Dragging_with_the_rectangle_tool_sizes_the_body()
    {
        var (editor, tool) = OpenEditor();
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameBodyRect);

        // The corners snap to (−5.08, −2.54) and (5.08, 2.54). That gives a body 10.16 × 5.08
        // centred at (0, 0).
        Drag(tool, editor, -5f, -2.6f, 5.1f, 2.5f);

        var body = Assert.Single(editor.Shapes);
        Assert.Equal((ComponentEditorShapeKind.BodyRect, 0f, 0f), (body.Kind, body.X, body.Y));
        Assert.Equal(10.16f, body.Width, 3);
        Assert.Equal(5.08f, body.Height, 3);
    }

    [Fact]
    public void Box_selected_shapes_move_together_in_one_undo_step()
    {
        var (editor, tool) = OpenEditor();
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameThroughHolePin);
        Click(tool, editor, 10.16f, 0f);
        Click(tool, editor, 15.24f, 0f);
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameSelect);

        // The box from (7, −3) to (18, 3) encloses both pins.
        Drag(tool, editor, 7f, -3f, 18f, 3f);
        Assert.Equal(2, editor.SelectedShapes.Count);
        // The offset (0.14, 5) snaps to (0, 5.08), and both selected pins move by it.
        Drag(tool, editor, 10.16f, 0f, 10.3f, 5f);

        var pins = editor.Shapes.Where(s => s.Kind == ComponentEditorShapeKind.ThroughHolePin).ToList();
        Assert.All(pins, p => Assert.Equal(5.08f, p.Y, 3));
        Assert.Equal([10.16f, 15.24f], pins.Select(p => MathF.Round(p.X, 2)));
        // One Undo moves both pins back.
        editor.UndoCommand.Execute(null);
        Assert.All(editor.Shapes.Where(s => s.Kind == ComponentEditorShapeKind.ThroughHolePin), p => Assert.Equal(0f, p.Y, 3));
    }

    [Fact]
    public void Dragging_a_line_end_handle_moves_only_that_end()
    {
        var (editor, tool) = OpenEditor();
        editor.SelectToolCommand.Execute(I18nFacade.ShapeLine);
        Drag(tool, editor, 5f, 5f, 10f, 5f);
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameSelect);

        // The line snapped to (5.08, 5.08)–(10.16, 5.08). The drag grabs its end, and (10, 10)
        // snaps to (10.16, 10.16).
        Drag(tool, editor, 10.16f, 5.08f, 10f, 10f);

        var line = editor.Shapes.Single(s => s.Kind == ComponentEditorShapeKind.Line);
        Assert.Equal([5.08f, 5.08f, 10.16f, 10.16f], new[] { line.X, line.Y, line.LineEndX, line.LineEndY }.Select(v => MathF.Round(v, 2)));
    }

    [Fact]
    public void A_deleted_shape_comes_back_on_undo_and_goes_again_on_redo()
    {
        var (editor, tool) = OpenEditor();
        editor.SelectToolCommand.Execute(LibraryConstants.ToolNameSelect);
        // A click at the origin selects the default body.
        Click(tool, editor, 0f, 0f);

        editor.DeleteSelectedShapeCommand.Execute(null);
        Assert.Empty(editor.Shapes);
        editor.UndoCommand.Execute(null);
        Assert.Equal(ComponentEditorShapeKind.BodyRect, Assert.Single(editor.Shapes).Kind);
        editor.RedoCommand.Execute(null);
        Assert.Empty(editor.Shapes);
    }

    [Fact]
    public void A_name_already_in_the_library_is_refused()
    {
        var library = Library;
        var (editor, _) = OpenEditor();

        // Padded and upper-cased, the name is still refused, so the check trims it and ignores
        // case.
        editor.ComponentName = " " + library.GetAll().First().Name.ToUpperInvariant() + " ";

        Assert.False(editor.IsComponentNameValid);
        Assert.NotNull(editor.ComponentNameError);
        Assert.False(editor.SaveCommand.CanExecute(null));
    }
}
