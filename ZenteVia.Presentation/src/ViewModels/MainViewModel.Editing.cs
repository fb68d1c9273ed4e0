/*
 * Editing operations on the board held by this view model: splitting a trace at a new junction,
 * swapping trace records, changing the selection, deleting with junction reconnection,
 * duplicating, moving, rotating and building the status text. All of them work on the shared
 * Components, Traces and SelectedIds collections. Split, delete, duplicate, move and rotate call
 * PushUndo before changing anything, then refresh derived pin data with UpdateAllPins and most
 * schedule a debounced design-rule check. Selection changes assign a new set to SelectedIds
 * instead of editing the current one. Pin IDs take the form "componentId.pinName", and ownership
 * of a trace end is worked out from the text before the first dot.
 */
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Collections;
using ZenteVia.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.IO;
using System.Text.RegularExpressions;

namespace ZenteVia.Presentation.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IComponentEditorHost
    {
        /// <summary>
        /// Replaces one trace with two that meet at a new junction component at worldPoint. It
        /// returns the junction's ID, or null when the trace ID is unknown or either endpoint pin
        /// has no global position.
        /// </summary>
        public string? SplitTraceAtPoint(string traceId, Vector2 worldPoint)
        {
            var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
            if (trace == null) return null;
            PushUndo(); // capture before any changes

            // Both endpoint positions are needed to set the direction and length of the new Bezier
            // handles.
            var fromPin = AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.FromPinId, StringComparison.OrdinalIgnoreCase));
            var toPin = AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.ToPinId, StringComparison.OrdinalIgnoreCase));
            if (fromPin?.GlobalPos == null || toPin?.GlobalPos == null) return null;

            // The millisecond timestamp feeds both the junction ID and the two new trace IDs, so
            // the three share one suffix.
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string newCompId = $"comp_junc_{timestamp}";
            // The name search starts just past the current junction count and tries
            // Components.Count + 1 candidates. Since at most Components.Count names can be taken,
            // First always finds one. Example: with 2 junctions among 10 components it tries J3 to
            // J13 and takes the first name no component uses.
            PCBComponent junction = new PCBComponent
            {
                Id = newCompId,
                FootprintId = "junction",
                Name = Enumerable.Range(Components.Count(c => c.IsJunction()) + 1, Components.Count + 1).Select(n => $"J{n}")
                    .First(n => !Components.Any(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase))),
                Position = new Vector2(worldPoint.X, worldPoint.Y),
                Rotation = 0,
                JunctionType = ZenteVia.Domain.Models.JunctionType.Smooth,
            };

            // The pin ID follows the "component.pin" form that IsPinOfComponent and
            // GetPinComponentId parse, so the junction's traces are found by the delete logic.
            string newPinId = $"{newCompId}.J";

            Vector2 fromPos = fromPin.GlobalPos.Value;
            Vector2 toPos = toPin.GlobalPos.Value;
            Vector2 dir = (toPos - fromPos).Normalized;

            float distFrom = Vector2.Distance(ref fromPos, ref worldPoint);
            float distTo = Vector2.Distance(ref worldPoint, ref toPos);
            // Each handle is 30% of the distance to that end, clamped to 0.5–5. Example: a
            // distance of 4 gives 1.2, a distance of 20 gives 5, and a distance of 1 gives 0.5.
            float handleFrom = Math.Clamp(distFrom * 0.3f, 0.5f, 5f);
            float handleTo = Math.Clamp(distTo * 0.3f, 0.5f, 5f);

            // The incoming handle points back toward the start pin and the outgoing one toward the
            // end pin. Both lie on one line through the junction, so the joined curve passes
            // through it without a kink.
            Vector2 incomingOffset = dir.Length > 0 ? -dir * handleFrom : Vector2.Zero;
            Vector2 outgoingOffset = dir.Length > 0 ? dir * handleTo : Vector2.Zero;

            // The with-copies keep width, color and net. t1 keeps the original start and its
            // C1Offset, and t2 keeps the original end and its C2Offset.
            var t1 = trace with { Id = $"tr_{timestamp}_1", ToPinId = newPinId, C2Offset = incomingOffset };
            var t2 = trace with { Id = $"tr_{timestamp}_2", FromPinId = newPinId, C1Offset = outgoingOffset };

            // The junction is added before UpdateAllPins, so its new pin shows up in AllPins
            // alongside the rewired traces.
            Components.Add(junction);
            Traces.Remove(trace);
            Traces.Add(t1);
            Traces.Add(t2);
            UpdateAllPins();
            return newCompId;
        }

        /// <summary>
        /// Finds the stored trace by equality first. If that fails, it matches by ID against either
        /// the old or the new trace, which covers a stored copy that has already been changed. It
        /// returns false when nothing matches and pushes no undo.
        /// </summary>
        public bool ReplaceTrace(Trace oldTrace, Trace newTrace)
        {
            int idx = Traces.IndexOf(oldTrace);
            if (idx < 0)
            {
                var match = Traces.FirstOrDefault(t => string.Equals(t.Id, oldTrace.Id, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(t.Id, newTrace.Id, StringComparison.OrdinalIgnoreCase));
                if (match != null) idx = Traces.IndexOf(match);
            }

            if (idx < 0) return false;

            Traces[idx] = newTrace;
            OnPropertyChanged(nameof(Traces));
            OnPropertyChanged(nameof(SelectedTraces));
            return true;
        }

        /// <summary>
        /// Replaces up to two traces by equality only, with no ID fallback. The return value
        /// reflects only the first pair, and change notifications are raised even when nothing was
        /// replaced.
        /// </summary>
        public bool ReplaceTraces((Trace OldTrace, Trace NewTrace) first, (Trace OldTrace, Trace NewTrace)? second = null)
        {
            int idx = Traces.IndexOf(first.OldTrace);
            if (idx >= 0) { Traces[idx] = first.NewTrace; }

            if (second.HasValue)
            {
                int idx2 = Traces.IndexOf(second.Value.OldTrace);
                if (idx2 >= 0) Traces[idx2] = second.Value.NewTrace;
            }
            OnPropertyChanged(nameof(Traces));
            OnPropertyChanged(nameof(SelectedTraces));
            return idx >= 0;
        }

        private void SelectItem(string id)
        {
            if (id == null) return;
            // A null ID leaves the selection unchanged instead of clearing it.
            SelectedIds = ObservableHashSet.Create(id); // single-item selection
        }

        private void ToggleSelection(string id)
        {
            if (id == null) return;
            // Works on a copy and assigns it at the end, so the set instance held before the call
            // is never modified.
            ObservableHashSet<string> newSet = new ObservableHashSet<string>(SelectedIds);
            if (newSet.Contains(id)) newSet.Remove(id);
            else newSet.Add(id);
            SelectedIds = newSet;
        }

        private void ClearSelection()
        {
            // Hover state is cleared too, so no highlight remains on an item that is no longer
            // selected.
            SelectedIds = ObservableHashSet.Create<string>(); // empty set
            HoveredCompId = null;
            HoveredPinId = null;
            HoveredTraceId = null;
        }

        private void SelectAll()
        {
            // Only component and trace IDs are collected; pins are not selectable this way.
            var allIds = new ObservableHashSet<string>();
            foreach (var c in Components) allIds.Add(c.Id);
            foreach (var t in Traces) allIds.Add(t.Id);
            SelectedIds = allIds;
        }

        private void DeleteSelected()
        {
            // Selected IDs that match neither a component nor a trace are ignored. When nothing
            // matches, the method returns before PushUndo, so no empty undo step is recorded.
            var targetComponents = Components.Where(c => SelectedIds.Contains(c.Id)).ToList();
            var targetTraces = Traces.Where(t => SelectedIds.Contains(t.Id)).ToList();

            if (targetComponents.Count == 0 && targetTraces.Count == 0)
                return;

            PushUndo();

            // Holds only regular components. The reconnection below refuses to join to a pin on
            // any component in this set.
            var deletedIds = targetComponents.Where(c => !c.IsJunction()).Select(c => c.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
            int reconnectedCount = 0;

            // Junctions are processed first, while the traces of the other components being
            // deleted still exist to be examined.
            var junctionsToDelete = targetComponents.Where(c => c.IsJunction()).ToList();
            var regularComponentsToDelete = targetComponents.Where(c => !c.IsJunction()).ToList();

            foreach (var junction in junctionsToDelete)
            {
                // junctionTraces is every trace touching the junction. The reconnect list leaves
                // out traces the user selected for deletion, so those are never merged back in.
                var junctionTraces = Traces.Where(t => IsTraceConnectedToComponent(t, junction.Id)).ToList();

                // A junction with exactly two traces (in and out) can be reconnected.
                var junctionTracesList = junctionTraces.Where(data => !targetTraces.Contains(data)).ToList();
                bool reconnected = false;
                // Exactly two surviving traces can be merged. Example: A.1 → J2.J → B.3 becomes a
                // single trace A.1 → B.3.
                if (junctionTracesList.Count == 2)
                {
                    var trace1 = junctionTracesList[0];
                    var trace2 = junctionTracesList[1];

                    // Each call yields the far pin and the control offset on that far end, so the
                    // merged curve keeps its shape near both remaining pins.
                    var (connPinId1, offset1) = GetNonComponentEndpoint(trace1, junction.Id);
                    var (connPinId2, offset2) = GetNonComponentEndpoint(trace2, junction.Id);

                    // Both endpoints must be regular component pins, and must not point at components that are about to be deleted
                    var compId1 = GetPinComponentId(connPinId1);
                    var compId2 = GetPinComponentId(connPinId2);

                    // The merge needs two real far pins that differ, which rules out a trace from
                    // a pin to itself. Neither pin may belong to a regular component being deleted
                    // in this call.
                    if (!string.IsNullOrEmpty(connPinId1) && !string.IsNullOrEmpty(connPinId2) &&
                        !string.Equals(connPinId1, connPinId2, StringComparison.OrdinalIgnoreCase) &&
                        !deletedIds.Contains(compId1) && !deletedIds.Contains(compId2))
                    {
                        // The merged trace keeps trace1's ID and remaining fields. Width, color
                        // and net fall back to trace2's values when trace1's width is not
                        // positive, its color is empty or its net is null.
                        var combinedTrace = trace1 with
                        {
                            FromPinId = connPinId1,
                            ToPinId = connPinId2,
                            C1Offset = offset1,
                            C2Offset = offset2,
                            Width = trace1.Width > 0 ? trace1.Width : trace2.Width,
                            Color = !string.IsNullOrEmpty(trace1.Color) ? trace1.Color : trace2.Color,
                            NetName = trace1.NetName ?? trace2.NetName
                        };

                        // The merged trace takes trace1's slot, so its list position is kept. If
                        // trace1 is not found, nothing is merged and the code falls through to
                        // plain removal.
                        int idx1 = Traces.IndexOf(trace1);
                        if (idx1 >= 0)
                        {
                            Traces[idx1] = combinedTrace;
                            Traces.Remove(trace2);
                            reconnected = true;
                            reconnectedCount++;
                        }
                    }
                }

                // Without a merge, every trace touching the junction is removed, including
                // selected ones.
                if (!reconnected)
                {
                    foreach (var t in junctionTraces)
                        Traces.Remove(t);
                }

                Components.Remove(junction);
            }

            // Deleting a regular component also removes every trace attached to any of its pins.
            foreach (var compToDel in regularComponentsToDelete)
            {
                var traces = Traces.Where(t => IsTraceConnectedToComponent(t, compToDel.Id)).ToList();
                foreach (var t in traces)
                    Traces.Remove(t);
                Components.Remove(compToDel);
            }

            // Some of these traces may already be gone through the junction or component loops
            // above.
            foreach (var tr in targetTraces)
                Traces.Remove(tr);

            ClearSelection();
            UpdateAllPins();
            OnPropertyChanged(nameof(Components));
            OnPropertyChanged(nameof(Traces));

            // The count covers only directly selected items, not traces removed along with them.
            // Deleting one resistor that has three traces reports 1 item.
            int totalDeleted = targetComponents.Count + targetTraces.Count;
            if (reconnectedCount > 0)
            {
                StatusMessage = $"Deleted {totalDeleted} item(s) and reconnected {reconnectedCount} trace(s)";
            }
            else
            {
                StatusMessage = $"Deleted {totalDeleted} item(s)";
            }

            // Always trigger DRC after any deletion
            TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
        }

        /// <summary>
        /// Deletes a specific item by ID, then restores the remaining items of the previous selection.
        /// </summary>
        public void DeleteItem(string? itemId)
        {
            // Null or empty IDs do nothing. The rest of the selection is captured before
            // DeleteSelected because that method ends by clearing the selection. If the target was
            // the only selected item, the selection stays empty.
            if (string.IsNullOrEmpty(itemId))
                return;

            // Temporarily preserve the existing selection set
            var previousSelection = SelectedIds.Where(id => !string.Equals(id, itemId, StringComparison.OrdinalIgnoreCase)).ToList();

            // Temporarily select ONLY the target item
            SelectedIds = ObservableHashSet.Create(itemId); // single-item selection

            // Execute standard deletion path (handles multi-selection, junctions, traces, DRC)
            DeleteSelected();

            // Restore the user's previous selection so the rest of the board remains selected
            if (previousSelection.Count > 0)
                SelectedIds = new ObservableHashSet<string>(previousSelection);
        }

        /// <summary>
        /// Checks if a pin ID belongs exactly to a component ID (e.g. "R1.3") or represents it ("R1").
        /// </summary>
        private static bool IsPinOfComponent(string pinId, string componentId)
        {
            if (string.IsNullOrEmpty(pinId) || string.IsNullOrEmpty(componentId))
                return false;

            if (string.Equals(pinId, componentId, StringComparison.OrdinalIgnoreCase))
                return true;

            // The dot suffix keeps prefixes apart: component "R1" matches "R1" and "R1.3" but not
            // "R10.1".
            if (pinId.StartsWith(componentId + ".", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Checks if a trace is connected to a specific component (either via its main ID or any of its pins).
        /// </summary>
        private static bool IsTraceConnectedToComponent(Trace trace, string componentId)
        {
            // A trace with both ends on the component also counts as connected.
            return IsPinOfComponent(trace.FromPinId, componentId) || IsPinOfComponent(trace.ToPinId, componentId);
        }

        /// <summary>
        /// Returns the non-component endpoint pin ID and its local non-globalized offset.
        /// </summary>
        private static (string? connectedPinId, Vector2? connectedOffset) GetNonComponentEndpoint(Trace trace, string componentId)
        {
            // The To end is checked first, so a trace with both ends on the component returns its
            // From pin and C1Offset. A trace touching neither end returns two nulls.
            if (IsPinOfComponent(trace.ToPinId, componentId))
                return (trace.FromPinId, trace.C1Offset);
            if (IsPinOfComponent(trace.FromPinId, componentId))
                return (trace.ToPinId, trace.C2Offset);
            return (null, null);
        }

        /// <summary>
        /// Returns the text before the first dot: "R1.3" gives "R1". An ID with no dot, or with a
        /// dot in the first character such as ".3", is returned whole, and null or empty gives "".
        /// </summary>
        private static string GetPinComponentId(string? pinId)
        {
            if (string.IsNullOrEmpty(pinId))
                return "";

            int dotIndex = pinId.IndexOf('.');
            if (dotIndex <= 0) return pinId;

            return pinId.Substring(0, dotIndex);
        }

        private void DuplicateSelected()
        {
            // Junctions are not duplicated. When only junctions are selected, the method returns
            // before PushUndo.
            var targets = SelectedComponents.Where(c => !c.IsJunction()).ToList();
            if (targets.Count == 0) return;

            PushUndo();
            var newIds = new ObservableHashSet<string>();
            float gridSize = GetActiveGridSize();
            // Copies are placed one grid cell right and down before snapping.
            Vector2 offset = new Vector2(gridSize, gridSize);

            foreach (var comp in targets)
            {
                string baseName = comp.Name;
                // The new name reuses the trailing-digit pattern. "R7" gives prefix "R" starting
                // at 8, "GND" gives GND1, and an all-digit name such as "42" uses prefix "X"
                // starting at 43. Digits too large for an int fall back to index 1.
                string namePrefix = Regex.Replace(baseName, @"\d+$", "");
                if (string.IsNullOrEmpty(namePrefix)) namePrefix = "X";

                int index = 1;
                var match = Regex.Match(baseName, @"\d+$");
                if (match.Success && int.TryParse(match.Value, out int num))
                {
                    index = num + 1;
                }

                // Components grows inside the loop, so several copies made in one call never get
                // the same name.
                while (Components.Any(c => c.Name.Equals($"{namePrefix}{index}", StringComparison.OrdinalIgnoreCase)))
                {
                    index++;
                }

                string newName = $"{namePrefix}{index}";
                // A fresh GUID becomes the ID, and rotation, footprint and the other fields are
                // copied by the with-expression.
                var newComp = comp with
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = newName,
                    Position = SnapComponentPinsToGrid(comp, comp.Position + offset, gridSize)
                };
                this.Components.Add(newComp);

                newIds.Add(newComp.Id);
            }

            // The selection becomes the new copies, so a following move acts on them.
            SelectedIds = newIds;
            StatusMessage = $"Duplicated {targets.Count} component(s)";
            UpdateAllPins();
            TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
        }

        /// <summary>
        /// A missing toolbar, or a grid size of zero or less, falls back to DefaultGridSize.
        /// </summary>
        private float GetActiveGridSize() =>
            ToolbarViewModel?.GridSize > 0
                ? ToolbarViewModel.GridSize
                : DefaultGridSize;

        /// <summary>
        /// Snaps the component's first pin rather than its origin, so pins land on grid points even
        /// when pin 0 is offset from the origin. The rotated local offset is added, the pin is
        /// snapped, and the offset is taken away again. Footprints without pins snap the origin
        /// itself.
        /// </summary>
        private Vector2 SnapComponentPinsToGrid(PCBComponent component, Vector2 desiredPosition, float gridSize)
        {
            ComponentDefinition? definition =
                _footprintFactory.GetFootprint(component.FootprintId);

            if (definition?.Pins.Count > 0)
            {
                Vector2 pinLocalPos =
                    definition.Pins[0].LocalPos.RotateDegrees(component.Rotation);

                Vector2 desiredPinPos =
                    desiredPosition + pinLocalPos;

                Vector2 snappedPinPos =
                    SnapToGrid(desiredPinPos, gridSize);

                return snappedPinPos - pinLocalPos;
            }

            return SnapToGrid(desiredPosition, gridSize);
        }

        /// <summary>
        /// The delta is applied as given, without grid snapping. Junctions in the selection move
        /// too.
        /// </summary>
        private void MoveSelected(Vector2 delta)
        {
            var targets = SelectedComponents.ToList();
            if (targets.Count == 0) return;

            PushUndo();
            foreach (var comp in targets)
            {
                int index = Components.IndexOf(comp);
                if (index >= 0)
                {
                    // Records are replaced at their index, so each component keeps its place in
                    // the list.
                    Components[index] = comp with { Position = new Vector2(comp.Position.X + delta.X, comp.Position.Y + delta.Y) };
                }
            }
            UpdateAllPins();
            TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
        }

        /// <summary>
        /// When the parameter cannot be parsed as an angle, the method returns before touching the
        /// selection or the undo stack.
        /// </summary>
        private void RotateSelected(object parameter)
        {
            if (!_angleParameterParser.TryGetAngle(parameter, out float angle))
                return;

            var targets = SelectedComponents.ToList();
            if (targets.Count == 0) return;

            PushUndo();
            foreach (var comp in targets)
            {
                int index = Components.IndexOf(comp);
                if (index >= 0)
                {
                    // The remainder operator keeps the sign, so negative results are shifted into
                    // 0–360. Example: 270 + 180 gives 90, and 0 − 90 gives −90, then 270.
                    float newRotation = (comp.Rotation + angle) % 360;
                    if (newRotation < 0) newRotation += 360;
                    // Position is unchanged, so components turn about their own origin rather than
                    // about the selection's centre.
                    Components[index] = comp with { Rotation = newRotation, Position = comp.Position };
                }
            }
            OnPropertyChanged(nameof(Components));
            UpdateAllPins();
            TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
        }

        private void UpdateStatusMessage()
        {
            if (SelectedIds.Count == 0)
            {
                StatusMessage = "Ready";
            }
            else if (SelectedIds.Count == 1)
            {
                string singleId = SelectedIds.First();
                var comp = Components.FirstOrDefault(c => string.Equals(c.Id, singleId, StringComparison.OrdinalIgnoreCase));
                var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, singleId, StringComparison.OrdinalIgnoreCase));

                // A junction shows its type, with "Smooth" when the type is null. A trace, or an
                // ID found in neither list, is cut to its first 8 characters.
                string name = comp != null
                    ? (comp.IsJunction() ? $"{comp.Name} (Junction • {comp.JunctionType?.ToString() ?? "Smooth"})" : comp.Name)
                    : (trace != null ? (trace.Id.Length > 8 ? trace.Id.Substring(0, 8) : trace.Id) : (singleId.Length > 8 ? singleId.Substring(0, 8) : singleId));
                StatusMessage = $"Selected: {name}";
            }
            else
            {
                StatusMessage = $"Selected: {SelectedIds.Count} items";
            }
        }

        partial void OnTraceClearanceChanged(float value)
        {
            // A clearance change only schedules a check; the debounce merges rapid edits into one
            // run.
            TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
        }

        /// <summary>
        /// Setting PreviewPos to null re-enters this handler with no value, which returns without
        /// another change.
        /// </summary>
        partial void OnPreviewPosChanged(Vector2? value)
        {
            // Clear the preview when it holds non-finite coordinates
            if (value.HasValue && (!float.IsFinite(value.Value.X) || !float.IsFinite(value.Value.Y)))
                PreviewPos = null;
        }

        // ── Factory Helpers ──────────────────────────────────────

        private Trace Trace(string from, string to, string net, string color,
                    float width = 0.5f, Vector2? c1 = null, Vector2? c2 = null) => new Trace
                    {
                        Id = $"T{Traces.Count + 1:00}",
                        FromPinId = from,
                        ToPinId = to,
                        NetName = net,
                        Color = color,
                        Width = width,
                        C1Offset = c1,
                        C2Offset = c2,
                    };
    }
}
