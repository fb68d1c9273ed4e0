/*
 * Moves a board design between the view model's live collections and a JSON document, and drives
 * the tap-based placement mode and the two-click routing mode. Saving copies components, traces
 * and board geometry into plain data objects and hands the encoded bytes to the file storage
 * service. Loading reads a chosen file and refills the same collections in place. Save, load,
 * new-project and example paths each keep the serialized text in _lastSavedSnapshot as the saved
 * baseline. Edits that change the design call PushUndo before they mutate anything, and each
 * interaction mode is entered by one method and left by its matching cancel method.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenteVia.Components;
using System;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Application.Services;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Collections;
using ZenteVia.Presentation.Models;
using ZenteVia.Application.Services.Interfaces;
using SkiaSharp;

namespace ZenteVia.Presentation.ViewModels;

public partial class MainViewModel : ViewModelBase, IComponentEditorHost
{
    /// <summary>
    /// Returns false both when the user cancels and when an exception is thrown, so a caller can
    /// treat any false as "not saved" and stop whatever was waiting on the save. The snapshot is
    /// updated only after the storage service reports success, so a failed save leaves the baseline
    /// unchanged.
    /// </summary>
    public async Task<bool> SaveProjectAsync()
    {
        try
        {
            var json = SerializeProject();
            var bytes = System.Text.Encoding.UTF8.GetBytes(json);
            // The Windows filter string holds description and pattern pairs separated by null
            // characters, in the form the native file dialog reads.
            if (!await PlatformSaveAsync("ZenteVia_Project.json", bytes, "JSON Files (*.json)\0*.json\0All Files (*.*)\0*.*\0", "json", "application/json"))
            {
                StatusMessage = "Save cancelled";
                return false;
            }
            _lastSavedSnapshot = json;
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = "Save failed: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Sets the "Saved &lt;name&gt;" status only on success; on cancellation it leaves the status
    /// for the caller to set, and exceptions from the storage service reach the caller.
    /// </summary>
    private async Task<bool> PlatformSaveAsync(string defaultName, byte[] content, string winFilter, string winExt, string contentType = "application/octet-stream")
    {
        var saved = await _fileStorageService.SaveFileAsync(defaultName, content, contentType, winFilter, winExt);
        if (saved)
        {
            StatusMessage = $"Saved {defaultName}";
        }

        return saved;
    }

    /// <summary>
    /// Asks about unsaved work first; a false result from the prompt returns at once and leaves the
    /// current project untouched.
    /// </summary>
    public async Task LoadProjectAsync()
    {
        if (!await PromptSaveIfDirtyAsync("loading another project"))
        {
            return;
        }

        try
        {
            var openResult = await _fileStorageService.OpenFileAsync(
                "Open ZenteVia Project",
                new[] { ".json" },
                new[] { "application/json", "public.json", "public.text" });

            if (openResult is null)
            {
                StatusMessage = "Load cancelled";
                return;
            }

            // Both the stream and the reader are disposed when the block exits, including when
            // reading or deserialization throws.
            using (openResult.Stream)
            using (var reader = new StreamReader(openResult.Stream))
            {
                var json = await reader.ReadToEndAsync();
                // DeserializeProject parses the file and builds every object before it clears
                // anything, so malformed JSON ends in the "Load failed" status with the current
                // design still in place.
                DeserializeProject(json, clearHistory: true);
            }
            StatusMessage = $"Loaded {openResult.FileName}";
        }
        catch (Exception ex)
        {
            StatusMessage = "Load failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Copies the live model into data objects instead of serializing the view-model types
    /// directly. A null Locked is written as false. When a control-point offset is null, both of
    /// its axis values are written as null, so a trace without offsets round-trips with none.
    /// </summary>
    internal string SerializeProject()
    {
        var data = new ProjectData
        {
            BoardWidth = BoardWidth,
            BoardHeight = BoardHeight,
            BoardOutlinePath = BoardOutlinePath,
            Components = Components.Select(c => new ComponentData
            {
                Id = c.Id, FootprintId = c.FootprintId, Name = c.Name, Value = c.Value,
                X = c.Position.X, Y = c.Position.Y, Rotation = c.Rotation,
                Locked = c.Locked ?? false, JunctionType = c.JunctionType,
                Width = c.Width, Height = c.Height, Color = c.Color
            }).ToList(),
            Traces = Traces.Select(t => new TraceData
            {
                Id = t.Id, FromPinId = t.FromPinId, ToPinId = t.ToPinId,
                Width = t.Width, Color = t.Color, NetName = t.NetName,
                C1OffsetX = t.C1Offset?.X, C1OffsetY = t.C1Offset?.Y,
                C2OffsetX = t.C2Offset?.X, C2OffsetY = t.C2Offset?.Y
            }).ToList()
        };
        // This indented text is also what the other methods store in _lastSavedSnapshot.
        return JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// Builds all new objects before touching live state. It then clears and refills Components and
    /// Traces in place rather than replacing them, which keeps the collection instances that
    /// bindings may hold. SelectedIds and InvalidTraceIds get fresh instances instead. A JSON
    /// literal null deserializes to null, and the method then returns with nothing changed.
    /// </summary>
    internal void DeserializeProject(string json, bool clearHistory = true)
    {
        var data = JsonSerializer.Deserialize<ProjectData>(json);
        if (data is null) return;

        var newComponents = new ObservableCollection<PCBComponent>();
        // Missing components or traces arrays count as empty. A blank or whitespace color falls
        // back to the default component color.
        foreach (var c in data.Components ?? new List<ComponentData>())
            newComponents.Add(new PCBComponent
            {
                Id = c.Id, FootprintId = c.FootprintId, Name = c.Name, Value = c.Value,
                Position = new Vector2(c.X, c.Y), Rotation = c.Rotation,
                Locked = c.Locked, JunctionType = c.JunctionType,
                Width = c.Width, Height = c.Height,
                Color = !string.IsNullOrWhiteSpace(c.Color) ? c.Color : "#10B981"
            });

        var newTraces = new ObservableCollection<Trace>();
        foreach (var t in data.Traces ?? new List<TraceData>())
            newTraces.Add(new Trace
            {
                Id = t.Id, FromPinId = t.FromPinId, ToPinId = t.ToPinId,
                Width = t.Width, Color = t.Color, NetName = t.NetName,
                C1Offset = t.C1OffsetX is not null && t.C1OffsetY is not null ? new Vector2(t.C1OffsetX.Value, t.C1OffsetY.Value) : null,
                C2Offset = t.C2OffsetX is not null && t.C2OffsetY is not null ? new Vector2(t.C2OffsetX.Value, t.C2OffsetY.Value) : null
            });

        var newSelectedIds = new ObservableHashSet<string>();
        // Invalid trace ids compare case-insensitively, the same as the sets created by NewProject
        // and the example fallback.
        var newInvalidTraceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var newViolationMarkers = new ObservableCollection<Vector2>();
        var newBoardWidth = data.BoardWidth;
        var newBoardHeight = data.BoardHeight;
        var newBoardOutlinePath = data.BoardOutlinePath;

        // Clear current collections
        Components.Clear();
        Traces.Clear();
        SelectedIds = newSelectedIds;
        InvalidTraceIds = newInvalidTraceIds;
        ViolationMarkers.Clear();

        // Assign properties
        BoardWidth = newBoardWidth;
        BoardHeight = newBoardHeight;
        BoardOutlinePath = newBoardOutlinePath;

        // Add items to existing collections
        foreach (var c in newComponents) Components.Add(c);
        foreach (var t in newTraces) Traces.Add(t);


        // Pins are rebuilt once, after components and traces are both in place.
        UpdateAllPins();

        // With clearHistory false, the undo history, view and saved snapshot are left as they
        // were. The snapshot is taken only after the load, so it matches the loaded design.
        if (clearHistory)
        {
            _history.Clear();
            ZoomToFit();
            _lastSavedSnapshot = SerializeProject();
        }
        // Raised in both branches so that undo and redo availability is read again after the
        // collections change.
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    /// <summary>
    /// Loads a bundled example by file name. When no JSON comes back (null, empty or whitespace),
    /// it builds a fixed nine-part sensor breakout board in code instead.
    /// </summary>
    public void LoadExampleProject(string fileName = "arduino.json")
    {
        var json = ExampleProjects.LoadExampleJson(fileName);
        if (!string.IsNullOrWhiteSpace(json))
        {
            DeserializeProject(json, clearHistory: true);
            StatusMessage = $"Arduino example loaded from {Path.GetFileName(fileName)} — {Components.Count} components, {Traces.Count} routed nets";
            return;
        }

        Components.Clear();
        Traces.Clear();
        SelectedIds = new ObservableHashSet<string>();
        InvalidTraceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        ViolationMarkers.Clear();
        // Every fallback position below lies inside this board: x runs from 20 to 80 and y from 23
        // to 50.
        BoardWidth = 110f;
        BoardHeight = 76f;

        var arduino = new PCBComponent { Id = "U1", FootprintId = "arduino_nano", Name = "U1", Value = "Arduino Nano", Position = new Vector2(40f, 36f), Rotation = 0f };
        var header1 = new PCBComponent { Id = "J1", FootprintId = "header", Name = "J1", Value = "I2C SENSOR", Position = new Vector2(80f, 23f), Rotation = 0f };
        var header2 = new PCBComponent { Id = "J2", FootprintId = "header", Name = "J2", Value = "STATUS OUT", Position = new Vector2(80f, 33f), Rotation = 0f };
        var led = new PCBComponent { Id = "D1", FootprintId = "led", Name = "D1", Value = "GREEN", Position = new Vector2(20f, 27f), Rotation = 0f };
        var resUp = new PCBComponent { Id = "R1", FootprintId = "resistor", Name = "R1", Value = "330R", Position = new Vector2(70f, 39.8f), Rotation = 0f };
        var resDown = new PCBComponent { Id = "R2", FootprintId = "resistor", Name = "R2", Value = "4K7", Position = new Vector2(70f, 45f), Rotation = 0f };
        var resSense = new PCBComponent { Id = "R3", FootprintId = "resistor", Name = "R3", Value = "4K7", Position = new Vector2(20f, 42.3f), Rotation = 0f };
        // A rotation of 90 turns both capacitors relative to the other parts.
        var capCeramic = new PCBComponent { Id = "C1", FootprintId = "capacitor_ceramic", Name = "C1", Value = "100nF", Position = new Vector2(20f, 34.7f), Rotation = 90f };
        var capBulk = new PCBComponent { Id = "C2", FootprintId = "capacitor_electrolytic", Name = "C2", Value = "10uF", Position = new Vector2(20f, 50f), Rotation = 90f };
        foreach (var part in new[] { arduino, header1, header2, led, resUp, resDown, resSense, capCeramic, capBulk })
            Components.Add(part);

        // Pin ids take the form component id, dot, pin name. Each trace ties a pin of U1 to a pin
        // on another part, and the seventeen traces match the count in the final status message.
        Traces.Add(Trace("U1.D13", "J1.1", "STATUS", "#10B981", 0.2f));
        Traces.Add(Trace("U1.3V3", "J1.2", "+3V3", "#EF4444", 0.2f));
        Traces.Add(Trace("U1.AREF", "J1.3", "ANALOG_REF", "#FCD34D", 0.2f));
        Traces.Add(Trace("U1.A0", "J1.4", "SENSOR_0", "#A78BFA", 0.2f));
        Traces.Add(Trace("U1.A1", "J2.1", "SENSOR_1", "#22D3EE", 0.2f));
        Traces.Add(Trace("U1.A2", "J2.2", "SENSOR_2", "#F97316", 0.2f));
        Traces.Add(Trace("U1.A3", "J2.3", "SENSOR_3", "#10B981", 0.2f));
        Traces.Add(Trace("U1.A4", "J2.4", "I2C_SDA", "#FCD34D", 0.2f));
        Traces.Add(Trace("U1.A5", "R1.1", "I2C_SCL", "#A78BFA", 0.2f));
        Traces.Add(Trace("U1.A6", "R1.2", "ANALOG_6", "#22D3EE", 0.2f));
        Traces.Add(Trace("U1.A7", "R2.1", "ANALOG_7", "#F97316", 0.2f));
        Traces.Add(Trace("U1.5V", "R2.2", "+5V", "#EF4444", 0.2f));
        Traces.Add(Trace("U1.D3", "C1.1", "PWM_3", "#10B981", 0.2f));
        Traces.Add(Trace("U1.D5", "C1.2", "PWM_5", "#22D3EE", 0.2f));
        Traces.Add(Trace("U1.D7", "C2.1", "DIGITAL_7", "#FCD34D", 0.2f));
        Traces.Add(Trace("U1.D9", "C2.2", "DIGITAL_9", "#A78BFA", 0.2f));
        Traces.Add(Trace("U1.D6", "D1.A", "LED_DRIVE", "#10B981", 0.2f));

        // Follows the same reset order as a full reload in DeserializeProject: pins, history,
        // view, snapshot, then the undo and redo notifications.
        UpdateAllPins();
        _history.Clear();
        ZoomToFit();
        _lastSavedSnapshot = SerializeProject();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        StatusMessage = "Arduino sensor breakout example loaded — 9 components, 17 routed nets";
    }

    /// <summary>
    /// Wraps LoadExampleProject with the unsaved-changes prompt. LoadExampleProject itself never
    /// prompts, so a direct call replaces the design without asking.
    /// </summary>
    public async Task LoadExampleProjectWithConfirmationAsync(string fileName = "arduino.json")
    {
        if (!await PromptSaveIfDirtyAsync("loading example project"))
        {
            return;
        }

        LoadExampleProject(fileName);
    }

    /// <summary>
    /// Prompt-guarded entry point; NewProject on its own discards the current design
    /// unconditionally.
    /// </summary>
    public async Task NewProjectWithConfirmationAsync()
    {
        if (!await PromptSaveIfDirtyAsync("creating a new project"))
        {
            return;
        }

        NewProject();
    }

    /// <summary>
    /// Unlike DeserializeProject, this also clears DrcMessages and resets DrcStatus and
    /// LastCheckResult, so no results from the previous board remain. Change notifications for the
    /// board and collection properties are raised explicitly after all resets.
    /// </summary>
    public void NewProject()
    {
        Components.Clear();
        Traces.Clear();
        SelectedIds = new ObservableHashSet<string>();
        InvalidTraceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        ViolationMarkers.Clear();
        DrcMessages.Clear();
        
        BoardWidth = Domain.Constants.PcbDefaults.DefaultBoardWidthMm;
        BoardHeight = Domain.Constants.PcbDefaults.DefaultBoardHeightMm;
        // A null outline path means the board has no custom outline.
        BoardOutlinePath = null;
        
        UpdateAllPins();
        _history.Clear();
        ZoomToFit();
        DrcStatus = DrcStatus.Idle;
        LastCheckResult = DrcCheckResult.None;
        StatusMessage = "New project created";
        _lastSavedSnapshot = SerializeProject();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        OnPropertyChanged(nameof(BoardWidth));
        OnPropertyChanged(nameof(BoardHeight));
        OnPropertyChanged(nameof(BoardOutlinePath));
        OnPropertyChanged(nameof(Components));
        OnPropertyChanged(nameof(Traces));
    }


    /// <summary>
    /// Reads a chosen SVG and uses the d attribute of its first path element as the board outline.
    /// The board size becomes the width and height of that path's bounding box. Cancel, no path,
    /// unparsable data and success each end with their own status message, and exceptions are
    /// reported the same way.
    /// </summary>
    public async Task UploadBoardOutlineAsync()
    {
        try 
        {
            var openResult = await _fileStorageService.OpenFileAsync(
                "Please select a custom board outline SVG file",
                new[] { ".svg" },
                new[] { "image/svg+xml", "public.svg-image" });

            if (openResult is not null)
            {
                using (openResult.Stream)
                using (var reader = new StreamReader(openResult.Stream))
                {
                    var content = await reader.ReadToEndAsync();
                    // Matches only a double-quoted d attribute on the first <path> element, and
                    // group 1 captures the data; single-quoted attributes do not match. Example:
                    // <path id="o" d="M0 0 H100 V80 Z"/> captures "M0 0 H100 V80 Z".
                    var match = Regex.Match(content, @"<path\b[^>]*?\sd\s*=\s*""([^""]+)""");
                    if (match.Success)
                    {
                        var pathData = match.Groups[1].Value;
                        // ParseSvgPathData returns null when the data cannot be parsed, and that
                        // case is handled below.
                        var path = SKPath.ParseSvgPathData(pathData);
                        if (path != null)
                        {
                            // Undo is pushed before the outline and both sizes change, so they
                            // share one entry. Example: "M0 0 H100 V80 Z" has bounds 100 by 80,
                            // giving BoardWidth 100 and BoardHeight 80; the bounds' left and top
                            // offset are not kept.
                            PushUndo();
                            BoardOutlinePath = pathData;
                            var bounds = path.Bounds;
                            BoardWidth = bounds.Width;
                            BoardHeight = bounds.Height;
                            StatusMessage = "SVG board outline uploaded.";
                            return;
                        }
                        else
                        {
                            StatusMessage = "Could not parse path data in SVG.";
                            return;
                        }
                    }
                    else
                    {
                        StatusMessage = "No <path d=\"...\"> found in SVG.";
                        return;
                    }
                }
            }
            StatusMessage = "SVG selection cancelled.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Upload SVG outline failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Acts only when an outline exists, so clearing an absent outline pushes no undo entry. The
    /// board size is left as it is.
    /// </summary>
    private void ClearBoardOutline()
    {
        if (BoardOutlinePath != null)
        {
            PushUndo();
            BoardOutlinePath = null;
            StatusMessage = "Board outline cleared.";
        }
    }

    /// <summary>
    /// Generated observable properties that hold the interaction state. PlaceComponent sets
    /// PendingFootprintId and IsPlacingComponent together, and CancelPlacement resets them.
    /// StartRouting and CancelRouting do the same for RoutingFromPinId, IsRouting and
    /// RoutingPreview.
    /// </summary>
    [ObservableProperty]
    private string? pendingFootprintId;

    [ObservableProperty]
    private Vector2? previewPos;

    [ObservableProperty]
    private RoutingPreview? routingPreview;

    [ObservableProperty]
    private string? routingFromPinId;

    [ObservableProperty]
    private bool isPlacingComponent;

    [ObservableProperty]
    private bool isRouting;

    /// <summary>
    /// Routing can start only when no route is in progress and the selection is empty. Placement
    /// needs a pending footprint and no active route.
    /// </summary>
    public bool CanRoute => !IsRouting && SelectedIds.Count == 0;
    public bool CanPlaceComponent => PendingFootprintId is not null && !IsRouting;

    /// <summary>
    /// Non-finite coordinates (NaN or infinity) clear the preview rather than storing a position
    /// that cannot be drawn.
    /// </summary>
    public void SetPreviewPos(Vector2 pos)
    {
        if (float.IsFinite(pos.X) && float.IsFinite(pos.Y))
        {
            PreviewPos = pos;
        }
        else
        {
            PreviewPos = null;
        }
    }

    /// <summary>
    /// The three pointer handlers only update the preview position; placement itself happens in
    /// HandleTap.
    /// </summary>
    public void HandlePointerDown(Vector2 worldPoint)
    {
        SetPreviewPos(worldPoint);
    }

    public void HandlePointerMove(Vector2 worldPoint)
    {
        SetPreviewPos(worldPoint);
    }

    public void HandlePointerUp(Vector2 worldPoint)
    {
        SetPreviewPos(worldPoint);
    }

    /// <summary>
    /// Adds one component only while in place mode with a pending footprint, then leaves place
    /// mode, so each placement needs a new PlaceComponent call. The name is the footprint id's
    /// first letter in upper case plus Components.Count + 1: footprint "resistor" with 3 existing
    /// components gives "R4". The size comes from the footprint definition, falling back to 40 by
    /// 20 when the factory returns none.
    /// </summary>
    public void HandleTap(Vector2 worldPoint)
    {
        if (IsPlacingComponent && !string.IsNullOrEmpty(PendingFootprintId))
        {
            var snapped = SnapToGrid(worldPoint);
            var prefix = char.ToUpperInvariant(PendingFootprintId[0]);
            var definition = _footprintFactory.GetFootprint(PendingFootprintId);
            var component = new PCBComponent
            {
                Id = Guid.NewGuid().ToString(),
                FootprintId = PendingFootprintId,
                Name = $"{prefix}{Components.Count + 1}",
                Position = snapped,
                Rotation = 0,
                Width = (float)(definition?.Size.Width ?? 40),
                Height = (float)(definition?.Size.Height ?? 20),
                Color = "#10B981"
            };
            // The undo entry is taken just before the add, so it reflects the board without the
            // new part.
            PushUndo();
            Components.Add(component);
            CancelPlacement();
        }
    }

    /// <summary>
    /// Snaps unless a toolbar exists and has snapping turned off; with no toolbar, points are still
    /// snapped. Each axis is rounded to the nearest multiple of gridSize: with 2.54, x 3.9 gives
    /// about 1.54, which rounds to 2, so x becomes 5.08. MathF.Round rounds halves to even, so with
    /// gridSize 1 the value 2.5 snaps to 2 and 3.5 snaps to 4.
    /// </summary>
    private Vector2 SnapToGrid(Vector2 point, float gridSize = DefaultGridSize)
    {
        if (ToolbarViewModel is not null && !ToolbarViewModel.IsGridSnapped)
        {
            return point;
        }

        return new Vector2(
            MathF.Round(point.X / gridSize) * gridSize,
            MathF.Round(point.Y / gridSize) * gridSize);
    }

    /// <summary>
    /// A null id is ignored and leaves the current mode unchanged.
    /// </summary>
    private void PlaceComponent(string? footprintId)
    {
        if (footprintId is null) return;
        PendingFootprintId = footprintId;
        IsPlacingComponent = true;
        InteractionMode = InteractionMode.Place;
        StatusMessage = $"Click to place {footprintId}";
    }

    private void CancelPlacement()
    {
        PendingFootprintId = null;
        IsPlacingComponent = false;
        InteractionMode = InteractionMode.Select;
        StatusMessage = "Ready";
    }

    /// <summary>
    /// Records the start pin, which CompleteRouting needs before it can create a trace; a null pin
    /// leaves the state unchanged.
    /// </summary>
    private void StartRouting(string? pinId)
    {
        if (pinId is null) return;
        RoutingFromPinId = pinId;
        IsRouting = true;
        InteractionMode = InteractionMode.Route;
        StatusMessage = "Click on another pin to complete the trace";
    }

    /// <summary>
    /// A null target pin returns early and leaves routing active. Choosing the start pin again, or
    /// completing without a start pin, creates nothing but still leaves route mode. New traces get
    /// width 0.6, a fixed color and no net name.
    /// </summary>
    private void CompleteRouting(string? toPinId)
    {
        if (toPinId is null) return;
        if (RoutingFromPinId is not null && RoutingFromPinId != toPinId)
        {
            var trace = new Trace
            {
                Id = Guid.NewGuid().ToString(),
                FromPinId = RoutingFromPinId,
                ToPinId = toPinId,
                Width = 0.6f,
                Color = "#FCD34D"
            };
            // As with placement, an undo entry is pushed before the trace is added.
            PushUndo();
            Traces.Add(trace);
            StatusMessage = $"Created trace between {RoutingFromPinId} and {toPinId}";
        }
        CancelRouting();
    }

    /// <summary>
    /// Also drops the routing preview, so no preview stays in place after routing ends.
    /// </summary>
    private void CancelRouting()
    {
        RoutingFromPinId = null;
        IsRouting = false;
        RoutingPreview = null;
        InteractionMode = InteractionMode.Select;
        StatusMessage = "Ready";
    }
}
