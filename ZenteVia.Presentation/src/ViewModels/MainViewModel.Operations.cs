/*
 * Provides the editing operations behind the main window's commands. Pins are rebuilt from
 * component placement and footprints, undo and redo swap serialized project snapshots, and the
 * design rule check (DRC) publishes its results into the shared violation collections. It also
 * covers file export, viewport zoom and unsaved-change tracking. Undo, redo and dirty tracking all
 * work on the string returned by SerializeProject. A DRC run copies the collections on the main
 * thread, checks them off that thread, then writes the results back on the main thread.
 * TriggerDelayedDrc and RecheckTraceDrc each cancel their own pending run before scheduling a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Services;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.Presentation.ViewModels;

public partial class MainViewModel : ViewModelBase, IComponentEditorHost
{
    #region Commands

    /// <summary>
    /// The null! initializer only silences the nullable warning, so reading any of these commands
    /// before it is assigned yields null.
    /// </summary>
    public ICommand SplitTraceCommand { get; private set; } = null!;
    public ICommand RunDrcCommand { get; private set; } = null!;
    public ICommand ClearViolationsCommand { get; private set; } = null!;

    public ICommand SaveProjectCommand { get; private set; } = null!;
    public ICommand LoadProjectCommand { get; private set; } = null!;
    public ICommand LoadExampleCommand { get; private set; } = null!;
    public ICommand NewProjectCommand { get; private set; } = null!;

    public ICommand ExportSvgCommand { get; private set; } = null!;
    public ICommand ExportGerberCommand { get; private set; } = null!;
    public ICommand ExportGrblCommand { get; private set; } = null!;

    public ICommand UndoCommand { get; private set; } = null!;
    public ICommand RedoCommand { get; private set; } = null!;

    public ICommand ZoomToFitCommand { get; private set; } = null!;
    public ICommand ZoomInCommand { get; private set; } = null!;
    public ICommand ZoomOutCommand { get; private set; } = null!;
    public ICommand ResetViewCommand { get; private set; } = null!;
    public ICommand ResetZoomCommand { get; private set; } = null!;

    public ICommand CopyDebugReportCommand { get; private set; } = null!;
    public ICommand UploadBoardOutlineCommand { get; private set; } = null!;
    public ICommand ClearBoardOutlineCommand { get; private set; } = null!;

    #endregion

    #region Selection

    /// <summary>
    /// Builds a new collection on every read, in the order of Components, so edits to the returned
    /// collection do not change the selection or the components.
    /// </summary>
    public ObservableCollection<PCBComponent> SelectedComponents =>
        new(Components.Where(c => SelectedIds.Contains(c.Id)));

    /// <summary>
    /// Like SelectedComponents, a fresh copy filtered by SelectedIds is returned on every read.
    /// </summary>
    public ObservableCollection<Trace> SelectedTraces =>
        new(Traces.Where(t => SelectedIds.Contains(t.Id)));

    public bool HasSelection => SelectedIds.Count > 0;

    #endregion

    #region Statistics & notification

    /// <summary>
    /// Keys use default string equality, so footprint ids differing only in case count separately;
    /// for example three "R0805" components and one "SOT23" give {R0805: 3, SOT23: 1}.
    /// </summary>
    public IReadOnlyDictionary<string, int> GetComponentCountByFootprint() =>
        Components.CountBy(c => c.FootprintId).ToDictionary();

    /// <summary>
    /// Sums widths per colour starting from 0; for example two red traces of width 0.25 and 0.5
    /// give red: 0.75.
    /// </summary>
    public IReadOnlyDictionary<string, float> GetTotalTraceWidthByColor() =>
        Traces.AggregateBy(t => t.Color, 0f, (acc, t) => acc + t.Width).ToDictionary();

    /// <summary>
    /// Raises a change for Components so bindings re-read it even though the collection instance
    /// itself was not replaced.
    /// </summary>
    public void NotifyComponentsChanged() => OnPropertyChanged(nameof(Components));

    #endregion

    #region Dispatcher helpers

    /// <summary>
    /// Runs an action on the main thread if a dispatcher is available,
    /// otherwise runs it directly (for tests/headless scenarios).
    /// </summary>
    private void RunOnMainThread(Action action) => Dispatcher.RunOnMainThread(action);

    /// <summary>
    /// Runs an async action on the main thread if a dispatcher is available,
    /// otherwise runs it directly (for tests/headless scenarios).
    /// </summary>
    private Task RunOnMainThreadAsync(Action action) => Dispatcher.RunOnMainThreadAsync(action);

    /// <summary>
    /// Runs an async function on the main thread if a dispatcher is available,
    /// otherwise runs it directly (for tests/headless scenarios).
    /// </summary>
    private Task<T> RunOnMainThreadAsync<T>(Func<T> func) => Dispatcher.RunOnMainThreadAsync(func);

    #endregion

    #region Pins & canvas updates
    /// <summary>
    /// Rebuilds both lookup tables and the full pin list from scratch: each footprint pin is copied
    /// with a global id of the form "componentId.pinId". A component whose footprint cannot be
    /// found still enters _componentLookup but contributes no pins.
    /// </summary>
    public void UpdateAllPins()
    {
        _componentLookup.Clear();
        var newPins = new List<Pin>();
        foreach (var component in Components)
        {
            _componentLookup[component.Id] = component;
            var footprint = _footprintFactory.GetFootprint(component.FootprintId);
            if (footprint is null) continue;
            foreach (var pin in footprint.Pins)
            {
                // A null, zero or negative diameter becomes null, because the pattern "is > 0"
                // fails for null and for non-positive values.
                var newHoleDiameter = pin.HoleDiameter is > 0 ? pin.HoleDiameter : null;
                var newGlobalPos = CalculateGlobalPinPosition(component, pin);
                // The with expression copies the footprint pin and overrides only its identity,
                // owner, position and hole size, so other pin data comes straight from the
                // footprint.
                newPins.Add(pin with
                {
                    Id = $"{component.Id}.{pin.Id}",
                    ComponentId = component.Id,
                    GlobalPos = newGlobalPos,
                    HoleDiameter = newHoleDiameter
                });
            }
        }

        // When the count is unchanged, only entries that differ by value equality are replaced in
        // place, so observers see individual replacements instead of a full reset.
        if (AllPins.Count == newPins.Count)
        {
            for (var i = 0; i < newPins.Count; i++)
            {
                if (AllPins[i] != newPins[i])
                    AllPins[i] = newPins[i];
            }
        }
        else
        {
            // A different count means pins were added or removed, so the list is cleared and
            // refilled in the new order.
            AllPins.Clear();
            foreach (var pin in newPins)
                AllPins.Add(pin);
        }

        // The pin lookup is rebuilt last so it points at the instances now held in AllPins; a
        // duplicate id keeps the later pin.
        _pinLookup.Clear();
        foreach (var pin in AllPins)
            _pinLookup[pin.Id] = pin;
    }

    /// <summary>
    /// Refreshes only the global positions of pins already in AllPins. It adds and removes no pins,
    /// so a footprint change needs UpdateAllPins. An empty id collection returns immediately.
    /// </summary>
    public void UpdatePinsForComponents(IReadOnlyCollection<string> componentIds)
    {
        if (componentIds.Count == 0) return;

        foreach (var componentId in componentIds)
        {
            var component = GetComponent(componentId);
            if (component is null) continue;
            var footprint = _footprintFactory.GetFootprint(component.FootprintId);
            if (footprint is null) continue;

            // Each footprint pin is found by a linear scan of AllPins, so the cost grows with pins
            // per component times the total pin count.
            foreach (var pin in footprint.Pins)
            {
                var pinId = $"{component.Id}.{pin.Id}";
                var newGlobalPos = CalculateGlobalPinPosition(component, pin);

                for (var i = 0; i < AllPins.Count; i++)
                {
                    var existing = AllPins[i];
                    // Ids are matched ignoring case here, unlike the exact comparison used in some
                    // other lookups in this file.
                    if (!string.Equals(existing.Id, pinId, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // An unchanged position breaks out without replacing the entry, so no change
                    // notification is raised for it.
                    if (existing.GlobalPos == newGlobalPos) break;

                    var updated = existing with { GlobalPos = newGlobalPos };
                    AllPins[i] = updated;
                    // The lookup entry is replaced together with the list entry so both keep
                    // referring to the same updated pin.
                    _pinLookup[pinId] = updated;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rotates the pin's local offset by the component rotation in degrees, then translates it by
    /// the component position; for example position (10,5), local (2,0) and rotation 180 give
    /// rotated (-2,0) and global (8,5).
    /// </summary>
    private Vector2 CalculateGlobalPinPosition(PCBComponent component, Pin pin)
    {
        var footprint = _footprintFactory.GetFootprint(component.FootprintId);
        return component.Position + pin.LocalPos.RotateDegrees(component.Rotation);
    }

    #endregion

    #region Undo/Redo (snapshot-based)
    public bool CanUndo => _history.CanUndo;
    public bool CanRedo => _history.CanRedo;

    /// <summary>
    /// Records the state as it is at the moment of the call, so for undo to return to the
    /// pre-change state it has to be called before the change is made. Both availability flags are
    /// raised because the history change can affect either.
    /// </summary>
    public void PushUndo()
    {
        _history.Push(SerializeProject());
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    /// <summary>
    /// The current snapshot is handed to the history along with the request, and a null result
    /// means there is nothing to undo, so the project is left untouched.
    /// </summary>
    private void Undo()
    {
        var current = SerializeProject();
        var previous = _history.Undo(current);
        if (previous is null) return;

        // Preserve the user's current viewport so undo doesn't fling the camera.
        var savedViewport = Viewport;
        DeserializeProject(previous, false);
        Viewport = savedViewport;
        StatusMessage = "Undo";
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        // The restored geometry can have different violations, so a debounced DRC is scheduled
        // rather than run immediately.
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Mirrors Undo, including keeping the viewport and scheduling a debounced DRC.
    /// </summary>
    private void Redo()
    {
        var current = SerializeProject();
        var next = _history.Redo(current);
        if (next is null) return;

        var savedViewport = Viewport;
        DeserializeProject(next, false);
        Viewport = savedViewport;
        StatusMessage = "Redo";
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }
    #endregion

    #region Design Rule Check
    /// <summary>
    /// Gets the task of the pending delayed DRC execution, if any.
    /// Use this to await the completion of a triggered delayed DRC.
    /// </summary>
    public Task? PendingDelayedDrcTask { get; private set; }

    /// <summary>
    /// Works in three main-thread phases: mark the run as started, copy the inputs, then publish
    /// the results. The check itself runs between them without holding the main thread. The finally
    /// block clears IsDrcRunning on success, on cancellation and on error.
    /// </summary>
    public async Task RunDrcAsync(CancellationToken ct = default)
    {
        await RunOnMainThreadAsync(() =>
        {
            IsDrcRunning = true;
            DrcStatus = DrcStatus.Running;
            StatusMessage = "Running Design Rule Check...";
        });

        try
        {
            // Lists are copied on the main thread so the check never iterates collections the UI
            // may be changing while it runs.
            var (componentsSnapshot, tracesSnapshot, effectiveDrcClearance) = await RunOnMainThreadAsync(() =>
                (Components.ToList(), Traces.ToList(), TraceClearance));

            var result = await _drcService.RunCheckAsync(componentsSnapshot, tracesSnapshot, effectiveDrcClearance, ct);
            // Checked again after the await so that a run cancelled by a newer one never publishes
            // its results over the newer state.
            ct.ThrowIfCancellationRequested();

            // Only involved ids that match a trace in the snapshot, ignoring case, are kept, so
            // component ids in a violation do not mark anything as invalid.
            var invalidTraceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var messages = new List<string>();
            var markers = new List<Vector2>();

            if (!result.IsValid)
            {
                foreach (var v in result.Violations)
                {
                    messages.Add(v.Message);
                    // Violation locations are narrowed to float for the marker list. Markers and
                    // messages are added in the same order, one of each per violation.
                    markers.Add(new Vector2((float)v.Location.X, (float)v.Location.Y));
                    foreach (var involvedId in v.InvolvedComponentIds)
                    {
                        var trace = tracesSnapshot.FirstOrDefault(t => string.Equals(t.Id, involvedId, StringComparison.OrdinalIgnoreCase));
                        if (trace is not null) invalidTraceIds.Add(trace.Id);
                    }
                }

                // The published results replace the previous ones entirely. Traces is raised as
                // well so bindings that draw traces re-read and pick up the new invalid set.
                await RunOnMainThreadAsync(() =>
                {
                    ViolationMarkers.Clear();
                    foreach (var m in markers) ViolationMarkers.Add(m);
                    DrcMessages.Clear();
                    foreach (var msg in messages) DrcMessages.Add(msg);
                    InvalidTraceIds = invalidTraceIds;
                    DrcStatus = DrcStatus.Fail;
                    LastCheckResult = DrcCheckResult.Fail;
                    StatusMessage = $"DRC failed: {result.Violations.Count} violations found";
                    OnPropertyChanged(nameof(ViolationMarkers));
                    OnPropertyChanged(nameof(InvalidTraceIds));
                    OnPropertyChanged(nameof(Traces));
                });
            }
            else
            {
                // On a pass, the message list holds the single line "No violations found." and no
                // marker, so it is one entry longer than the marker list.
                await RunOnMainThreadAsync(() =>
                {
                    ViolationMarkers.Clear();
                    DrcMessages.Clear();
                    InvalidTraceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    DrcStatus = DrcStatus.Pass;
                    LastCheckResult = DrcCheckResult.Pass;
                    DrcMessages.Add("No violations found.");
                    StatusMessage = "DRC passed: No violations found";
                    OnPropertyChanged(nameof(ViolationMarkers));
                    OnPropertyChanged(nameof(InvalidTraceIds));
                    OnPropertyChanged(nameof(Traces));
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Expected when a new DRC run supersedes this one.
        }
        catch (Exception ex)
        {
            // The exception text overwrites drc_exception.txt in the user profile folder. Any
            // failure writing it is swallowed so the error is still reported below.
            try
            {
                var debugFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "drc_exception.txt");
                File.WriteAllText(debugFile, ex.ToString());
            }
            catch { }
            Console.Error.WriteLine($"[DRC ERROR] {ex}");
            // Only the status and messages change here: violation markers and invalid ids from any
            // earlier run are left as they are.
            await RunOnMainThreadAsync(() =>
            {
                DrcStatus = DrcStatus.Error;
                DrcMessages.Clear();
                DrcMessages.Add(ex.Message);
                StatusMessage = "DRC error: " + ex.Message;
            });
        }
        finally
        {
            await RunOnMainThreadAsync(() => { IsDrcRunning = false; });
        }
    }

    /// <summary>
    /// Returns all DRC state to Idle and None, with an empty, case-insensitive invalid set, and
    /// raises the same notifications as a completed run.
    /// </summary>
    private void ClearViolations()
    {
        RunOnMainThread(() =>
        {
            ViolationMarkers.Clear();
            DrcMessages.Clear();
            InvalidTraceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            DrcStatus = DrcStatus.Idle;
            LastCheckResult = DrcCheckResult.None;
            StatusMessage = "Violations cleared";
            OnPropertyChanged(nameof(ViolationMarkers));
            OnPropertyChanged(nameof(InvalidTraceIds));
            OnPropertyChanged(nameof(Traces));
        });
    }

    /// <summary>
    /// Uses its own cancellation source, separate from TriggerDelayedDrc, so the two schedulers do
    /// not cancel each other. The previous recheck is cancelled before the trace lookup, so even an
    /// unknown id stops a pending recheck.
    /// </summary>
    public void RecheckTraceDrc(string traceId)
    {
        _drcThrottleCts?.Cancel();
        _drcThrottleCts = new CancellationTokenSource();
        var token = _drcThrottleCts.Token;

        var trace = Traces.FirstOrDefault(t => t.Id == traceId);
        if (trace is null) return;

        // Iterates backwards so that removing an entry does not shift the indices still to be
        // visited. The marker at the same index is removed because RunDrcAsync fills both lists in
        // step. The bounds check covers a message that has no matching marker.
        for (var i = DrcMessages.Count - 1; i >= 0; i--)
        {
            if (DrcMessages[i].Contains(traceId, StringComparison.OrdinalIgnoreCase))
            {
                DrcMessages.RemoveAt(i);
                if (i < ViolationMarkers.Count)
                    ViolationMarkers.RemoveAt(i);
            }
        }

        // A new set is built and assigned instead of editing the existing one, so observers
        // receive a different instance.
        var newInvalidIds = new HashSet<string>(InvalidTraceIds, StringComparer.OrdinalIgnoreCase);
        newInvalidIds.Remove(traceId);
        InvalidTraceIds = newInvalidIds;

        // Status returns to Pass only from Fail, and only once no invalid traces remain.
        if (InvalidTraceIds.Count == 0 && DrcStatus == DrcStatus.Fail)
            DrcStatus = DrcStatus.Pass;

        OnPropertyChanged(nameof(InvalidTraceIds));
        OnPropertyChanged(nameof(Traces));
        OnPropertyChanged(nameof(ViolationMarkers));

        // After 300 ms a full DRC confirms the optimistic removal. A later call cancels both the
        // wait and any run it started, because the same token is passed through.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(300, token);
                if (token.IsCancellationRequested) return;

                await RunDrcAsync(token);
            }
            catch (TaskCanceledException) { }
        });
    }
    #endregion

    #region Delayed DRC scheduling
    /// <summary>
    /// Triggers DRC to run after a delay, canceling any pending delayed DRC run.
    /// Use for drag operations where DRC should run after the drag stops.
    /// </summary>
    /// <param name="delayMs">Delay in milliseconds before running DRC (default: 2000ms = 2 seconds).</param>
    public void TriggerDelayedDrc(int delayMs = DefaultDrcDebounceDelayMs)
    {
        CancellationToken token;
        // The lock makes the cancel, dispose and replace sequence atomic, so concurrent callers
        // cannot both keep a live source. The token is captured inside the lock for the same
        // reason.
        lock (_delayedDrcLock)
        {
            _delayedDrcCts?.Cancel();
            _delayedDrcCts?.Dispose();
            _delayedDrcCts = new CancellationTokenSource();
            token = _delayedDrcCts.Token;
        }

        // The newest task replaces the property, so awaiting it waits for the latest schedule. For
        // example calls at 0 ms and 500 ms with a 2000 ms delay produce one run at about 2500 ms.
        // Cancelling also stops a run already in progress, since its token reaches RunDrcAsync.
        PendingDelayedDrcTask = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(delayMs, token);
                if (token.IsCancellationRequested) return;
                await RunDrcAsync(token);
            }
            catch (TaskCanceledException)
            {
                // This run was superseded by a newer delayed DRC.
            }
        });
    }
    #endregion

    #region Export Operations
    /// <summary>
    /// A false result from the platform save is reported as a cancelled export; other failures
    /// become a status message instead of propagating.
    /// </summary>
    public async Task ExportSvgAsync(CancellationToken ct = default)
    {
        try
        {
            var svg = await _svgExportService.ExportToSvgAsync(
                BoardWidth,
                BoardHeight,
                Components,
                Traces,
                _footprintFactory,
                _bezierService,
                null,
                ct);

            var filename = $"ZenteVia_PCB_{DateTime.Now:yyyyMMdd_HHmmss}.svg";
            var data = Encoding.UTF8.GetBytes(svg);
            // The filter uses null-separated pairs of description and pattern, in the form
            // expected by the platform save dialog.
            var filter = "SVG Files (*.svg)\0*.svg\0All Files (*.*)\0*.*\0";
            if (!await PlatformSaveAsync(filename, data, filter, "svg", "image/svg+xml"))
                StatusMessage = "SVG export cancelled";
        }
        catch (OperationCanceledException) { StatusMessage = "SVG export cancelled"; }
        catch (Exception ex) { StatusMessage = "SVG export failed: " + ex.Message; }
    }

    /// <summary>
    /// Unlike the other exports, this one passes the board outline path. The zip archive is built
    /// on the thread pool with the same cancellation token.
    /// </summary>
    public async Task ExportGerberAsync(CancellationToken ct = default)
    {
        try
        {
            var bundle = await _gerberExportService.ExportAsync(
                BoardWidth,
                BoardHeight,
                Components,
                Traces,
                _footprintFactory,
                _bezierService,
                BoardOutlinePath,
                ct);

            var data = await Task.Run(() => bundle.CreateZipArchive("ZenteVia_PCB"), ct);
            var filename = $"ZenteVia_Gerber_{DateTime.Now:yyyyMMdd_HHmmss}.zip";
            var filter = "Gerber ZIP Package (*.zip)\0*.zip\0All Files (*.*)\0*.*\0";
            if (!await PlatformSaveAsync(filename, data, filter, "zip", "application/zip"))
                StatusMessage = "Gerber export cancelled";
        }
        catch (OperationCanceledException) { StatusMessage = "Gerber export cancelled"; }
        catch (Exception ex) { StatusMessage = "Gerber export failed: " + ex.Message; }
    }

    public async Task ExportGrblAsync(CancellationToken ct = default)
    {
        try
        {
            // The typed nulls fix which overload of the export method is called.
            var gcode = await _grblExportService.ExportToGrblAsync(
                BoardWidth,
                BoardHeight,
                Components,
                Traces,
                _footprintFactory,
                _bezierService,
                (GrblExportOptions?)null,
                (string?)null,
                ct);

            var filename = $"ZenteVia_PCB_{DateTime.Now:yyyyMMdd_HHmmss}.nc";
            var data = Encoding.UTF8.GetBytes(gcode);
            var filter = "G-Code CNC Files (*.nc;*.gcode)\0*.nc;*.gcode\0All Files (*.*)\0*.*\0";
            if (!await PlatformSaveAsync(filename, data, filter, "nc", "text/plain"))
                StatusMessage = "GRBL export cancelled";
        }
        catch (OperationCanceledException) { StatusMessage = "GRBL export cancelled"; }
        catch (Exception ex) { StatusMessage = "GRBL export failed: " + ex.Message; }
    }
    #endregion

    #region Viewport Operations
    /// <summary>
    /// Starts from the board rectangle (0,0)–(BoardWidth,BoardHeight) and widens it by each
    /// component's half extents. It pads each side by 10% of the span, then fits at 85% of the
    /// tighter scale, clamped to 1–50. The content centre is placed at the canvas centre.
    /// </summary>
    public void ZoomToFit()
    {
        // The lifted comparison is false when CanvasViewModel is null, so a missing canvas or a
        // non-positive size falls back to 800×600.
        var canvasW = CanvasViewModel?.CanvasWidth > 0 ? CanvasViewModel.CanvasWidth : 800f;
        var canvasH = CanvasViewModel?.CanvasHeight > 0 ? CanvasViewModel.CanvasHeight : 600f;

        var contentMinX = 0f;
        var contentMinY = 0f;
        var contentMaxX = BoardWidth;
        var contentMaxY = BoardHeight;

        if (Components.Any())
        {
            foreach (var comp in Components)
            {
                var def = _footprintFactory.GetFootprint(comp.FootprintId);
                var (w, h) = comp.GetEffectiveDimensions(def);
                var halfW = w / 2f;
                var halfH = h / 2f;

                contentMinX = Math.Min(contentMinX, comp.Position.X - halfW);
                contentMaxX = Math.Max(contentMaxX, comp.Position.X + halfW);
                contentMinY = Math.Min(contentMinY, comp.Position.Y - halfH);
                contentMaxY = Math.Max(contentMaxY, comp.Position.Y + halfH);
            }
        }

        // Add 10% padding around all edges including the board
        var pad = 0.1f;
        var wSpan = contentMaxX - contentMinX;
        var hSpan = contentMaxY - contentMinY;
        contentMinX -= wSpan * pad;
        contentMaxX += wSpan * pad;
        contentMinY -= hSpan * pad;
        contentMaxY += hSpan * pad;

        var contentWidth = contentMaxX - contentMinX;
        var contentHeight = contentMaxY - contentMinY;

        var contentCenterX = (contentMinX + contentMaxX) / 2f;
        var contentCenterY = (contentMinY + contentMaxY) / 2f;

        // For an 800×600 canvas and a 100×80 board with no components, the padded box is 120×96
        // and the scales are 6.67 and 6.25, giving 5.3125. The centre (50,40) then yields X
        // 134.375 and Y 87.5. A zero span gives an infinite ratio, which Math.Min or the clamp
        // absorbs.
        var scaleX = canvasW / contentWidth;
        var scaleY = canvasH / contentHeight;
        var scale = Math.Min(scaleX, scaleY) * 0.85f;
        scale = Math.Clamp(scale, 1f, 50.0f);

        Viewport = new ViewportState
        {
            X = canvasW / 2f - contentCenterX * scale,
            Y = canvasH / 2f - contentCenterY * scale,
            Scale = scale
        };
    }

    /// <summary>
    /// Each step multiplies the scale by 1.2, capped at 50; for example 45 becomes 50, not 54. Only
    /// the scale changes, and the X and Y offsets are kept.
    /// </summary>
    public void ZoomIn()
    {
        var newScale = Math.Min(Viewport.Scale * 1.2f, 50.0f);
        Viewport = Viewport with { Scale = newScale };
    }

    /// <summary>
    /// Each step divides the scale by 1.2 with a floor of 1; for example 1.1 becomes 1 rather than
    /// 0.917.
    /// </summary>
    public void ZoomOut()
    {
        var newScale = Math.Max(Viewport.Scale / 1.2f, 1.0f);
        Viewport = Viewport with { Scale = newScale };
    }

    /// <summary>
    /// Uses a fixed scale of 10 and centres the board; for example an 800×600 canvas and a 100×80
    /// board give X -100 and Y -100.
    /// </summary>
    public void ResetView()
    {
        var canvasW = CanvasViewModel?.CanvasWidth > 0 ? CanvasViewModel.CanvasWidth : 800f;
        var canvasH = CanvasViewModel?.CanvasHeight > 0 ? CanvasViewModel.CanvasHeight : 600f;
        var boardCenterX = BoardWidth / 2f;
        var boardCenterY = BoardHeight / 2f;
        var newScale = 10f;

        Viewport = new ViewportState
        {
            X = canvasW / 2f - boardCenterX * newScale,
            Y = canvasH / 2f - boardCenterY * newScale,
            Scale = newScale
        };
    }

    public void ResetZoom() => ResetView();
    #endregion

    #region Dirty tracking & unsaved changes prompt
    /// <summary>
    /// Each read serializes the whole project and compares it ordinally with the snapshot stored by
    /// MarkClean, so the cost grows with project size.
    /// </summary>
    public bool HasUnsavedChanges => !string.Equals(_lastSavedSnapshot, SerializeProject(), StringComparison.Ordinal);
    public void MarkClean() => _lastSavedSnapshot = SerializeProject();

    /// <summary>
    /// Returns true when the caller may proceed. It returns false on Cancel or when the chosen save
    /// fails. Any other answer proceeds without saving.
    /// </summary>
    public async Task<bool> PromptSaveIfDirtyAsync(string actionDescription)
    {
        if (!HasUnsavedChanges) return true;

        var result = await _confirmationDialogService.AskSaveConfirmationAsync(
            "Save Changes?",
            $"You have unsaved changes in your project. Do you want to save before {actionDescription}?"
        );

        if (result == SaveConfirmationResult.Cancel)
            return false;

        if (result == SaveConfirmationResult.Save)
        {
            var saved = await SaveProjectAsync();
            if (!saved) return false;
        }

        return true;
    }
    #endregion

    #region Debug & Export
    /// <summary>
    /// Exceptions from building the report become a status message rather than escaping the
    /// command.
    /// </summary>
    private void CopyDebugReport()
    {
        try
        {
            GenerateDebugReport();
            StatusMessage = "Debug report generated successfully";
        }
        catch (Exception ex)
        {
            StatusMessage = "Debug report generation failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Lists the counts and at most the first ten components in collection order; for example 13
    /// components give ten detail lines plus "... and 3 more".
    /// </summary>
    private string GenerateDebugReport()
    {
        var report = new StringBuilder();
        report.AppendLine("ZenteVia Debug Report");
        report.AppendLine("========================");
        report.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        report.AppendLine();

        report.AppendLine($"Components: {Components.Count}");
        report.AppendLine($"Traces: {Traces.Count}");
        report.AppendLine($"Selected Items: {SelectedIds.Count}");
        report.AppendLine($"DRC Status: {DrcStatus}");
        report.AppendLine($"Violations: {ViolationMarkers.Count}");
        report.AppendLine();

        report.AppendLine("Component Details:");
        foreach (var comp in Components.Take(10))
        {
            report.AppendLine($"  {comp.Name} ({comp.FootprintId}) at {comp.Position}");
        }

        if (Components.Count > 10)
            report.AppendLine($"  ... and {Components.Count - 10} more");

        return report.ToString();
    }
    #endregion
}
