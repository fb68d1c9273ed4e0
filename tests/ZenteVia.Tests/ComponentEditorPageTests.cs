using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Host;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Localization;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Shapes;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// The component editor as the started program opens it: a modal page over the main window, used
/// through its canvas, its buttons and the keyboard actions the platform inputs send.
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class ComponentEditorPageTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own session, and Dispose
    /// ends it.
    /// </summary>
    private readonly EditorSession _editor = new();

    public void Dispose() => _editor.Dispose();

    private MauiHost Host => _editor.Host;

    private MainViewModel Main => _editor.Main;

    private IReadOnlyList<Page> Modals => Host.ModalPages(Host.Windows[0]);

    /// <summary>The editor on top of the main window, laid out as the platform shows it.</summary>
    private ComponentEditorPage Editor()
    {
        // The editor is the topmost modal and comes wrapped in a NavigationPage, so the page is
        // that navigation page's current page.
        var modal = Assert.IsType<NavigationPage>(Modals[^1]);
        // Lay out before reading the canvas, because Touch divides by its Width and the pixel
        // checks index into its CanvasSize.
        Host.Layout();
        return Assert.IsType<ComponentEditorPage>(modal.CurrentPage);
    }

    private ComponentEditorPage OpenNewPart()
    {
        Main.ToolbarViewModel.ShowComponentEditorCommand.Execute(null);
        return Editor();
    }

    private static ComponentEditorViewModel Vm(ComponentEditorPage page) => (ComponentEditorViewModel)page.BindingContext;

    private static SKCanvasView CanvasOf(ComponentEditorPage page) => MauiHost.Canvases(page).Single();

    /// <summary>Sends a mouse event to the canvas at a world point, in canvas pixels as the platform does.</summary>
    private static void Touch(ComponentEditorPage page, SKTouchAction action, Vector2 world, SKMouseButton button = SKMouseButton.Left, int wheelDelta = 0)
    {
        var canvas = CanvasOf(page);
        // Ratio of canvas pixels to device-independent units. For example, an 800 px canvas laid
        // out 400 units wide gives 2.
        var scale = canvas.CanvasSize.Width / (float)canvas.Width;
        var dip = page.Viewport.WorldToScreen(world, canvas.CanvasSize.Width, canvas.CanvasSize.Height, (float)canvas.Width);
        // The point is scaled from units to pixels because touch events carry canvas pixels. The
        // contact flag is set only while pressed or moving, as a held button reports it.
        var args = new SKTouchEventArgs(1, action, button, SKTouchDeviceType.Mouse, new SKPoint(dip.X * scale, dip.Y * scale), action is SKTouchAction.Pressed or SKTouchAction.Moved, wheelDelta);
        ((ISKCanvasViewController)canvas).OnTouch(args);
    }

    /// <summary>
    /// Pressed, two moves and a release. A Click is the same drag with from equal to to, so it
    /// still sends Moved events, just at the same point.
    /// </summary>
    private static void Drag(ComponentEditorPage page, Vector2 from, Vector2 to)
    {
        Touch(page, SKTouchAction.Pressed, from);
        Touch(page, SKTouchAction.Moved, (from + to) / 2f);
        Touch(page, SKTouchAction.Moved, to);
        Touch(page, SKTouchAction.Released, to);
    }

    private static void Click(ComponentEditorPage page, Vector2 at) => Drag(page, at, at);

    /// <summary>Clicks the page button with this tooltip (or text).</summary>
    private static void Press(ComponentEditorPage page, string name)
    {
        // Takes the first match and throws if no button has that tooltip or text.
        var button = page.GetVisualTreeDescendants().OfType<Button>()
            .First(b => ToolTipProperties.GetText(b) as string == name || b.Text == name);
        button.SendClicked();
    }

    /// <summary>Clicks the tool's toolbox button unless the tool is already active (a second click turns it off).</summary>
    private static void PickTool(ComponentEditorPage page, string toolName)
    {
        // A second click on the active tool would turn it off, so an active tool is left alone.
        if (Vm(page).SelectedTool == toolName) return;
        var buttons = page.FindByName<VerticalStackLayout>("ToolSectionsLayout").GetVisualTreeDescendants().OfType<Button>();
        // Single: each tool has exactly one toolbox button.
        buttons.Single(b => (string)b.CommandParameter == toolName).SendClicked();
    }

    private static ComponentEditorShape PlacePin(ComponentEditorPage page, Vector2 at)
    {
        PickTool(page, LibraryConstants.ToolNameThroughHolePin);
        Click(page, at);
        // A placed shape is appended, so it is the last one.
        return Vm(page).Shapes[^1];
    }

    [Fact]
    public void Toolbar_command_opens_the_editor_for_a_new_part_as_a_modal_page()
    {
        var page = OpenNewPart();

        Assert.Equal("Component Editor", page.Title);
        // A new part starts with exactly one rectangular body and no name.
        var body = Assert.Single(Vm(page).Shapes);
        Assert.Equal(ComponentEditorShapeKind.BodyRect, body.Kind);
        Assert.Equal(string.Empty, Vm(page).ComponentName);
    }

    [Fact]
    public void Modal_command_opens_the_editor_for_a_new_part()
    {
        Main.ModalViewModel.ShowComponentEditorCommand.Execute(null);

        Assert.Equal(ComponentEditorShapeKind.BodyRect, Assert.Single(Vm(Editor()).Shapes).Kind);
    }

    [Fact]
    public void Sidebar_command_opens_the_editor_for_an_existing_footprint()
    {
        var resistor = Host.Services.GetRequiredService<IFootprintFactory>().GetFootprint("resistor")!;

        Main.SidebarViewModel.OpenComponentEditorCommand.Execute("resistor");

        var editor = Vm(Editor());
        Assert.Equal(resistor.Name, editor.ComponentName);
        Assert.Equal(resistor.Pins.Count, editor.Shapes.Count(s => s.Kind is ComponentEditorShapeKind.ThroughHolePin or ComponentEditorShapeKind.SmdPad));
    }

    [Fact]
    public void An_opened_footprint_shows_its_half_circle_arc_as_a_curve_along_the_arc()
    {
        var arc = Host.Services.GetRequiredService<IFootprintFactory>().GetFootprint("dip")!.Symbol!.Shapes.Single(s => s.Type == DrawingShapeType.Arc);
        // Centre and radius from the arc's bounding box. For example, X = 0 and W = 4 give cx = 2
        // and r = 2.
        var (cx, cy, r) = (arc.X + arc.W / 2f, arc.Y + arc.H / 2f, arc.W / 2f);

        Main.SidebarViewModel.OpenComponentEditorCommand.Execute("dip");

        var curve = Vm(Editor()).Shapes.Single(s => s.Kind == ComponentEditorShapeKind.Curve);
        var (start, end) = (new Vector2(curve.X, curve.Y), new Vector2(curve.LineEndX, curve.LineEndY));
        // The curve's ends are the arc's right and left ends on the centre line.
        Assert.True(Vector2.Distance(start, new Vector2(cx + r, cy)) < 0.01f && Vector2.Distance(end, new Vector2(cx - r, cy)) < 0.01f);
        var geometry = Host.Services.GetRequiredService<IComponentEditorGeometryService>();
        var (c1, c2) = geometry.GetBezierControlPoints(start, end, curve);
        // The half circle's middle point (cx, cy + r) must lie on the Bezier, within 0.05.
        Assert.True(geometry.DistanceToBezier(new Vector2(cx, cy + r), start, c1, c2, end) < 0.05f);
    }

    [Fact]
    public void Canvas_draws_the_part_through_the_renderer()
    {
        var page = OpenNewPart();
        var canvas = CanvasOf(page);
        // A pixel counts as empty if it shows only the background or a grid dot.
        var empty = new[] { ComponentEditorConstants.SkiaColors.CanvasBackground, ComponentEditorConstants.SkiaColors.GridDot };
        SKColor PixelAt(Vector2 world)
        {
            var screen = page.Viewport.WorldToScreen(world, canvas.CanvasSize.Width, canvas.CanvasSize.Height, (float)canvas.Width);
            // The frame is read again on each call, so this sees the latest drawn frame. It needs
            // at least one frame drawn.
            using var frame = SKBitmap.FromImage(canvas.LastFrame!);
            return frame.GetPixel((int)screen.X, (int)screen.Y);
        }

        // (1, 0.5) lies inside the default body.
        Assert.DoesNotContain(PixelAt(new Vector2(1f, 0.5f)), empty);
        var pinAt = new Vector2(10.16f, 7.62f);
        // The pin spot must be empty before the pin is placed, or the last check would prove
        // nothing.
        Assert.Contains(PixelAt(pinAt), empty);

        // A placed pin is drawn in the next frame.
        PlacePin(page, pinAt);
        Assert.DoesNotContain(PixelAt(pinAt), empty);
    }

    [Fact]
    public void Each_tool_places_or_draws_its_shape_on_the_canvas()
    {
        var page = OpenNewPart();
        var registry = Host.Services.GetRequiredService<IComponentEditorShapeRegistry>();
        var at = new Vector2(-15.24f, -15.24f);

        // Select is skipped because it places no shape.
        foreach (var tool in Vm(page).ToolButtons.Where(b => b.ToolName != LibraryConstants.ToolNameSelect))
        {
            var kind = registry.FindByToolName(tool.ToolName)!.Kind;
            var before = Vm(page).Shapes.Count(s => s.Kind == kind);
            PickTool(page, tool.ToolName);
            Drag(page, at, at + new Vector2(2.54f, 2.54f));

            var isBody = kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle;
            // Body tools replace the single body, so their count stays 1. Every other tool adds
            // one shape.
            Assert.True((isBody ? 1 : before + 1) == Vm(page).Shapes.Count(s => s.Kind == kind), tool.ToolName);
            // Moves two grid steps right, so the next 2.54 drag starts clear of this shape.
            at += new Vector2(5.08f, 0f);
        }
    }

    [Fact]
    public void Select_tool_selects_and_moves_a_shape_in_one_undo_step()
    {
        var page = OpenNewPart();
        var pin = PlacePin(page, new Vector2(10.16f, 0f));
        PickTool(page, LibraryConstants.ToolNameSelect);

        Drag(page, new Vector2(10.16f, 0f), new Vector2(15.24f, 5.08f));

        var moved = Vm(page).SelectedShape!;
        // Records compare by value, so this also checks that nothing but X and Y changed.
        Assert.Equal(pin with { X = 15.24f, Y = 5.08f }, moved);
        Assert.Contains(moved, Vm(page).Shapes);
        Press(page, "Undo");
        // A single Undo undoes the whole drag, even though it sent two move events.
        Assert.Contains(pin, Vm(page).Shapes);
        Press(page, "Redo");
        Assert.Contains(moved, Vm(page).Shapes);
    }

    [Fact]
    public void Dragging_a_curve_control_handle_bends_the_curve()
    {
        var page = OpenNewPart();
        PickTool(page, Vm(page).ToolButtons.Single(b => b.ToolName.Contains("Curve", StringComparison.OrdinalIgnoreCase)).ToolName);
        Drag(page, new Vector2(0f, -10.16f), new Vector2(15.24f, -10.16f));
        var curve = Vm(page).Shapes.Single(s => s.Kind == ComponentEditorShapeKind.Curve);
        var geometry = Host.Services.GetRequiredService<IComponentEditorGeometryService>();
        // c1 is the handle on the start side. The drag below starts on it to grab it.
        var (c1, _) = geometry.GetBezierControlPoints(new Vector2(curve.X, curve.Y), new Vector2(curve.LineEndX, curve.LineEndY), curve);
        PickTool(page, LibraryConstants.ToolNameSelect);

        Drag(page, c1, c1 + new Vector2(0f, -5.08f));

        var bent = Vm(page).Shapes.Single(s => s.Kind == ComponentEditorShapeKind.Curve);
        var (bentC1, _) = geometry.GetBezierControlPoints(new Vector2(bent.X, bent.Y), new Vector2(bent.LineEndX, bent.LineEndY), bent);
        // Compared to one decimal place.
        Assert.Equal(c1.Y - 5.08f, bentC1.Y, 1);
        // Only the end X values are compared, as the endpoints must not move with the handle.
        Assert.Equal((curve.X, curve.LineEndX), (bent.X, bent.LineEndX));
    }

    [Fact]
    public void Clicking_a_line_end_without_dragging_adds_no_undo_step()
    {
        var page = OpenNewPart();
        PickTool(page, I18nFacade.ShapeLine);
        Drag(page, new Vector2(5.08f, 5.08f), new Vector2(10.16f, 5.08f));
        PickTool(page, LibraryConstants.ToolNameSelect);

        Click(page, new Vector2(10.16f, 5.08f));
        // If the click had pushed a step, this Undo would revert only that step and the line would
        // stay.
        Press(page, "Undo");

        Assert.DoesNotContain(Vm(page).Shapes, s => s.Kind == ComponentEditorShapeKind.Line);
    }

    [Fact]
    public void Inspector_edits_change_the_selected_shape()
    {
        var page = OpenNewPart();
        PlacePin(page, new Vector2(10.16f, 0f));
        var editor = Vm(page);

        // X is set as text, as the inspector field sends it.
        editor.SelectedShapeX = "12.7";
        editor.SelectedShapeLabel = "VCC";
        editor.SelectedShapeRotation = 45f;

        var pin = editor.Shapes[^1];
        Assert.Equal((12.7f, "VCC", 45f), (pin.X, pin.Label, pin.Rotation));
        // Same instance: the selection follows the shape that replaced the edited one.
        Assert.Same(pin, editor.SelectedShape);
    }

    [Fact]
    public void Toolbar_buttons_duplicate_rotate_colour_delete_and_clear()
    {
        var page = OpenNewPart();
        var pin = PlacePin(page, new Vector2(10.16f, 0f));
        var editor = Vm(page);

        Press(page, "Duplicate");
        var copy = editor.Shapes[^1];
        // The copy sits one grid step to the right, with the next pin label.
        Assert.Equal((pin.X + editor.GridSize, editor.IncrementPinLabel(pin.Label)), (copy.X, copy.Label));
        Press(page, "Rotate 90°");
        Assert.Equal(90f, editor.Shapes[^1].Rotation);
        // Shape 0 is the body, so Delete below removes the body.
        editor.SelectedShape = editor.Shapes[0];
        editor.SetSelectedColorCommand.Execute("#60A5FA");
        Assert.Equal("#60A5FA", editor.Shapes[0].Color);
        Press(page, "Delete");
        Assert.DoesNotContain(editor.Shapes, s => s.Kind == ComponentEditorShapeKind.BodyRect);
        Press(page, "Clear canvas");
        // Clearing leaves a fresh part: just the one body.
        Assert.Equal(ComponentEditorShapeKind.BodyRect, Assert.Single(editor.Shapes).Kind);
    }

    [Fact]
    public void Keyboard_actions_reach_the_view_model_commands()
    {
        var page = OpenNewPart();
        var editor = Vm(page);

        page.ExecuteAction(ComponentEditorAction.SelectTool2);
        Assert.Equal(LibraryConstants.ToolNameThroughHolePin, editor.SelectedTool);
        Click(page, new Vector2(10.16f, 0f));
        page.ExecuteAction(ComponentEditorAction.SelectAll);
        // Body plus the clicked pin.
        Assert.Equal(2, editor.SelectedShapes.Count);
        page.ExecuteAction(ComponentEditorAction.Duplicate);
        // Both selected shapes are copied.
        Assert.Equal(4, editor.Shapes.Count);
        page.ExecuteAction(ComponentEditorAction.RotateSelected);
        Assert.All(editor.SelectedShapes, s => Assert.Equal(90f, s.Rotation));
        page.ExecuteAction(ComponentEditorAction.DeleteSelected);
        // Only the copies are removed, so Duplicate moved the selection onto the copies.
        Assert.Equal(2, editor.Shapes.Count);
        page.ExecuteAction(ComponentEditorAction.Undo);
        Assert.Equal(4, editor.Shapes.Count);
        page.ExecuteAction(ComponentEditorAction.Redo);
        Assert.Equal(2, editor.Shapes.Count);
        page.ExecuteAction(ComponentEditorAction.Escape);
        // Escape leaves no tool active, shown as an empty name.
        Assert.Equal(string.Empty, editor.SelectedTool);
        page.ExecuteAction(ComponentEditorAction.ZoomIn);
        Assert.True(page.Viewport.ZoomLevel > ComponentEditorConstants.Viewport.DefaultZoom);
        page.ExecuteAction(ComponentEditorAction.ResetView);
        Assert.Equal(ComponentEditorConstants.Viewport.DefaultZoom, page.Viewport.ZoomLevel);
    }

    [Fact]
    public void Zoom_buttons_and_the_mouse_wheel_zoom_the_canvas()
    {
        var page = OpenNewPart();
        var canvas = CanvasOf(page);

        Press(page, "Zoom in");
        // One step multiplies the zoom by 1.2. The view model shows it as a percentage, with the
        // default zoom at 100.
        Assert.Equal(ComponentEditorConstants.Viewport.DefaultZoom * 1.2f, page.Viewport.ZoomLevel, 3);
        Assert.Equal(120f, Vm(page).ZoomLevel, 3);

        // The wheel zooms about the pointer: the world point under it stays there.
        var pivot = new Vector2(5.08f, 2.54f);
        // 120 is one wheel notch toward zooming in.
        Touch(page, SKTouchAction.WheelChanged, pivot, wheelDelta: 120);
        Assert.Equal(ComponentEditorConstants.Viewport.DefaultZoom * 1.2f * ComponentEditorConstants.Viewport.WheelZoomInFactor, page.Viewport.ZoomLevel, 3);
        var screen = page.Viewport.WorldToScreen(pivot, canvas.CanvasSize.Width, canvas.CanvasSize.Height, (float)canvas.Width);
        var back = page.Viewport.ScreenToWorld(screen.X, screen.Y, canvas.CanvasSize.Width, canvas.CanvasSize.Height, (float)canvas.Width);
        Assert.True(Vector2.Distance(pivot, back) < 0.01f);

        Press(page, "Reset zoom");
        // Reset returns the zoom to 100 percent.
        Assert.Equal(100f, Vm(page).ZoomLevel, 3);
    }

    [Fact]
    public void Shortcuts_button_opens_the_shortcuts_panel()
    {
        var page = OpenNewPart();
        // The panel is the scroll view's grandparent.
        var panel = (VisualElement)page.FindByName<ScrollView>("ShortcutsScrollView").Parent.Parent;
        Assert.False(panel.IsVisible);

        Press(page, "Shortcuts");

        Assert.True(panel.IsVisible);
        var list = (Layout)page.FindByName<ScrollView>("ShortcutsScrollView").Content;
        Assert.Equal(Vm(page).Shortcuts.Count, list.Children.Count);
        // Rules out both counts being zero.
        Assert.NotEmpty(list.Children);
    }

    [Fact]
    public void Save_puts_the_footprint_into_the_library_lists_it_and_closes_the_editor()
    {
        var page = OpenNewPart();
        // Two pins, one on each side of the origin.
        PlacePin(page, new Vector2(-2.54f, 0f));
        PlacePin(page, new Vector2(2.54f, 0f));
        Vm(page).ComponentName = "Page Part";

        Press(page, "Save");

        var saved = Host.Services.GetRequiredService<IFootprintFactory>().GetAll().Single(d => d.Name == "Page Part");
        Assert.Equal(2, saved.Pins.Count);
        Assert.Contains(Main.SidebarViewModel.LibraryItems, item => item.Id == saved.Id && item.IsCustom);
        // Saving also closes the editor, leaving no modal.
        Assert.Empty(Modals);
    }

    [Fact]
    public void Cancel_closes_the_editor_without_saving()
    {
        var library = Host.Services.GetRequiredService<IFootprintFactory>();
        // The count is taken before the editor opens, so it must be unchanged after Cancel.
        var count = library.GetAll().Count();
        var page = OpenNewPart();
        Vm(page).ComponentName = "Never Saved";

        Press(page, "Cancel");

        Assert.Empty(Modals);
        Assert.Equal(count, library.GetAll().Count());
    }

    [Fact]
    public void Deleting_a_custom_footprint_from_the_sidebar_takes_its_parts_off_the_board()
    {
        var page = OpenNewPart();
        PlacePin(page, new Vector2(0f, 0f));
        Vm(page).ComponentName = "Doomed Part";
        Press(page, "Save");
        var id = Main.SidebarViewModel.LibraryItems.Single(item => item.Name == "Doomed Part").Id;
        Main.SidebarViewModel.SelectFootprintCommand.Execute(id);
        // With a footprint selected, a press and release on the board places one part at (20, 20).
        Main.CanvasViewModel.HandlePointerDown(new Vector2(20f, 20f));
        Main.CanvasViewModel.HandlePointerUp(new Vector2(20f, 20f));
        Assert.Contains(Main.Components, c => c.FootprintId == id);

        // One delete removes the library entry and every board part that uses it.
        Main.SidebarViewModel.DeleteCustomComponentCommand.Execute(id);

        Assert.DoesNotContain(Main.Components, c => c.FootprintId == id);
        Assert.DoesNotContain(Main.SidebarViewModel.LibraryItems, item => item.Id == id);
    }
}
