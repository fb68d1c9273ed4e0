/*
 * Implements the component editor's commands and the reactions to inspector edits. Save validates
 * the name and colors, infers the mount type and hole diameter, and recenters the shapes on a body
 * or bounding-box center. It then converts the editor shapes into domain drawing shapes and pins,
 * and stores the resulting definition through the footprint factory. LoadFootprint and
 * LoadFromDefinition run the reverse path, rebuilding the body, the pins and the drawing shapes.
 * The remaining handlers apply tool choice, delete, undo, rotation and inspector edits to Shapes,
 * SelectedShapes and SelectedShape together. Multi-shape writes raise _isSoftwareSelectingShapes
 * so the change handlers they trigger return early instead of writing back.
 */
using System;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVia.MAUI.ViewModels;

public partial class ComponentEditorViewModel
{
    /// <summary>
    /// SaveCommand uses this as its CanExecute. It reads the two flags kept by
    /// ValidateComponentName and the color handler, and both of those call NotifyCanExecuteChanged
    /// so the button state follows them.
    /// </summary>
    private bool CanSave() => IsSelectedShapeColorValid && IsComponentNameValid;

    /// <summary>
    /// Each check below returns early with the reason in StatusMessage and leaves the shapes
    /// untouched. The whole body sits in a try, so any exception becomes an error status instead of
    /// escaping the command.
    /// </summary>
    private void Save()
    {
        try
        {
            // Setting this flag first makes name validation report an empty name as an error,
            // rather than giving the silent pass it allows before any interaction or save attempt.
            _hasAttemptedSave = true;
            // force: true also bypasses that silent pass, so an empty name always fails here. The
            // duplicate-name check against the library runs as well.
            if (!ValidateComponentName(ComponentName, force: true))
            {
                // The error text starts with a warning sign for the inline label. TrimStart drops
                // the sign and the spaces so the status line shows only the sentence, and the
                // fallback covers a null error.
                StatusMessage = ComponentNameError?.TrimStart('⚠', ' ')
                    ?? "Component name is invalid.";
                return;
            }

            var cleanedName = ComponentName.Trim();

            // IsSelectedShapeColorValid reflects only the inspector's current color field. The
            // next check covers the colors stored on every shape.
            if (!IsSelectedShapeColorValid)
            {
                StatusMessage = "Cannot save: the selected shape color is not a valid 6-digit hex code.";
                return;
            }

            // Empty colors are allowed because loading falls back to the default color. Only
            // non-blank values must be six hex digits, so "CCCCCC" passes and "#CCC" fails.
            if (Shapes.Any(s => !string.IsNullOrWhiteSpace(s.Color) && !IsValidHexColor(s.Color)))
            {
                StatusMessage = "Cannot save: one or more colors in the component are not valid 6-digit hex codes.";
                return;
            }

            // These are the component fields as they stand now.
            // UpdateComponentDimensionsFromShapes overwrites them from the last body shape further
            // down.
            if (Width <= 0 || Height <= 0)
            {
                StatusMessage = "Cannot save: component width and height must be positive.";
                return;
            }

            // Determine hole diameter for THT pins
            var throughHolePin = Shapes.FirstOrDefault(s => s.Kind == ComponentEditorShapeKind.ThroughHolePin);
            var bodyCircle = Shapes.FirstOrDefault(s => s.Kind == ComponentEditorShapeKind.BodyCircle);
            // The hole diameter falls back from the first through-hole pin, to the first body
            // circle, to the component HoleDiameter, and finally to 1. With no pins, a body circle
            // without a hole and HoleDiameter 0.8, the result is 0.8; with every source at zero it
            // is 1.
            var derivedHoleDiam = throughHolePin?.HoleDiameter > 0 ? throughHolePin.HoleDiameter
                                : bodyCircle?.HoleDiameter > 0    ? bodyCircle.HoleDiameter
                                : HoleDiameter > 0 ? HoleDiameter : 1d;

            // Infer the mount type from the placed pins; otherwise keep the manual selection
            var derivedMountType = Shapes.Any(s => s.Kind == ComponentEditorShapeKind.ThroughHolePin)
                ? MountType.TH
                : Shapes.Any(s => s.Kind == ComponentEditorShapeKind.SmdPad)
                    ? MountType.SMD
                    : MountType;
            // Writing the inferred type back keeps the bound selector in step with what is saved.
            // One SMD pad and no through-hole pins saves as SMD even when TH was chosen by hand,
            // and when both kinds are present the through-hole pins win.
            MountType = derivedMountType;

            // Validate: through-hole pins must have nonzero hole diameter
            if (derivedMountType == MountType.TH)
            {
                    // With through-hole pins present, each pin's own HoleDiameter is checked, so a
                    // single pin at zero blocks the save even though derivedHoleDiam has a
                    // fallback. Without pins, a manually chosen TH is checked against
                    // derivedHoleDiam instead.
                    var thtDefinitions = Shapes.Where(s => s.Kind == ComponentEditorShapeKind.ThroughHolePin).ToList();
                    if (thtDefinitions.Count > 0)
                    {
                        if (thtDefinitions.Any(p => p.HoleDiameter <= 0))
                        {
                            StatusMessage = "Cannot save footprint: through-hole components must define a non-zero hole diameter.";
                            return;
                        }
                    }
                    else if (derivedHoleDiam <= 0)
                    {
                        StatusMessage = "Cannot save footprint: through-hole components must define a non-zero hole diameter.";
                        return;
                    }
            }

            // Runs before recentering, so Width, Height and Outline come from the last body shape.
            // The offset below changes positions only, never sizes.
            UpdateComponentDimensionsFromShapes();

            // The last body is taken, matching UpdateComponentDimensionsFromShapes, which also
            // reads the last body shape.
            var lastBodyShape = Shapes.LastOrDefault(s => s.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle);

            // Recenter all coordinates so the component anchor is (0,0)
            // when loaded onto the canvas.

            float offsetX = 0;
            float offsetY = 0;
            // With a body, its center becomes the anchor. A body rect at (12.7, 5.08) gives
            // offsets 12.7 and 5.08 and ends up at (0,0), and the loop below shifts every shape by
            // the same amount.
            if (lastBodyShape != null)
            {
                offsetX = lastBodyShape.X;
                offsetY = lastBodyShape.Y;
            }
            else if (Shapes.Count > 0)
            {
                // Without a body, the anchor is the center of the box around all shapes. The
                // extremes start at the opposite float limits so the first shape sets them.
                float minX = float.MaxValue;
                float maxX = float.MinValue;
                float minY = float.MaxValue;
                float maxY = float.MinValue;

                foreach (var shape in Shapes)
                {
                    // Lines are measured by their two endpoints. Every other kind is measured by
                    // its X/Y center plus half its Width and Height, so a 4×2 pad at (10,3) spans
                    // 8..12 by 2..4.
                    if (shape.Kind == ComponentEditorShapeKind.Line)
                    {
                        minX = Math.Min(minX, Math.Min(shape.X, shape.LineEndX));
                        maxX = Math.Max(maxX, Math.Max(shape.X, shape.LineEndX));
                        minY = Math.Min(minY, Math.Min(shape.Y, shape.LineEndY));
                        maxY = Math.Max(maxY, Math.Max(shape.Y, shape.LineEndY));
                    }
                    else
                    {
                        float hw = shape.Width / 2f;
                        float hh = shape.Height / 2f;
                        minX = Math.Min(minX, shape.X - hw);
                        maxX = Math.Max(maxX, shape.X + hw);
                        minY = Math.Min(minY, shape.Y - hh);
                        maxY = Math.Max(maxY, shape.Y + hh);
                    }
                }

                // A box with no width or no height, such as a single horizontal line or one
                // zero-size shape, leaves both offsets at zero, so nothing is moved.
                if (minX < maxX && minY < maxY)
                {
                    offsetX = (minX + maxX) / 2f;
                    offsetY = (minY + maxY) / 2f;
                }
            }

            // Offset all shapes centered at the anchor point (0,0)
            if (Math.Abs(offsetX) > 0.001f || Math.Abs(offsetY) > 0.001f)
            {
                // The 0.001 threshold above skips rewriting every shape when the anchor already
                // sits at the origin. Shapes holds records, so each one is replaced through the
                // indexer with a shifted copy, which the collection reports as a replacement.
                for (int i = 0; i < Shapes.Count; i++)
                {
                    Shapes[i] = Shapes[i] with
                    {
                        X = Shapes[i].X - offsetX,
                        Y = Shapes[i].Y - offsetY
                    };
                }
            }

            // Convert Component Editor drawing shapes to Domain models
            var drawingShapes = new System.Collections.Generic.List<DrawingShape>();
            // Only outline and drawing kinds are converted here. SMD pads and through-hole pins
            // have no case and reach the definition through DerivePins instead.
            foreach (var s in Shapes)
            {
                switch (s.Kind)
                {
                    case ComponentEditorShapeKind.BodyRect:
                        // Editor rectangles are kept by center, but the domain rect is stored by
                        // top-left corner. A 40×20 body at (0,0) is stored with X -20 and Y -10.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Rect,
                            X = s.X - s.Width / 2f,
                            Y = s.Y - s.Height / 2f,
                            W = s.Width,
                            H = s.Height,
                            Fill = false,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.BodyCircle:
                        // The circle keeps the center directly and uses half the Width as its
                        // radius; Height is not saved for circles.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Circle,
                            Cx = s.X,
                            Cy = s.Y,
                            R = s.Width / 2f,
                            Fill = false,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.BodyCutCircle:
                        var radius = s.Width / 2f;
                        // The arc starts at -150° and sweeps 300°, ending at 150°. This leaves a
                        // 60° gap centered on the 180° side, toward negative X.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Arc,
                            X = s.X - radius,
                            Y = s.Y - radius,
                            W = s.Width,
                            H = s.Height,
                            StartAngle = -150f,
                            SweepAngle = 300f,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        // The chord closes that gap between the arc's end points. Since cos 30° ≈
                        // 0.866 and sin 30° = 0.5, radius 10 at the origin gives a line from
                        // (-8.66, -5) to (-8.66, 5). LoadFromDefinition recognises this line
                        // because it directly follows a 300° arc.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Line,
                            X1 = s.X - 0.866f * radius,
                            Y1 = s.Y - 0.5f * radius,
                            X2 = s.X - 0.866f * radius,
                            Y2 = s.Y + 0.5f * radius,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.Line:
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Line,
                            X1 = s.X,
                            Y1 = s.Y,
                            X2 = s.LineEndX,
                            Y2 = s.LineEndY,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.Curve:
                        var start = new Vector2(s.X, s.Y);
                        var end = new Vector2(s.LineEndX, s.LineEndY);
                        // Control points are stored as offsets, c1 from the start and c2 from the
                        // end. Without a user-set offset they come from GetEllipticalControlPoint:
                        // start (0,0) and end (100,20) give c1 (100,0) and c2 (-100,0).
                        var c1 = s.C1Offset ?? (GetEllipticalControlPoint(start, end, isStart: true) - start);
                        var c2 = s.C2Offset ?? (GetEllipticalControlPoint(start, end, isStart: false) - end);
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Bezier,
                            X1 = s.X,
                            Y1 = s.Y,
                            X2 = s.LineEndX,
                            Y2 = s.LineEndY,
                            C1X = c1.X,
                            C1Y = c1.Y,
                            C2X = c2.X,
                            C2Y = c2.Y,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.IcNotch:
                        // The notch is half an ellipse from -90° through 0° to 90°, the right half
                        // of its Width×Height box. LoadDrawingShape maps exactly this start and
                        // sweep pair back to an IcNotch.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Arc,
                            X = s.X - s.Width / 2f,
                            Y = s.Y - s.Height / 2f,
                            W = s.Width,
                            H = s.Height,
                            StartAngle = -90f,
                            SweepAngle = 180f,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.NamePlaceholder:
                        // Text is stored at the shape's X/Y with a fixed font size of 8, the same
                        // size GetShapeBounds assumes for placeholders.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.Text,
                            X = s.X,
                            Y = s.Y,
                            Text = s.Label,
                            FontSize = 8f,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;

                    case ComponentEditorShapeKind.CustomSvgPath:
                        // The path text is taken from Label, and no position or size is written,
                        // so the path's own coordinates carry all of its geometry.
                        drawingShapes.Add(new DrawingShape
                        {
                            Type = DrawingShapeType.SvgPath,
                            Points = s.Label,
                            Fill = false,
                            Rotation = s.Rotation
                        , Color = s.Color, StrokeWidth = s.StrokeWidth
                        });
                        break;
                }
            }

            // Resolve the domain category based on the component name.
            // We use a keyword-based heuristic to keep this in the UI layer.
            var category = ResolveCategory(ComponentName);

            // Build component definition
            var definition = new ComponentDefinition
            {
                Id        = _componentId ?? string.Empty,
                Name      = ComponentName.Trim(),
                Shape     = HasCustomOutline ? OutlineModel.Custom : string.Equals(Outline, OutlineModel.Circle,    StringComparison.OrdinalIgnoreCase) ? OutlineModel.Circle
                          : string.Equals(Outline, OutlineModel.CutCircle, StringComparison.OrdinalIgnoreCase) ? OutlineModel.CutCircle
                          : OutlineModel.Rectangle,
                Outline   = HasCustomOutline ? OutlineModel.Custom : Outline,
                MountType = derivedMountType,
                HoleDiameter = derivedMountType == MountType.TH ? derivedHoleDiam : 0,
                Size      = new Size(Width, Height),
                ShortName = DeriveShortName(ComponentName),
                ShowInLibrary = true,
                Pins = DerivePins(),
                Category = category,
                Symbol = new SymbolDefinition {
                    Shapes = drawingShapes,
                }
            };

            // Shape collapses the outline to Custom, Circle, CutCircle or Rectangle, while Outline
            // keeps the raw string unless an SVG path forces Custom. HoleDiameter is stored only
            // for TH components, and the Id is empty for a component that was never loaded,
            // because only LoadFromDefinition sets _componentId.
            ZenteVia.Domain.Models.ComponentDefinition definitionWithStyle = definition;
            _footprintFactory.SaveComponent(definitionWithStyle);

            // Immediately refresh the sidebar component catalog so the new entry
            // appears without restarting the application.
            try { _mainViewModel.SidebarViewModel?.ReloadLibrary(); }
            catch (System.Exception) { }

            // A failure in the sidebar refresh above is swallowed, so it cannot reach the outer
            // catch and turn a completed save into an error message.
            _mainViewModel.StatusMessage = $"Saved library component \"{definition.Name}\" (Category: {category}).";
            StatusMessage = "Saved successfully!";

            // Closing is requested only after a successful save; every early return above leaves
            // the editor open with its reason shown.
            CloseRequested?.Invoke();
        }
        catch (System.Exception ex)
        {
            // The error is written to the editor's status and also copied to the main view model's
            // status.
            StatusMessage = $"Error saving: {ex.Message}";
            _mainViewModel.StatusMessage = StatusMessage;
        }
    }

