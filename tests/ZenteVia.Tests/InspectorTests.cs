using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.Views;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Tests;

/// <summary>
/// The inspector panel of the started program, on the example board the toolbar loads.
/// </summary>
[Collection(StartedProgramCollection.Name)]
public sealed class InspectorTests : IDisposable
{
    private readonly BoardCanvasInput _board = new();
    private readonly MainViewModel _main;
    private readonly InspectorView _view;

    public InspectorTests()
    {
        _main = _board.Main;
        _view = _board.Page.FindByName<InspectorView>("Inspector");
        ((IAsyncRelayCommand)_main.LoadExampleCommand).ExecuteAsync(null).GetAwaiter().GetResult();
    }

    public void Dispose() => _board.Dispose();

    /// <summary>
    /// A wrong binding fails here with its type, not later on a null.
    /// </summary>
    private InspectorViewModel Inspector => Assert.IsType<InspectorViewModel>(_view.BindingContext);

    private PCBComponent Part(string id) => _main.Components.Single(c => c.Id == id);

    private Trace Net(string netName) => _main.Traces.Single(t => t.NetName == netName);

    private static void Click(ICommand command, object? parameter = null) => command.Execute(parameter);

    /// <summary>Presses on the middle of the net's trace and drags off it, which splits it at a new junction.</summary>
    private PCBComponent SplitByDrag(string netName)
    {
        var trace = Net(netName);
        var middle = (_main.GetPin(trace.FromPinId)!.GlobalPos!.Value + _main.GetPin(trace.ToPinId)!.GlobalPos!.Value) / 2f;
        var canvas = _main.CanvasViewModel!;
        // The press must land on this trace, or the drag would not split it.
        Assert.Equal(trace.Id, canvas.HitTestTraceId(middle));
        canvas.HandlePointerDown(middle);
        canvas.HandlePointerMove(middle + new Vector2(0f, 1.5f));
        canvas.HandlePointerMove(middle + new Vector2(0f, 3f));
        canvas.HandlePointerUp(middle + new Vector2(0f, 3f));
        // The example has no junction, so exactly one after the drag shows the split.
        return Assert.Single(_main.Components, c => c.IsJunction());
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // Up to 200 tries of 50 ms each, 10 seconds in all.
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public void Part_edits_reach_the_board_refuse_empty_or_used_names_and_undo()
    {
        Click(_main.SelectItemCommand, "R1");
        Assert.True(Inspector.IsSingleComponentSelected);
        var original = Part("R1");

        // A blank name counts as empty. "r2" clashes with R2, so the name check ignores case.
        // Neither refusal changes the part.
        Inspector.ComponentName = " ";
        Assert.Equal("Component name cannot be empty.", _main.StatusMessage);
        Inspector.ComponentName = "r2";
        Assert.Equal("Component with name 'r2' already exists on the board.", _main.StatusMessage);
        Assert.Equal("R1", Inspector.ComponentName);
        Assert.Equal(original, Part("R1"));

        Inspector.ComponentName = "R9";
        Inspector.ComponentValue = "1k";
        // A comma decimal is read as 12.5.
        Inspector.ComponentPositionX = "12,5";
        // The box keeps the text as typed.
        Assert.Equal("12,5", Inspector.ComponentPositionX);
        Click(Inspector.RotateComponentCommand, "270");
        Inspector.ComponentWidth = 12f;
        Click(Inspector.ToggleComponentLockCommand);
        Click(Inspector.SelectComponentColorCommand, "#EF4444");

        var edited = Part("R1");
        Assert.Equal(("R9", "1k", new Vector2(12.5f, original.Position.Y), 270f, 12f, (bool?)true, "#EF4444"),
            (edited.Name, edited.Value, edited.Position, edited.Rotation, edited.Width, edited.Locked, edited.Color));

        // The seven accepted edits each make one undo step; the refused names make none. Seven
        // undos restore the part and empty the history.
        for (var i = 0; i < 7; i++) Click(_main.UndoCommand);
        Assert.Equal(original, Part("R1"));
        Assert.False(_main.CanUndo);
    }

    [Fact]
    public void Trace_width_and_colour_reach_the_segments_through_junctions_and_its_curve_resets()
    {
        SplitByDrag("STATUS");
        var halves = _main.Traces.Where(t => t.NetName == "STATUS").ToList();
        Assert.Equal(2, halves.Count);
        // Only one half has a C2Offset after the drag. That half's curve is reset, and the other
        // half's C1Offset must stay.
        var first = halves.Single(t => t.C2Offset != null);
        var other = _main.Traces.First(t => t.NetName != "STATUS");

        Click(_main.SelectItemCommand, first.Id);
        Assert.True(Inspector.IsSingleTraceSelected);
        // Carries the width and colour across the junction to both halves.
        Inspector.ApplyToAllSegments = true;
        Inspector.TraceWidth = 0.8f;
        Click(Inspector.SelectTraceColorCommand, "#3B82F6");
        Click(Inspector.ResetTraceOffsetsCommand);

        var status = _main.Traces.Where(t => t.NetName == "STATUS").ToList();
        Assert.All(status, t => Assert.Equal((0.8f, "#3B82F6"), (t.Width, t.Color)));
        var reset = status.Single(t => t.Id == first.Id);
        Assert.Equal((null, null), (reset.C1Offset, reset.C2Offset));
        Assert.Equal(halves.Single(t => t.Id != first.Id).C1Offset, status.Single(t => t.Id != first.Id).C1Offset);
        // A trace on another net must not change.
        Assert.Equal(other, _main.Traces.Single(t => t.Id == other.Id));
    }

    [Fact]
    public void Several_traces_take_one_width_and_colour()
    {
        var a = Net("SENSOR_0");
        var b = Net("PWM_3");
        Click(_main.SelectItemCommand, a.Id);
        Click(_main.ToggleSelectionCommand, b.Id);
        Assert.True(Inspector.IsBulkTracesSelected);

        // Takes effect only when the apply command runs.
        Inspector.BulkTraceWidth = 1.2f;
        Click(Inspector.ApplyBulkTraceWidthCommand);
        Click(Inspector.SelectBulkTraceColorCommand, "#8B5CF6");

        Assert.All(new[] { a.Id, b.Id }, id =>
            Assert.Equal((1.2f, "#8B5CF6"), _main.Traces.Where(t => t.Id == id).Select(t => (t.Width, t.Color)).Single()));
        // An unselected trace keeps the example's 0.2 mm width.
        Assert.Equal(0.2f, Net("SENSOR_1").Width);
    }

    [Fact]
    public void A_junction_takes_a_set_type_and_cycles_through_the_types()
    {
        var junction = SplitByDrag("SENSOR_2");
        Assert.True(Inspector.IsJunctionSelected);
        // A new junction starts as smooth. Cycling goes Linear, Independent, Smooth.
        Assert.Equal("smooth", Inspector.ComponentJunctionType);

        Click(Inspector.SetJunctionTypeCommand, "Linear");
        Assert.Equal(JunctionType.Linear, Part(junction.Id).JunctionType);
        Click(Inspector.CycleJunctionTypeCommand);
        Assert.Equal(JunctionType.Independent, Part(junction.Id).JunctionType);
        Click(Inspector.CycleJunctionTypeCommand);
        Assert.Equal(JunctionType.Smooth, Part(junction.Id).JunctionType);
        Assert.True(Inspector.IsSmoothJunction);
    }

    [Fact]
    public void Selection_stack_lists_isolates_deletes_and_hovers_items()
    {
        var trace = Net("I2C_SDA");
        Click(_main.SelectItemCommand, trace.Id);
        Click(_main.ToggleSelectionCommand, "R1");
        Click(_main.ToggleSelectionCommand, "R2");
        // The trace was selected first, yet the stack lists the parts before it.
        Assert.Equal(new[] { "R1", "R2", trace.Id }, Inspector.SelectionStack.Select(item => item.Id));

        Inspector.OnMouseEnterItem("R2");
        Assert.Equal("R2", _main.CanvasViewModel!.HoveredCompId);
        Assert.Equal("R2", Inspector.HoveredItemId);
        Inspector.OnMouseLeaveItem();
        Assert.Null(_main.CanvasViewModel.HoveredCompId);

        Click(Inspector.DeleteItemCommand, "R2");
        Assert.DoesNotContain(_main.Components, c => c.Id == "R2");
        Assert.Equal(new[] { "R1", trace.Id }, Inspector.SelectionStack.Select(item => item.Id));
        // The header count follows the delete.
        Assert.Contains(Descendants(_view).OfType<Label>(), label => label.Text == "SELECTION (2)");

        Click(Inspector.IsolateItemCommand, trace.Id);
        Assert.Equal(new[] { trace.Id }, _main.SelectedIds);
        Assert.Equal(trace.Id, Assert.Single(Inspector.SelectionStack).Id);
    }

    [Fact]
    public async Task Drc_section_shows_the_last_run_and_focusing_a_violation_centres_the_view_on_it()
    {
        // A part moved onto another one is a violation.
        Click(_main.SelectItemCommand, "R2");
        Inspector.ComponentPositionY = Part("R1").Position.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        await _main.PendingDelayedDrcTask!;

        Click(Inspector.RunDrcCommand);
        // The host has no UI thread, so the list may still be filling when the status arrives.
        await WaitUntil(() => !Inspector.IsDrcRunning && Inspector.DrcStatus == DrcStatus.Fail && Inspector.DrcErrorItems.Count == _main.DrcMessages.Count);
        // The count is of invalid traces, not of messages.
        Assert.Equal($"Errors ({_main.InvalidTraceIds.Count})", Inspector.DrcStatusText);
        Assert.Equal(_main.DrcMessages, Inspector.DrcErrorItems.Select(item => item.Message));
        var last = Inspector.DrcErrorItems[^1];
        var row = Descendants(_view).OfType<Label>().First(label => label.Text == "⚠ " + last.Message);
        Assert.True(((VisualElement)row.Parent).IsVisible);

        Click(Inspector.FocusDrcErrorCommand, last.Index);
        var marker = _main.ViolationMarkers[last.Index];
        var canvas = _main.CanvasViewModel!;
        // Focusing centres the marker: offset + marker × scale equals half the canvas, to 2
        // decimals.
        Assert.Equal(canvas.CanvasWidth / 2, _main.Viewport.X + marker.X * _main.Viewport.Scale, 2);
        Assert.Equal(canvas.CanvasHeight / 2, _main.Viewport.Y + marker.Y * _main.Viewport.Scale, 2);
        Assert.Equal(last.Index, _main.ActiveViolationIndex);
        await WaitUntil(() => _main.ActiveViolationScale == 1f);
    }

    private static IEnumerable<Element> Descendants(Element element) =>
        ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().SelectMany(child => Descendants(child).Prepend(child));
}
