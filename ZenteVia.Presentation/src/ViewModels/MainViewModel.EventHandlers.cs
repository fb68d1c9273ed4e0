/*
 * Keeps the editor's view model in step with the rest of the UI through the messenger, and
 * declares its bindable commands. Changes to the component and trace collections refresh counts
 * and pins, schedule a delayed design-rule check, and broadcast the new collections. Incoming
 * request messages are routed to editing, selection, zoom, export and project operations. Outgoing
 * messages are driven by this object's own PropertyChanged events. Edits coming in by message push
 * an undo snapshot before they change anything, so undo returns to the earlier state.
 */
using System.Windows.Input;
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// Main ViewModel for the PCB Editor.
/// Manages state, handles commands, and coordinates between the UI and domain services.
/// </summary>
public partial class MainViewModel : ViewModelBase, IComponentEditorHost
{
    /// <summary>
    /// Wires collection events, message handlers and a PropertyChanged handler, all bound to this
    /// instance. Each call adds another set of subscriptions.
    /// </summary>
    private void SetupEventHandlers()
    {
        // Runs on every add, remove, replace or clear of Components, including the indexer
        // replacements in the update handler below. Pins and the selected-components projection
        // are rebuilt from the whole collection.
        Components.CollectionChanged += (s, e) =>
        {
            ComponentCount = Components.Count;
            UpdateAllPins();
            OnPropertyChanged(nameof(SelectedComponents));

            // Trigger delayed DRC validation
            TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
            // The live collection is sent, not a copy, so receivers see later changes too.
            Messenger.Send(new ComponentsChangedMessage(Components));
        };

        // Unlike the component handler, this one schedules no DRC run; the trace update handlers
        // below schedule it themselves.
        Traces.CollectionChanged += (s, e) =>
        {
            TraceCount = Traces.Count;
            OnPropertyChanged(nameof(SelectedTraces));
            Messenger.Send(new TracesChangedMessage(Traces));
        };

        // Register message handlers
        Messenger.Register<RequestPlaceComponentMessage>(this, (_, m) => PlaceComponent(m.FootprintId));
        Messenger.Register<RequestCancelPlacementMessage>(this, (_, _) => CancelPlacement());
        // The returned task is discarded, so the handler returns at once and the check runs on.
        Messenger.Register<RequestRunDrcMessage>(this, (_, _) => _ = RunDrcAsync());
        Messenger.Register<RequestFocusDrcViolationMessage>(this, (_, m) => _ = FocusDrcViolationAsync(m.Index));
        // The strategy is looked up by the requested format and given this view model as its
        // context.
        Messenger.Register<RequestExportMessage>(this, (_, m) => _ = _exportActionRegistry.GetStrategy(m.Format).ExecuteAsync(this));
        Messenger.Register<RequestSaveProjectMessage>(this, (_, _) => SaveProjectAsync());
        Messenger.Register<RequestLoadProjectMessage>(this, (_, _) => LoadProjectAsync());
        // Always loads the same bundled example file name.
        Messenger.Register<RequestLoadExampleMessage>(this, (_, _) => LoadExampleProjectWithConfirmationAsync("arduino.json"));
        Messenger.Register<RequestNewProjectMessage>(this, (_, _) => NewProjectWithConfirmationAsync());
        Messenger.Register<RequestUndoMessage>(this, (_, _) => Undo());
        Messenger.Register<RequestRedoMessage>(this, (_, _) => Redo());
        Messenger.Register<RequestCutMessage>(this, (_, _) =>
        {
            // The status text is set first and the selection is then deleted.
            if (HasSelection) { StatusMessage = $"Copied {SelectedIds.Count} items"; DeleteSelected(); }
        });
        Messenger.Register<RequestCopyMessage>(this, (_, _) =>
        {
            if (HasSelection) StatusMessage = $"Copied {SelectedIds.Count} items";
        });
        Messenger.Register<RequestPasteMessage>(this, (_, _) =>
        {
            StatusMessage = "Paste - Not implemented";
        });
        Messenger.Register<RequestDeleteSelectedMessage>(this, (_, _) => DeleteSelected());
        Messenger.Register<RequestDeleteItemMessage>(this, (_, m) => DeleteItem(m.ItemId));
        Messenger.Register<RequestRotateSelectedMessage>(this, (_, m) => RotateSelected(m.Degrees));
        Messenger.Register<RequestSetToolMessage>(this, (_, m) =>
        {
            // Leaving Place or Route drops the pending placement or route, so a half-finished
            // operation cannot outlive its tool. Both cancels reset the mode to Select, so the
            // chosen mode is set after them.
            if (m.Mode != InteractionMode.Place) CancelPlacement();
            if (m.Mode != InteractionMode.Route) CancelRouting();
            InteractionMode = m.Mode;
        });
        Messenger.Register<RequestZoomMessage>(this, (_, m) =>
        {
            // Each zoom action maps to a strategy object that changes this view model.
            _zoomActionRegistry.GetStrategy(m.Action).Execute(this);
        });
        Messenger.Register<RequestSetZoomLevelMessage>(this, (_, m) =>
        {
            // The record with-expression keeps every viewport field but Scale. Assigning Viewport
            // raises PropertyChanged, which sends EditorStateChangedMessage below.
            Viewport = Viewport with { Scale = m.Scale };
        });
        Messenger.Register<RequestUploadBoardOutlineMessage>(this, (_, _) => _ = UploadBoardOutlineAsync());
        Messenger.Register<RequestClearBoardOutlineMessage>(this, (_, _) => ClearBoardOutline());
        Messenger.Register<RequestDuplicateSelectedMessage>(this, (_, _) => DuplicateSelected());
        Messenger.Register<RequestClearSelectionMessage>(this, (_, _) => ClearSelection());
        Messenger.Register<RequestSelectItemMessage>(this, (_, m) =>
        {
            if (m.Toggle) ToggleSelection(m.ItemId);
            else SelectItem(m.ItemId);
        });
        // Setting HoveredCompId leads, through PropertyChanged, to a HoveredItemChangedMessage.
        Messenger.Register<RequestSetHoveredItemMessage>(this, (_, m) => HoveredCompId = m.ItemId);
        Messenger.Register<RequestUpdateComponentMessage>(this, (_, m) =>
        {
            // Ids are matched ignoring case, so "R1" and "r1" name the same component. Only the
            // first match is replaced.
            var oldComp = Components.FirstOrDefault(e => string.Equals(e.Id, m.Component.Id, StringComparison.OrdinalIgnoreCase));
            // Nothing happens when no component has that id or the incoming object compares equal
            // to the stored one, so no empty undo step is recorded.
            if (oldComp is not null && oldComp != m.Component)
            {
                // The snapshot is taken before the replacement, so undo restores the old
                // component.
                PushUndo();
                var idx = Components.IndexOf(oldComp);
                // Replacing by index raises CollectionChanged, so the Components handler above
                // also runs for this edit.
                Components[idx] = m.Component;

                // Refresh pins of the updated component
                UpdatePinsForComponents([m.Component.Id]);

                CanvasViewModel?.Invalidate();
                TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
                Messenger.Send(new ComponentsChangedMessage(Components));
            }
        });
        Messenger.Register<RequestUpdateTraceMessage>(this, (_, m) =>
        {
            // An unchanged trace is ignored, so no undo step is pushed for it.
            if (m.OldTrace != m.NewTrace)
            {
                PushUndo();
                // Redraw, DRC and broadcast happen only when ReplaceTrace reports that it found
                // and replaced the old trace.
                if (ReplaceTrace(m.OldTrace, m.NewTrace))
                {
                    CanvasViewModel?.Invalidate();
                    TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
                    Messenger.Send(new TracesChangedMessage(Traces));
                }
            }
        });

        Messenger.Register<RequestBulkTraceWidthMessage>(this, (_, m) =>
        {
            // Only selected traces whose width differs by more than 0.001 are changed. With a
            // width of 0.25 and a request of 0.2505 the difference is 0.0005, so that trace is
            // left alone. ToList takes a snapshot because the loop writes into Traces.
            var targetTraces = Traces.Where(t => SelectedIds.Contains(t.Id) && Math.Abs(t.Width - m.Width) > 0.001f).ToList();
            if (targetTraces.Count > 0)
            {
                PushUndo();
                foreach (var oldT in targetTraces)
                {
                    // Each trace is found again by IndexOf, and the index is checked before it is
                    // written.
                    var idx = Traces.IndexOf(oldT);
                    if (idx >= 0)
                    {
                        // Each indexer write raises the Traces handler, which sends a
                        // TracesChangedMessage per trace before the final one below.
                        Traces[idx] = oldT with { Width = m.Width };
                    }
                }
                TriggerDelayedDrc(DefaultDrcDebounceDelayMs); // Required for error overlays due to width change!
                Messenger.Send(new TracesChangedMessage(Traces));
            }
        });

        Messenger.Register<RequestBulkTraceColorMessage>(this, (_, m) =>
        {
            // Colors are compared ignoring case, so "#FF0000" and "#ff0000" count as equal and
            // such a trace is skipped.
            var targetTraces = Traces.Where(t => SelectedIds.Contains(t.Id) && !string.Equals(t.Color, m.Color, StringComparison.OrdinalIgnoreCase)).ToList();
            if (targetTraces.Count > 0)
            {
                PushUndo();
                foreach (var oldT in targetTraces)
                {
                    var idx = Traces.IndexOf(oldT);
                    if (idx >= 0)
                    {
                        Traces[idx] = oldT with { Color = m.Color };
                    }
                }
                Messenger.Send(new TracesChangedMessage(Traces));
            }
        });

        Messenger.Register<RequestClearViolationsMessage>(this, (_, _) => ClearViolations());

        Messenger.Register<RequestUpdateBoardSettingsMessage>(this, (_, m) =>
        {
            // If any of the three values differs by more than 0.001, one undo step covers all
            // three assignments.
            if (Math.Abs(BoardWidth - m.BoardWidth) > 0.001f || Math.Abs(BoardHeight - m.BoardHeight) > 0.001f || Math.Abs(TraceClearance - m.TraceClearance) > 0.001f)
            {
                PushUndo();
                BoardWidth = m.BoardWidth;
                BoardHeight = m.BoardHeight;
                TraceClearance = m.TraceClearance;
            }
        });

        Messenger.Register<RequestDeleteComponentInstancesMessage>(this, (_, m) =>
        {
            // Every placed instance of the footprint is removed, matched ignoring case. Each
            // Remove fires the Components handler, which sends the change message and schedules
            // DRC.
            var targets = Components.Where(e => e.FootprintId.Equals(m.FootprintId, StringComparison.OrdinalIgnoreCase)).ToList();
            if (targets.Count > 0)
            {
                PushUndo();
                foreach (var t in targets)
                {
                    Components.Remove(t);
                }
            }
        });

        // One-way state sync: Domain → UI
        Messenger.Register<StatusMessageUpdateMessage>(this, (_, m) => StatusMessage = m.Message);
        // Values within 0.001 are not reassigned. Each assignment raises PropertyChanged, which
        // sends BoardSettingsChangedMessage again. If that echo reaches this handler, the values
        // match and nothing is set, so it ends there.
        Messenger.Register<BoardSettingsChangedMessage>(this, (_, m) =>
        {
            if (Math.Abs(BoardWidth - m.BoardWidth) > 0.001f) BoardWidth = m.BoardWidth;
            if (Math.Abs(BoardHeight - m.BoardHeight) > 0.001f) BoardHeight = m.BoardHeight;
            if (Math.Abs(TraceClearance - m.TraceClearance) > 0.001f) TraceClearance = m.TraceClearance;
            // A null path leaves the current outline in place instead of clearing it.
            if (m.BoardOutlinePath is not null) BoardOutlinePath = m.BoardOutlinePath;
        });
        Messenger.Register<GridSettingsChangedMessage>(this, (_, m) =>
        {
            // Grid settings are dropped while no toolbar view model is attached.
            if (ToolbarViewModel is not null)
            {
                ToolbarViewModel.GridSize = m.GridSize;
                ToolbarViewModel.IsGridVisible = m.IsGridVisible;
                ToolbarViewModel.IsGridSnapped = m.IsGridSnapped;
            }
        });

        // The canvas reports its drag state, and this handler mirrors it.
        Messenger.Register<CanvasDragStateChangedMessage>(this, (_, m) => IsDragging = m.IsDragging);

        // State sync: UI → Domain (send messages when state changes)
        PropertyChanged += (s, e) =>
        {
            // A new selection reissues the selected-item projections, the status text and a
            // SelectionChangedMessage with the matching components, traces and all pins.
            if (e.PropertyName == nameof(SelectedIds))
            {
                OnPropertyChanged(nameof(SelectedComponents));
                OnPropertyChanged(nameof(SelectedTraces));
                UpdateStatusMessage();

                // Send SelectionChangedMessage BEFORE EditorStateChangedMessage
                // so consumers see the selection data before the HasSelection flag
                var selectedComps = Components.Where(c => SelectedIds.Contains(c.Id)).ToList();
                var selectedTraces = Traces.Where(t => SelectedIds.Contains(t.Id)).ToList();
                Messenger.Send(new SelectionChangedMessage(SelectedIds, selectedComps, selectedTraces, AllPins));
            }
            if (e.PropertyName == nameof(HoveredCompId))
            {
                Messenger.Send(new HoveredItemChangedMessage(HoveredCompId));
            }
            // Any property that feeds the toolbar state sends one full snapshot, not the single
            // changed value.
            if (e.PropertyName == nameof(SelectedIds) || e.PropertyName == nameof(InteractionMode) || e.PropertyName == nameof(Viewport) || e.PropertyName == nameof(IsPlacingComponent) || e.PropertyName == nameof(CanUndo) || e.PropertyName == nameof(CanRedo))
            {
                Messenger.Send(new EditorStateChangedMessage(CanUndo, CanRedo, HasSelection, InteractionMode, Viewport.Scale, IsPlacingComponent));
            }
            if (e.PropertyName == nameof(PendingFootprintId))
            {
                Messenger.Send(new PendingFootprintChangedMessage(PendingFootprintId));
            }
            if (e.PropertyName == nameof(DrcStatus) || e.PropertyName == nameof(IsDrcRunning) || e.PropertyName == nameof(InvalidTraceIds))
            {
                // A null InvalidTraceIds is reported as zero invalid traces.
                Messenger.Send(new DrcStatusChangedMessage(DrcStatus, InvalidTraceIds?.Count ?? 0, IsDrcRunning, DrcMessages));
            }

            // These four properties are what the settings handler above compares, so the two form
            // the round trip guarded there.
            if (e.PropertyName == nameof(BoardWidth) || e.PropertyName == nameof(BoardHeight) || e.PropertyName == nameof(TraceClearance) || e.PropertyName == nameof(BoardOutlinePath))
            {
                Messenger.Send(new BoardSettingsChangedMessage(BoardWidth, BoardHeight, TraceClearance, BoardOutlinePath));
            }
        };
    }

    #region Commands

    /// <summary>
    /// Each command starts as null! and is assigned elsewhere in this class, as the private setter
    /// allows. It must be set before a view binds to it.
    /// </summary>
    public ICommand PlaceComponentCommand { get; private set; } = null!;
    public ICommand CancelPlacementCommand { get; private set; } = null!;
    public ICommand SelectItemCommand { get; private set; } = null!;
    public ICommand ToggleSelectionCommand { get; private set; } = null!;
    public ICommand ClearSelectionCommand { get; private set; } = null!;
    public ICommand SelectAllCommand { get; private set; } = null!;
    public ICommand DeleteSelectedCommand { get; private set; } = null!;
    public ICommand DuplicateSelectedCommand { get; private set; } = null!;
    public ICommand MoveSelectedCommand { get; private set; } = null!;
    public ICommand RotateSelectedCommand { get; private set; } = null!;
    public ICommand StartRoutingCommand { get; private set; } = null!;
    public ICommand CompleteRoutingCommand { get; private set; } = null!;
    public ICommand CancelRoutingCommand { get; private set; } = null!;
    #endregion
}