    /// <summary>
    /// Matching is by substring on the lowercased name, and the first rule that matches wins. "Red
    /// LED" gives "C", "Microchip MCU" gives "U" through "chip", "Tact Switch" gives "SW", and a
    /// name matching nothing also gives "U". Because order decides, "LED Switch" gives "C".
    /// </summary>
    private static string ResolveCategory(string name)
    {
        var lower = name.ToLowerInvariant();
        if (lower.Contains("led") || lower.Contains("diode") || lower.Contains("capacitor") || lower.Contains("resistor") || lower.Contains("capacitor") || lower.Contains("cap")) return "C";
        if (lower.Contains("chip") || lower.Contains("ic") || lower.Contains("display") || lower.Contains("board")) return "U";
        if (lower.Contains("switch") || lower.Contains("pushbutton") || lower.Contains("button") || lower.Contains("jumper")) return "SW";
        return "U";
    }

    /// <summary>
    /// The short name is the first letter of the trimmed name, upper-cased: "555 timer" gives "T"
    /// and "relay" gives "R". A null name, or one without letters, leaves FirstOrDefault at '\0'
    /// and gives "U".
    /// </summary>
    private static string DeriveShortName(string? name)
    {
        var safe = name ?? string.Empty;
        var firstLetter = safe.Trim().FirstOrDefault(char.IsLetter);
        if (firstLetter != '\0')
            return char.ToUpperInvariant(firstLetter).ToString();
        return "U";
    }

    /// <summary>
    /// Builds a default Bezier control point pushed along the dominant axis of the start-to-end
    /// vector. On a mostly horizontal segment the push is the full X distance; on a vertical one it
    /// is 0.45 of the Y distance; it is never less than 30. For start (0,0) and end (10,-80) the
    /// segment is vertical, 80 × 0.45 = 36 and the direction is -1, so the start control is (0,-36)
    /// and the end control is (10,-44).
    /// </summary>
    private static Vector2 GetEllipticalControlPoint(Vector2 start, Vector2 end, bool isStart)
    {
        var delta = end - start;
        var isHorizontal = Math.Abs(delta.X) >= Math.Abs(delta.Y);
        var control = Math.Max(isHorizontal ? Math.Abs(delta.X) : Math.Abs(delta.Y) * 0.45f, 30f);
        var direction = Math.Sign(isHorizontal ? delta.X : delta.Y);
        // A zero distance on the chosen axis gives a sign of 0. Forcing it to 1 still pushes the
        // controls 30 units apart from the ends, even when start and end coincide.
        if (direction == 0)
            direction = 1;

        var offset = isHorizontal ? new Vector2(direction * control, 0) : new Vector2(0, direction * control);
        return isStart ? start + offset : end - offset;
    }

    /// <summary>
    /// Pins are taken in Shapes order from SMD pads and through-hole pins only, and the index i
    /// counts only those shapes. The third such shape without a label becomes pin "3", no matter
    /// how many other shapes come before it; a label, when present, is used as both Id and Name.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<Pin> DerivePins()
    {
        var pins = Shapes
            .Where(s => s.Kind == ComponentEditorShapeKind.SmdPad || s.Kind == ComponentEditorShapeKind.ThroughHolePin)
            .Select((s, i) => new Pin
            {
                Id   = string.IsNullOrWhiteSpace(s.Label) ? $"{i + 1}" : s.Label,
                Name = string.IsNullOrWhiteSpace(s.Label) ? $"{i + 1}" : s.Label,
                LocalPos = new Vector2(s.X, s.Y),
                Type = PinType.Passive,
                MountType = s.Kind == ComponentEditorShapeKind.SmdPad ? MountType.SMD : MountType.TH,
                HoleDiameter = s.Kind != ComponentEditorShapeKind.SmdPad
                        ? (s.HoleDiameter > 0 ? s.HoleDiameter : HoleDiameter > 0 ? HoleDiameter : 1d)
                        : 0,
                PadDiameter = s.Kind != ComponentEditorShapeKind.SmdPad
                        ? Math.Max(s.Width, ((s.HoleDiameter > 0 ? s.HoleDiameter : 1d) + 1d))
                        : Math.Max(s.Width, s.Height),
                PadWidth = s.Width,
                PadHeight = s.Height,
                Shape = s.Kind == ComponentEditorShapeKind.SmdPad ? PinShape.Rectangular : PinShape.Circular,
                Rotation = s.Rotation,
                Color = !string.IsNullOrWhiteSpace(s.Color) ? s.Color : null
            })
            .ToArray();

        // A through-hole pin's PadDiameter is the larger of its width and its hole plus 1: width 8
        // with hole 1 gives 8, and width 0 with hole 0.8 gives 1.8. An SMD pad uses the larger of
        // its width and height and stores hole diameter 0.
        return pins;
    }

    private void Cancel()
    {
        // Closing without saving leaves the library unchanged; any edits stay only in this view
        // model.
        CloseRequested?.Invoke();
    }

    /// <summary>
    /// A missing footprint is only reported through StatusMessage, and the current canvas is left
    /// as it was.
    /// </summary>
    public void LoadFootprint(string footprintId)
    {
        var def = _footprintFactory.GetFootprint(footprintId);
        if (def == null)
        {
            StatusMessage = "Footprint not found: " + footprintId;
            return;
        }
        LoadFromDefinition(def);
    }

    /// <summary>
    /// Rebuilds the editor from a stored definition in a fixed order. Scalar fields come first,
    /// then the body through LoadOutlineBody, then the pins, then the remaining drawing shapes
    /// (minus those LoadOutlineBody already restored), and finally the next pin label.
    /// </summary>
    private void LoadFromDefinition(ComponentDefinition definition)
    {
        // Keeping the id lets ValidateComponentName ignore this component's own library entry when
        // checking for duplicates, and lets Save write back under the same id.
        _componentId = definition.Id;
        // Both flags are cleared so a freshly loaded component starts without errors shown for
        // input the user has not touched.
        _hasAttemptedSave = false;
        _hasHadFirstInteraction = false;

        ComponentName = definition.Name;
        // The ComponentName setter validates only when the value actually changes, so this
        // explicit call also covers reloading a component whose name is already in the field.
        ValidateComponentName(definition.Name);
        // An empty Outline falls back to the definition's Shape value.
        Outline       = string.IsNullOrWhiteSpace(definition.Outline)
                            ? definition.Shape
                            : definition.Outline;
        MountType     = definition.MountType;
        HoleDiameter  = definition.HoleDiameter > 0 ? definition.HoleDiameter : 1.0;
        // Sizes below 1 are raised to 1, the same minimum UpdateComponentDimensionsFromShapes
        // applies on save.
        Width         = System.Math.Max(1, definition.Size.Width);
        Height        = System.Math.Max(1, definition.Size.Height);

        // Clearing the primary selection before the shapes runs OnSelectedShapeChanged with null.
        // That resets the inspector fields so they no longer describe a shape that is about to be
        // removed.
        SelectedShape = null;
        Shapes.Clear();
        LoadOutlineBody(definition);

        // Pins without a hole diameter of their own use the component's hole diameter, or 1.
        var defaultPitch = (float)(definition.HoleDiameter > 0 ? definition.HoleDiameter : 1.0);

        foreach (var pin in definition.Pins)
        {
            // A pin becomes an SMD pad when it is SMD itself, or when the component-level
            // MountType set above is SMD.
            if (pin.MountType == MountType.SMD || MountType == MountType.SMD)
            {
                // Pad size falls back from the saved width and height, to the pad diameter, to
                // 4×2. A pin with only PadDiameter 6 becomes a 6×3 pad, and a height derived from
                // the diameter never drops below 2.
                var w = (float)(pin.PadWidth > 0 ? pin.PadWidth : pin.PadDiameter > 0 ? pin.PadDiameter : 4.0);
                var h = (float)(pin.PadHeight > 0 ? pin.PadHeight : pin.PadDiameter > 0 ? System.Math.Max(2.0, pin.PadDiameter * 0.5) : 2.0f);
                var smdColor = !string.IsNullOrWhiteSpace(pin.Color) ? pin.Color! : LibrarySmdPadColor;
                Shapes.Add(ComponentEditorShape.SmdPad(pin.LocalPos.X, pin.LocalPos.Y, w, h, pin.Name, pin.Rotation, smdColor, 0f));
            }
            else
            {
                var holeDiam = (float)(pin.HoleDiameter > 0 ? pin.HoleDiameter : defaultPitch);
                // Without a saved pad diameter the pad is four times the hole but at least 8, so
                // hole 1 gives 8 and hole 3 gives 12.
                var padDiam = (float)(pin.PadDiameter > 0 ? pin.PadDiameter : System.Math.Max((double)holeDiam * 4.0, 8.0));
                var thtColor = !string.IsNullOrWhiteSpace(pin.Color) ? pin.Color! : DefaultColor;
                Shapes.Add(ComponentEditorShape.ThroughHolePin(pin.LocalPos.X, pin.LocalPos.Y, padDiam, pin.Name, pin.Rotation, thtColor, 2f, holeDiam));
            }
        }

        var symbolShapes = definition.Symbol?.Shapes;
        if (symbolShapes != null && symbolShapes.Count > 0)
        {
            // This is the same search LoadOutlineBody uses, so both pick the same saved shape as
            // the body.
            var outlineBodyShape = symbolShapes.FirstOrDefault(s =>
                s.Type == DrawingShapeType.Circle || s.Type == DrawingShapeType.Rect || s.Type == DrawingShapeType.Arc);
            var effectiveOutline = definition.EffectiveOutline;
            // Mirrors the cases in which LoadOutlineBody adds a body. Circle and cut-circle
            // outlines always add one; other non-custom outlines add one only when no SVG path is
            // stored.
            var outlineAddsBody = effectiveOutline == OutlineModel.Circle || effectiveOutline == OutlineModel.CutCircle
                || (effectiveOutline != OutlineModel.Custom && !symbolShapes.Any(s => s.Type == DrawingShapeType.SvgPath));
            var isCutCircle = string.Equals(effectiveOutline, OutlineModel.CutCircle, StringComparison.OrdinalIgnoreCase);
            DrawingShape? previousShape = null;
            foreach (var drawingShape in symbolShapes)
            {
                // previousShape is updated before any skip, so the chord check below still sees
                // the arc just before it.
                var priorShape = previousShape;
                previousShape = drawingShape;

                // The first circle or rectangle body is restored by LoadOutlineBody
                if (outlineAddsBody && ReferenceEquals(drawingShape, outlineBodyShape) && drawingShape.Type is DrawingShapeType.Circle or DrawingShapeType.Rect)
                    continue;

                // The chord saved right after the cut-circle body arc belongs to that body
                if (isCutCircle && drawingShape.Type == DrawingShapeType.Line &&
                    priorShape is { Type: DrawingShapeType.Arc } && Math.Abs(priorShape.SweepAngle - 300f) < 5f)
                    continue;

                // Arcs, including the cut-circle body arc, are passed on here; LoadDrawingShape
                // itself drops the 300° arc when the outline is a cut circle.
                LoadDrawingShape(drawingShape, definition.EffectiveOutline);
            }
        }

        // Label the next pin with the highest pin's label incremented
        var lastPin = definition.Pins.LastOrDefault();
        // The last pin in the definition's list seeds the label, so a last pin "A7" gives "A8".
        // Without pins, labelling restarts at "1".
        PinLabel = lastPin == null ? "1" : IncrementPinLabel(lastPin.Name);
        StatusMessage = "Loaded library component \"" + definition.Name + "\" successfully.";
        // A single notification for the Shapes property after the bulk rebuild lets listeners of
        // the property, not only of the collection, refresh.
        OnPropertyChanged(nameof(Shapes));
    }

    /// <summary>
    /// Turns a point list into separate line segments with the default color and stroke. "0,0 10,0
    /// 10,5" gives two lines, and when isClosed is set with three or more points a third line runs
    /// from (10,5) back to (0,0). Fewer than two points adds nothing.
    /// </summary>
    private void LoadCustomSvgOutlineFromPoints(string? points, bool isClosed)
    {
        var parsedPoints = ParsePoints(points);
        if (parsedPoints.Count < 2)
            return;

        for (int i = 1; i < parsedPoints.Count; i++)
        {
            var p1 = parsedPoints[i - 1];
            var p2 = parsedPoints[i];
            Shapes.Add(ComponentEditorShape.Line(p1.X, p1.Y, p2.X, p2.Y, 0f, DefaultColor, 2f));
        }

        if (isClosed && parsedPoints.Count >= 3)
        {
            var first = parsedPoints[0];
            var last = parsedPoints[parsedPoints.Count - 1];
            Shapes.Add(ComponentEditorShape.Line(last.X, last.Y, first.X, first.Y, 0f, DefaultColor, 2f));
        }
    }

    private static System.Collections.Generic.List<Vector2> ParsePoints(string? points)
    {
        var result = new System.Collections.Generic.List<Vector2>();
        if (string.IsNullOrWhiteSpace(points))
            return result;

        // Tokens are split on spaces and commas and read in pairs with invariant culture, so
        // "1.5,2 3,4" gives (1.5,2) and (3,4). A trailing odd token is ignored, and a pair that
        // fails to parse is skipped while the next pair still starts two tokens later.
        var tokens = points.Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < tokens.Length - 1; i += 2)
        {
            if (float.TryParse(tokens[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x) &&
                float.TryParse(tokens[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
            {
                result.Add(new Vector2(x, y));
            }
        }

        return result;
    }

    private void LoadOutlineBody(ComponentDefinition definition)
    {
        // Width and Height, already set from the definition's size, are the fallback; a saved body
        // shape with positive size overrides them.
        var effectiveShape = definition.EffectiveOutline;
        var defaultWidth = (float)Width;
        var defaultHeight = (float)Height;

        // Prefer coordinates from the DrawingShape itself (saved authoritative geometry)
        var bodyShape = definition.Symbol?.Shapes.FirstOrDefault(s =>
            s.Type == DrawingShapeType.Circle || s.Type == DrawingShapeType.Rect || s.Type == DrawingShapeType.Arc);

        var bodyStrokeColor = !string.IsNullOrWhiteSpace(bodyShape?.Color) ? bodyShape!.Color! : DefaultColor;
        float shapeCenterX = 0f;
        float shapeCenterY = 0f;

        // Rect and arc bodies are stored by top-left corner, so their center adds half the size. A
        // circle is stored by center with a diameter of twice its radius. Without a body shape the
        // center stays at (0,0).
        if (bodyShape != null)
        {
            switch (bodyShape.Type)
            {
                case DrawingShapeType.Rect:
                case DrawingShapeType.Arc:
                    shapeCenterX = bodyShape.X + bodyShape.W / 2f;
                    shapeCenterY = bodyShape.Y + bodyShape.H / 2f;
                    if (bodyShape.W > 0) defaultWidth  = bodyShape.W;
                    if (bodyShape.H > 0) defaultHeight = bodyShape.H;
                    break;

                case DrawingShapeType.Circle:
                    shapeCenterX = bodyShape.Cx;
                    shapeCenterY = bodyShape.Cy;
                    if (bodyShape.R > 0) { defaultWidth = bodyShape.R * 2; defaultHeight = bodyShape.R * 2; }
                    break;
            }
        }

        // Circle and cut-circle bodies use the larger side as diameter, so 40×20 gives 40. The
        // body is always restored with rotation 0 and stroke width 2, whatever the saved shape
        // had.
        if (effectiveShape == OutlineModel.Circle)
        {
            var side = Math.Max(defaultWidth, defaultHeight);
            Shapes.Add(ComponentEditorShape.BodyCircle(shapeCenterX, shapeCenterY, side, 0f, bodyStrokeColor, 2f, side));
        }
        else if (effectiveShape == OutlineModel.CutCircle)
        {
            var side = Math.Max(defaultWidth, defaultHeight);
            Shapes.Add(ComponentEditorShape.BodyCutCircle(shapeCenterX, shapeCenterY, side, 0f, bodyStrokeColor, 2f, side));
        }
        else if (effectiveShape != OutlineModel.Custom)
        {
            // A non-custom outline that stores an SVG path gets no rectangle body, and a Custom
            // outline gets none at all, so only the path outlines the component.
            var hasSvgOutline = definition.Symbol?.Shapes.Any(s => s.Type == DrawingShapeType.SvgPath) ?? false;
            if (!hasSvgOutline)
            {
                Shapes.Add(ComponentEditorShape.BodyRect(shapeCenterX, shapeCenterY, defaultWidth, defaultHeight, 0f, bodyStrokeColor, 2f));
            }
        }
    }

    /// <summary>
    /// Adds the editor shape for one saved drawing shape. It falls back to the default color, and
    /// to stroke width 2 when the saved width is not positive.
    /// </summary>
    private void LoadDrawingShape(DrawingShape shape, string? effectiveOutline)
    {
        var rotation = shape.Rotation;
        var color = !string.IsNullOrWhiteSpace(shape.Color) ? shape.Color! : DefaultColor;
        var strokeWidth = shape.StrokeWidth > 0 ? shape.StrokeWidth : 2f;

        switch (shape.Type)
        {
            case DrawingShapeType.Line:
                Shapes.Add(ComponentEditorShape.Line(shape.X1, shape.Y1, shape.X2, shape.Y2, rotation, color, strokeWidth));
                break;

            case DrawingShapeType.Text:
                // Text with no value takes the current component name.
                Shapes.Add(ComponentEditorShape.NamePlaceholder(shape.X, shape.Y, shape.Text ?? ComponentName, rotation, color, strokeWidth));
                break;

            case DrawingShapeType.SvgPath:
                // Only text containing a path command letter is parsed as SVG path data. A
                // non-empty result becomes one CustomSvgPath at (0,0) sized to its bounds, and the
                // break inside the if leaves the switch, so such a path is not also turned into
                // line segments.
                if (!string.IsNullOrWhiteSpace(shape.Points) &&
                    shape.Points.IndexOfAny(new[] { 'M', 'm', 'L', 'l', 'A', 'a', 'C', 'c', 'Z', 'z' }) >= 0)
                {
                    var path = SKPath.ParseSvgPathData(shape.Points);
                    if (path != null && !path.IsEmpty)
                    {
                        var bounds = path.Bounds;
                        Shapes.Add(ComponentEditorShape.CustomSvgPath(shape.Points, 0f, 0f, bounds.Width, bounds.Height, color, strokeWidth));
                        OnPropertyChanged(nameof(Shapes));
                        break;
                    }
                }
                // Plain point lists are rebuilt as line segments
                LoadCustomSvgOutlineFromPoints(shape.Points, shape.Fill);
                break;

            case DrawingShapeType.Bezier:
                Shapes.Add(ComponentEditorShape.BezierCurve(shape.X1, shape.Y1, shape.X2, shape.Y2,
                    new Vector2(shape.C1X, shape.C1Y), new Vector2(shape.C2X, shape.C2Y), color, strokeWidth));
                break;

            case DrawingShapeType.Arc:
                // Arc boxes are stored by top-left corner, and their center is computed before the
                // kind is chosen.
                var arcCenterX = shape.X + shape.W / 2f;
                var arcCenterY = shape.Y + shape.H / 2f;

                // The cut-circle body arc is restored by LoadOutlineBody
                if (string.Equals(effectiveOutline, OutlineModel.CutCircle, StringComparison.OrdinalIgnoreCase) &&
                    Math.Abs(shape.SweepAngle - 300f) < 5f)
                    break;

                // Arcs are classified by their angles. Start -90° with sweep 180° is the notch
                // Save writes; start 0° with sweep 180°, and any arc that matches nothing, become
                // a Curve; a 300° sweep outside a cut-circle outline becomes its own cut-circle
                // shape. The tolerance is 1° for the 180° cases and 5° for 300°.
                if (Math.Abs(shape.SweepAngle - 180f) < 1f && Math.Abs(shape.StartAngle + 90f) < 1f)
                    Shapes.Add(ComponentEditorShape.IcNotch(arcCenterX, arcCenterY, shape.W, shape.H, rotation, color, strokeWidth));
                else if (Math.Abs(shape.SweepAngle - 180f) < 1f && Math.Abs(shape.StartAngle) < 1f)
                    Shapes.Add(ComponentEditorShape.Curve(arcCenterX, arcCenterY, shape.W, shape.H, rotation, color, strokeWidth));
                else if (Math.Abs(shape.SweepAngle - 300f) < 5f)
                    Shapes.Add(ComponentEditorShape.BodyCutCircle(arcCenterX, arcCenterY, Math.Max(shape.W, shape.H), rotation, color, strokeWidth, 0f));
                else
                    Shapes.Add(ComponentEditorShape.Curve(arcCenterX, arcCenterY, shape.W, shape.H, rotation, color, strokeWidth));
                break;

            case DrawingShapeType.Rect:
                // Rectangles and circles without a positive size are dropped.
                if (shape.W > 0 && shape.H > 0)
                    Shapes.Add(ComponentEditorShape.BodyRect(shape.X + shape.W / 2f, shape.Y + shape.H / 2f, shape.W, shape.H, rotation, color, strokeWidth));
                break;

            case DrawingShapeType.Circle:
                if (shape.R > 0)
                    Shapes.Add(ComponentEditorShape.BodyCircle(shape.Cx, shape.Cy, shape.R * 2f, rotation, color, strokeWidth, 0f));
                break;
        }
    }

    /// <summary>
    /// Choosing the active tool again, or passing an empty name, deselects the tool, so a tool
    /// button acts as a toggle.
    /// </summary>
    private void SelectTool(string? tool)
    {
        if (string.IsNullOrWhiteSpace(tool) || SelectedTool == tool)
        {
            SelectedTool = string.Empty;
            StatusMessage = "Tool deselected";
            return;
        }

        SelectedTool = tool;

        // Custom UI instructions
        if (string.Equals(tool, ToolSelect, System.StringComparison.OrdinalIgnoreCase))
        {
            StatusMessage = "Click to select a shape";
            return;
        }

        // For every tool except select, the next canvas click goes to PlaceShape, which uses
        // SelectedTool.
        StatusMessage = $"Left-click on canvas to place '{tool}'.";
    }

    
    private void ClearCanvas()
    {
        // Only the shapes and the selection are reset; the pin label, name and component size stay
        // as they were.
        Shapes.Clear();
        SelectedShapes.Clear();
        SelectedShape = null;
        HasSelectedShape = false;
        SelectedShapeInfo = "Empty selection";
        // Restore the default rectangle body so the canvas is never fully empty
        Shapes.Add(ComponentEditorShape.BodyRect(0, 0, (float)Width, (float)Height, rotation:0, color:DefaultColor, 2f));
        StatusMessage = "Canvas cleared.";
        OnPropertyChanged(nameof(Shapes));
    }

    /// <summary>
    /// Removes the final entry of Shapes, which is the latest shape PlaceShape added because it
    /// appends. If that shape was the primary selection, the primary moves to the last remaining
    /// selected shape, or to null.
    /// </summary>
    private void UndoLast()
    {
        if (Shapes.Count > 0)
        {
            var removed = Shapes.Last();
            Shapes.RemoveAt(Shapes.Count - 1);
            // Shapes are records, so Remove and the == test below match by value.
            SelectedShapes.Remove(removed);
            if (SelectedShape == removed)
            {
                SelectedShape = SelectedShapes.LastOrDefault();
            }
            StatusMessage = "Last shape removed.";
            OnPropertyChanged(nameof(Shapes));
        }
    }
    private void DeleteSelectedShape()
    {
        // A multi-selection takes precedence; otherwise the single selected shape, if any, is
        // used. ToList copies the selection so the list stays intact while SelectedShapes is
        // cleared below.
        var shapesToDelete = SelectedShapes.Count > 0
            ? SelectedShapes.ToList()
            : (SelectedShape != null ? new List<ComponentEditorShape> { SelectedShape } : new List<ComponentEditorShape>());

        if (shapesToDelete.Count == 0)
            return;

        // Remove all selected shapes from the editor canvas list
        foreach (var shape in shapesToDelete)
        {
            Shapes.Remove(shape);
        }

        SelectedShapes.Clear();
        SelectedShape = null;
        HasSelectedShape = false;
        SelectedShapeInfo = "Empty selection";

        StatusMessage = shapesToDelete.Count == 1
            ? "Shape deleted."
            : $"{shapesToDelete.Count} shapes deleted.";

        OnPropertyChanged(nameof(Shapes));
    }

    // --- Attribute setters for real-time manipulation ---

    
    private void RotateSelectedShape(double angleDegrees = 90)
    {
        // Same selection rule as delete. Rotation adds angleDegrees and wraps into 0..360: 300 +
        // 90 gives 30, and 45 - 90 gives -45, which becomes 315.
        var shapesToRotate = SelectedShapes.Count > 0
            ? SelectedShapes.ToList()
            : (SelectedShape != null ? new List<ComponentEditorShape> { SelectedShape } : new List<ComponentEditorShape>());

        if (shapesToRotate.Count == 0) return;

        // With the flag raised, replacing SelectedShape and setting SelectedShapeRotation skip
        // their handlers' write-back, so the slider is updated without the rotation being applied
        // a second time.
        _isSoftwareSelectingShapes = true;
        try
        {
            for (int i = 0; i < shapesToRotate.Count; i++)
            {
                var shape = shapesToRotate[i];
                var newRot = (float)((shape.Rotation + angleDegrees) % 360.0);
                if (newRot < 0) newRot += 360f;

                var updatedShape = shape with { Rotation = newRot };

                // Update in the master Shapes collection
                var idx = Shapes.IndexOf(shape);
                if (idx >= 0) Shapes[idx] = updatedShape;

                // Update in the selected shapes collection
                var selIdx = SelectedShapes.IndexOf(shape);
                if (selIdx >= 0) SelectedShapes[selIdx] = updatedShape;

                // Sync primary selection if it was the same shape instance
                if (SelectedShape == shape)
                {
                    SelectedShape = updatedShape;
                    SelectedShapeRotation = newRot; // Sync the slider attribute!
                }
            }
        }
        finally
        {
            _isSoftwareSelectingShapes = false;
        }

        StatusMessage = shapesToRotate.Count == 1
            ? "Shape rotated."
            : $"{shapesToRotate.Count} shapes rotated.";

        OnPropertyChanged(nameof(Shapes));
    }
    /// <summary>
    /// Applies a palette color to the selection without checking it here. Setting
    /// SelectedShapeColor below runs its handler, which validates, refreshes Save's CanExecute and
    /// sets the status, then stops because the flag is still raised.
    /// </summary>
    private void SetSelectedColor(string? colorHex)
    {
        if (string.IsNullOrWhiteSpace(colorHex)) return;

        var shapesToColor = SelectedShapes.Count > 0
            ? SelectedShapes.ToList()
            : (SelectedShape != null ? new List<ComponentEditorShape> { SelectedShape } : new List<ComponentEditorShape>());

        if (shapesToColor.Count == 0) return;

        _isSoftwareSelectingShapes = true;
        try
        {
            for (int i = 0; i < shapesToColor.Count; i++)
            {
                var shape = shapesToColor[i];
                var updatedShape = shape with { Color = colorHex };

                var idx = Shapes.IndexOf(shape);
                if (idx >= 0) Shapes[idx] = updatedShape;

                var selIdx = SelectedShapes.IndexOf(shape);
                if (selIdx >= 0) SelectedShapes[selIdx] = updatedShape;

                if (SelectedShape == shape)
                {
                    SelectedShape = updatedShape;
                }
            }
            SelectedShapeColor = colorHex;
        }
        finally
        {
            _isSoftwareSelectingShapes = false;
        }

        OnPropertyChanged(nameof(Shapes));
    }

    /// <summary>
    /// X arrives as text from the inspector. Text that does not parse, such as "1,234.5", is
    /// ignored, and the shapes keep their position.
    /// </summary>
    partial void OnSelectedShapeXChanged(string value)
    {
        if (_isSoftwareSelectingShapes || _isUpdatingSelectedShapePosition)
            return;
        if (!TryParseSelectedShapePosition(value, out var v))
            return;

        // With several shapes selected, the primary's new X becomes a delta applied to all of
        // them. Primary at 10 and others at 4 and 20: typing 15 moves them to 15, 9 and 25.
        if (SelectedShapes.Count > 1 && SelectedShape != null)
        {
            var delta = v - SelectedShape.X;
            // A change under 0.0001 is treated as no change, so reformatted text with the same
            // value does not rewrite the shapes.
            if (Math.Abs(delta) < 0.0001f) return;

            _isUpdatingSelectedShapePosition = true;
            _isSoftwareSelectingShapes = true;
            try
            {
                for (int i = 0; i < SelectedShapes.Count; i++)
                {
                    var shape = SelectedShapes[i];
                    var updatedShape = shape with { X = shape.X + delta };

                    var idx = Shapes.IndexOf(shape);
                    if (idx >= 0) Shapes[idx] = updatedShape;

                    SelectedShapes[i] = updatedShape;

                    if (SelectedShape == shape)
                        SelectedShape = updatedShape;
                }
            }
            finally
            {
                _isSoftwareSelectingShapes = false;
                _isUpdatingSelectedShapePosition = false;
            }

            OnPropertyChanged(nameof(Shapes));
            return;
        }

        if (SelectedShape == null) return;
        if (Math.Abs(v - SelectedShape.X) < 0.0001f) return;

        // Only the position flag is raised here, so OnSelectedShapeChanged still refreshes the
        // other inspector fields. It leaves the X and Y text as typed, so "12,5" is not rewritten
        // to "12.5".
        _isUpdatingSelectedShapePosition = true;
        try
        {
            var updated = SelectedShape with { X = v };
            UpdateSelectedShape(updated);
        }
        finally
        {
            _isUpdatingSelectedShapePosition = false;
        }
    }

    /// <summary>
    /// Same flow as the X handler, applied to Y; a multi-selection moves by the primary shape's Y
    /// delta.
    /// </summary>
    partial void OnSelectedShapeYChanged(string value)
    {
        if (_isSoftwareSelectingShapes || _isUpdatingSelectedShapePosition)
            return;
        if (!TryParseSelectedShapePosition(value, out var v))
            return;

        if (SelectedShapes.Count > 1 && SelectedShape != null)
        {
            var delta = v - SelectedShape.Y;
            if (Math.Abs(delta) < 0.0001f) return;

            _isUpdatingSelectedShapePosition = true;
            _isSoftwareSelectingShapes = true;
            try
            {
                for (int i = 0; i < SelectedShapes.Count; i++)
                {
                    var shape = SelectedShapes[i];
                    var updatedShape = shape with { Y = shape.Y + delta };

                    var idx = Shapes.IndexOf(shape);
                    if (idx >= 0) Shapes[idx] = updatedShape;

                    SelectedShapes[i] = updatedShape;

                    if (SelectedShape == shape)
                        SelectedShape = updatedShape;
                }
            }
            finally
            {
                _isSoftwareSelectingShapes = false;
                _isUpdatingSelectedShapePosition = false;
            }

            OnPropertyChanged(nameof(Shapes));
            return;
        }

        if (SelectedShape == null) return;
        if (Math.Abs(v - SelectedShape.Y) < 0.0001f) return;

        _isUpdatingSelectedShapePosition = true;
        try
        {
            var updated = SelectedShape with { Y = v };
            UpdateSelectedShape(updated);
        }
        finally
        {
            _isUpdatingSelectedShapePosition = false;
        }
    }

    /// <summary>
    /// Label edits go to the primary shape only, even when several shapes are selected.
    /// </summary>
    partial void OnSelectedShapeLabelChanged(string value)
    {
        if (_isSoftwareSelectingShapes || SelectedShape == null) return;
        var updated = SelectedShape with { Label = value };
        UpdateSelectedShape(updated);
    }

    /// <summary>
    /// Unlike the rotate command, which adds an angle, the inspector value is an absolute rotation.
    /// </summary>
    partial void OnSelectedShapeRotationChanged(float value)
    {
        if (_isSoftwareSelectingShapes) return;

        // If multiple shapes are selected, rotate all of them to the absolute target rotation (AutoCAD style)
        if (SelectedShapes.Count > 1)
        {
            _isSoftwareSelectingShapes = true; // Prevent recursive loop during collection sync
            try
            {
                for (int i = 0; i < SelectedShapes.Count; i++)
                {
                    var shape = SelectedShapes[i];
                    var updatedShape = shape with { Rotation = value };

                    var idx = Shapes.IndexOf(shape);
                    if (idx >= 0) Shapes[idx] = updatedShape;

                    SelectedShapes[i] = updatedShape;

                    if (SelectedShape == shape)
                    {
                        SelectedShape = updatedShape;
                    }
                }
            }
            finally
            {
                _isSoftwareSelectingShapes = false;
            }

            OnPropertyChanged(nameof(Shapes));
            return;
        }

        // Single shape selection
        if (SelectedShape == null) return;

        var updatedSingleShape = SelectedShape with { Rotation = value };
        UpdateSelectedShape(updatedSingleShape);
    }

    /// <summary>
    /// Validation runs even during programmatic syncs, because selecting a shape also sets this
    /// property. That keeps the error text and Save's enabled state in step with the color shown.
    /// </summary>
    partial void OnSelectedShapeColorChanged(string value)
    {
        var valid = IsValidHexColor(value);
        IsSelectedShapeColorValid = valid;
        SelectedShapeColorError = valid ? null : "Hex color must be exactly 6 digits (e.g. CCCCCC).";
        (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();

        if (!valid)
        {
            StatusMessage = "Hex color must be exactly 6 digits (e.g. CCCCCC).";
            return;
        }

        StatusMessage = "Color applied.";

        // Past this point the value is written into shapes, which must not happen while selection
        // code is only loading the field.
        if (_isSoftwareSelectingShapes) return;

        // If multiple shapes are selected, change the color of all!
        if (SelectedShapes.Count > 1)
        {
            _isSoftwareSelectingShapes = true; // Prevent recursive loop during collection sync
            try
            {
                for (int i = 0; i < SelectedShapes.Count; i++)
                {
                    var shape = SelectedShapes[i];
                    var updatedShape = shape with { Color = value };

                    var idx = Shapes.IndexOf(shape);
                    if (idx >= 0) Shapes[idx] = updatedShape;

                    SelectedShapes[i] = updatedShape;

                    if (SelectedShape == shape)
                    {
                        SelectedShape = updatedShape;
                    }
                }
            }
            finally
            {
                _isSoftwareSelectingShapes = false;
            }

            OnPropertyChanged(nameof(Shapes));
            return;
        }

        // Single shape selection
        if (SelectedShape == null) return;

        var updatedSingleShape = SelectedShape with { Color = value };
        UpdateSelectedShape(updatedSingleShape);
    }

    /// <summary>
    /// Same pattern as the color handler, with no validation step; the value is applied to the
    /// whole selection or to the primary shape.
    /// </summary>
    partial void OnSelectedShapeStrokeWidthChanged(float value)
    {
        if (_isSoftwareSelectingShapes) return;

        // If multiple shapes are selected, change the border width of all!
        if (SelectedShapes.Count > 1)
        {
            _isSoftwareSelectingShapes = true; // Prevent recursive loop during collection sync
            try
            {
                for (int i = 0; i < SelectedShapes.Count; i++)
                {
                    var shape = SelectedShapes[i];
                    var updatedShape = shape with { StrokeWidth = value };

                    var idx = Shapes.IndexOf(shape);
                    if (idx >= 0) Shapes[idx] = updatedShape;

                    SelectedShapes[i] = updatedShape;

                    if (SelectedShape == shape)
                    {
                        SelectedShape = updatedShape;
                    }
                }
            }
            finally
            {
                _isSoftwareSelectingShapes = false;
            }

            OnPropertyChanged(nameof(Shapes));
            return;
        }

        // Single shape selection
        if (SelectedShape == null) return;

        var updatedSingleShape = SelectedShape with { StrokeWidth = value };
        UpdateSelectedShape(updatedSingleShape);
    }

    /// <summary>
    /// Non-positive diameters are ignored. The value also becomes the component HoleDiameter, which
    /// PlaceShape, DerivePins and Save use as the fallback for pins without a hole of their own.
    /// </summary>
    partial void OnSelectedShapeHoleDiameterChanged(double value)
    {
        if (_isSoftwareSelectingShapes || value <= 0) return;

        var holeDiamF = (float)value;
        HoleDiameter = value;

        if (SelectedShapes.Count > 1)
        {
            _isSoftwareSelectingShapes = true;
            try
            {
                for (int i = 0; i < SelectedShapes.Count; i++)
                {
                    var shape = SelectedShapes[i];
                    // Only circular bodies and through-hole pins take a hole; other selected kinds
                    // stay as they were.
                    if (shape.Kind == ComponentEditorShapeKind.BodyCircle ||
                        shape.Kind == ComponentEditorShapeKind.BodyCutCircle ||
                        shape.Kind == ComponentEditorShapeKind.ThroughHolePin)
                    {
                        var circular = shape.Kind == ComponentEditorShapeKind.BodyCircle ||
                                       shape.Kind == ComponentEditorShapeKind.BodyCutCircle;
                        // A circular body is resized to the hole itself, so 10 gives a 10×10 body.
                        // A through-hole pin keeps its width unless that leaves less than 1 unit
                        // of ring per side, so width 8 with hole 7 becomes 9×9, and its height
                        // always equals its width.
                        var newW = circular ? holeDiamF : Math.Max(shape.Width, holeDiamF + 2f);
                        var newH = circular ? holeDiamF : shape.Kind == ComponentEditorShapeKind.ThroughHolePin ? newW : shape.Height;

                        var updatedShape = shape with { HoleDiameter = holeDiamF, Width = newW, Height = newH };

                        var idx = Shapes.IndexOf(shape);
                        if (idx >= 0) Shapes[idx] = updatedShape;

                        SelectedShapes[i] = updatedShape;

                        if (SelectedShape == shape)
                        {
                            SelectedShape = updatedShape;
                        }
                    }
                }
            }
            finally
            {
                _isSoftwareSelectingShapes = false;
            }

            OnPropertyChanged(nameof(Shapes));
            return;
        }

        if (SelectedShape == null) return;
        if (SelectedShape.Kind != ComponentEditorShapeKind.BodyCircle &&
            SelectedShape.Kind != ComponentEditorShapeKind.BodyCutCircle &&
            SelectedShape.Kind != ComponentEditorShapeKind.ThroughHolePin)
            return;

        var isCircular = SelectedShape.Kind == ComponentEditorShapeKind.BodyCircle || 
                         SelectedShape.Kind == ComponentEditorShapeKind.BodyCutCircle;
        // Same sizing rule as in the multi-selection branch above, applied to the primary shape
        // alone.
        var newWidth = isCircular ? holeDiamF : Math.Max(SelectedShape.Width, holeDiamF + 2f);
        var newHeight = isCircular ? holeDiamF : SelectedShape.Kind == ComponentEditorShapeKind.ThroughHolePin ? newWidth : SelectedShape.Height;

        var updatedSingleShape = SelectedShape with { HoleDiameter = holeDiamF, Width = newWidth, Height = newHeight };
        UpdateSelectedShape(updatedSingleShape);
    }

    /// <summary>
    /// Switches the primary pin between the two kinds by building a new shape in its place.
    /// Position, label and rotation are kept; color and stroke reset to the new kind's defaults.
    /// </summary>
    partial void OnSelectedShapeMountTypeChanged(string value)
    {
        if (_isSoftwareSelectingShapes || string.IsNullOrWhiteSpace(value)) return;

        // Only pin shapes can switch between through-hole and SMD
        if (SelectedShape == null || (SelectedShape.Kind != ComponentEditorShapeKind.ThroughHolePin && SelectedShape.Kind != ComponentEditorShapeKind.SmdPad)) return;

        var isSmd = string.Equals(value, OptionSMD, StringComparison.OrdinalIgnoreCase);

        if (isSmd && SelectedShape.Kind == ComponentEditorShapeKind.ThroughHolePin)
        {
            // Convert Through Hole Pin -> SMD Pad
            // Retain the pad shape (width & height) if they exist, otherwise use sensible SMD defaults
            var padWidth = SelectedShape.Width > 0 ? SelectedShape.Width : 4f;
            var padHeight = SelectedShape.Height > 0 ? SelectedShape.Height : 2f;

            // Ensure it's not perfectly circular, if so make it slightly rectangular
            if (Math.Abs(padWidth - padHeight) < 0.01f)
            {
                // A square pad is flattened to 60 % of its width, but not below 2, so 8×8 becomes
                // 8×4.8.
                padHeight = Math.Max(2f, padWidth * 0.6f);
            }

            var newShape = ComponentEditorShape.SmdPad(
                SelectedShape.X,
                SelectedShape.Y,
                padWidth,
                padHeight,
                SelectedShape.Label,
                SelectedShape.Rotation,
                LibrarySmdPadColor,
                0f);

            UpdateSelectedShape(newShape);

            // Sync inspector UI fields
            IsSelectedShapeCircleOrHole = false;
            IsSelectedShapeResizable = true;
            SelectedShapeWidth = newShape.Width;
            SelectedShapeHeight = newShape.Height;
        }
        else if (!isSmd && SelectedShape.Kind == ComponentEditorShapeKind.SmdPad)
        {
            // Convert SMD Pad -> Through Hole Pin
            // Use the larger of width/height as pad diameter
            var diameter = Math.Max(SelectedShape.Width, SelectedShape.Height);
            // A 4×2 pad becomes a pin of diameter 4, and a pad without a hole diameter gets hole
            // 1.
            var holeDiam = SelectedShape.HoleDiameter > 0 ? SelectedShape.HoleDiameter : 1f;

            var newShape = ComponentEditorShape.ThroughHolePin(
                SelectedShape.X,
                SelectedShape.Y,
                diameter > 0 ? diameter : 8f,
                SelectedShape.Label,
                SelectedShape.Rotation,
                DefaultColor,
                2f,
                holeDiam);

            UpdateSelectedShape(newShape);

            // Sync inspector UI fields
            IsSelectedShapeCircleOrHole = true;
            IsSelectedShapeResizable = false;
            SelectedShapeWidth = newShape.Width;
            SelectedShapeHeight = newShape.Height;
        }
    }

    /// <summary>
    /// Width edits apply to the primary shape only; non-positive values are ignored.
    /// </summary>
    partial void OnSelectedShapeWidthChanged(double value)
    {
        if (_isSoftwareSelectingShapes || value <= 0) return;

        if (SelectedShape == null) return;

        var updatedShape = SelectedShape with { Width = (float)value };
        UpdateSelectedShape(updatedShape);
    }

    /// <summary>
    /// Height follows the same rule as width: primary shape only, positive values only.
    /// </summary>
    partial void OnSelectedShapeHeightChanged(double value)
    {
        if (_isSoftwareSelectingShapes || value <= 0) return;

        if (SelectedShape == null) return;

        var updatedShape = SelectedShape with { Height = (float)value };
        UpdateSelectedShape(updatedShape);
    }
}
