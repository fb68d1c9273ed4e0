/*
 * Converts between the component editor's working list of shapes and a saved ComponentDefinition,
 * in both directions. BuildDefinition picks a hole diameter, shifts the shapes onto a common
 * origin, and has per-kind handlers from the shape registry emit drawing shapes and pins; it also
 * derives a category and short name from the component name. LoadFromDefinition reverses this: an
 * outline strategy adds body shapes, each saved pin becomes an SMD pad or a through-hole pin
 * shape, and saved drawing shapes are turned back into editor shapes through the drawing shape
 * registry. The service holds no mutable state of its own; all per-kind behaviour is looked up in
 * the registries.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Outlines;
using ZenteVia.Presentation.Resources;
using ZenteVia.Presentation.Shapes;

namespace ZenteVia.Presentation.Services
{
    public class ComponentEditorFootprintService : IComponentEditorFootprintService
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards.
        /// </summary>
        private readonly IComponentEditorGeometryService _geometryService;
        private readonly IComponentEditorShapeRegistry _shapeRegistry;
        private readonly Drawing.IDrawingShapeRegistry _drawingShapeRegistry;
        private readonly IFootprintOutlineRegistry _outlineRegistry;

        /// <summary>
        /// Every argument is optional; a null falls back to a new geometry service or to the shared
        /// Instance of each registry, so a parameterless construction works.
        /// </summary>
        public ComponentEditorFootprintService(
            IComponentEditorGeometryService? geometryService = null,
            IComponentEditorShapeRegistry? shapeRegistry = null,
            Drawing.IDrawingShapeRegistry? drawingShapeRegistry = null,
            IFootprintOutlineRegistry? outlineRegistry = null)
        {
            _geometryService = geometryService ?? new ComponentEditorGeometryService();
            _shapeRegistry = shapeRegistry ?? ComponentEditorShapeRegistry.Instance;
            _drawingShapeRegistry = drawingShapeRegistry ?? Drawing.DrawingShapeRegistry.Instance;
            _outlineRegistry = outlineRegistry ?? FootprintOutlineRegistry.Instance;
        }

        /// <summary>
        /// The hole diameter comes from the first circular pin with a positive HoleDiameter, then
        /// the first circular non-pin hole, then defaultHoleDiameter if it is positive, and
        /// otherwise 1. For example, with no such shapes and a default of 0 it is 1.
        /// </summary>
        public ComponentDefinition BuildDefinition(
            string componentName,
            string? editingFootprintId,
            string outline,
            double defaultHoleDiameter,
            double width,
            double height,
            IReadOnlyList<ComponentEditorShape> shapes,
            IReadOnlyList<Pin> hiddenSmdPins)
        {
            var name = componentName.Trim();
            // Any single custom SVG path shape forces both Shape and Outline to the custom SVG
            // value, whatever outline was passed in.
            var hasCustomSvg = shapes.Any(ps => ps.Kind == ComponentEditorShapeKind.CustomSvgPath);
            var seedPin = shapes.FirstOrDefault(IsCirclePin);
            var seedHole = shapes.FirstOrDefault(IsCircleHole);
            double holeDiameter = seedPin is not null && seedPin.HoleDiameter > 0f
                ? seedPin.HoleDiameter
                : seedHole is not null && seedHole.HoleDiameter > 0f
                    ? seedHole.HoleDiameter
                    : (defaultHoleDiameter > 0 ? defaultHoleDiameter : 1);

            // Drawing shapes and pins are both produced from the re-centred list, so they share
            // one origin.
            var normalizedShapes = NormalizeShapesToCenter(shapes);

            var drawingShapes = new List<DrawingShape>();
            foreach (var sh in normalizedShapes)
            {
                // Each handler appends its own drawing shapes, so their order follows the order of
                // the input shapes.
                _shapeRegistry.GetHandler(sh.Kind).AddDrawingShapes(sh, _geometryService, drawingShapes);
            }

            var category = DetermineCategory(name);
            var pins = ConvertShapesToPins(normalizedShapes, holeDiameter, defaultHoleDiameter, hiddenSmdPins);

            // An existing footprint id is kept when editing. Shape accepts only rectangle or
            // rounded rectangle, matched case-insensitively and stored in their canonical form;
            // any other outline maps to DefaultShape, while Outline keeps the raw string.
            return new ComponentDefinition
            {
                Id = editingFootprintId ?? DashboardResources.NewComponentId(),
                Name = name,
                Shape = hasCustomSvg ? DashboardResources.ShapeCustomSvg() : (string.Equals(outline, DashboardResources.ShapeRectangle(), StringComparison.OrdinalIgnoreCase) ? DashboardResources.ShapeRectangle() : string.Equals(outline, DashboardResources.ShapeRoundedRect(), StringComparison.OrdinalIgnoreCase) ? DashboardResources.ShapeRoundedRect() : DashboardResources.DefaultShape()),
                Outline = hasCustomSvg ? DashboardResources.ShapeCustomSvg() : outline,
                Size = new Size(width, height),
                ShortName = BuildShortName(name),
                ShowInLibrary = true,
                Pins = pins,
                Category = category,
                Symbol = new SymbolDefinition
                {
                    Shapes = drawingShapes
                }
            };
        }

        /// <summary>
        /// The origin is the X and Y of the last body shape. Without a body but with pins, it is
        /// the centre of the bounding box that the handlers report. Otherwise nothing moves.
        /// Returns a new list, and moved shapes are copies made with "with". For example, a body at
        /// (5,-3) and a pin at (7,-3) become (0,0) and (2,0).
        /// </summary>
        private List<ComponentEditorShape> NormalizeShapesToCenter(IReadOnlyList<ComponentEditorShape> shapes)
        {
            var normalized = shapes.ToList();
            var referenceBody = normalized.LastOrDefault(IsBodyShape);
            var hasPins = normalized.Any(IsPinShape);
            
            float cx = 0f, cy = 0f;

            if (referenceBody is not null)
            {
                cx = referenceBody.X;
                cy = referenceBody.Y;
            }
            else if (hasPins)
            {
                // The bounds start inverted, so the first reported point sets them. If no handler
                // widens them, or the box is flat in either axis, the check below leaves the
                // centre at 0,0.
                float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
                foreach (var sh in normalized)
                {
                    _shapeRegistry.GetHandler(sh.Kind).AutoCenterBounds(sh, _geometryService, ref minX, ref maxX, ref minY, ref maxY);
                }
                if (minX < maxX && minY < maxY)
                {
                    cx = (minX + maxX) / 2f;
                    cy = (minY + maxY) / 2f;
                }
            }
            
            // Offsets of 0.001 or less on both axes are treated as already centred, and no copies
            // are made.
            if (Math.Abs(cx) > 0.001f || Math.Abs(cy) > 0.001f)
            {
                for (var i = 0; i < normalized.Count; i++)
                {
                    var sh = normalized[i];
                    normalized[i] = sh with { X = sh.X - cx, Y = sh.Y - cy };
                }
            }

            return normalized;
        }

        /// <summary>
        /// The index passed to CreatePin is the shape's position in the whole list, non-pin shapes
        /// included. Handlers that return null add no pin, and an empty result comes back as
        /// Array.Empty.
        /// </summary>
        private IReadOnlyList<Pin> ConvertShapesToPins(
            IReadOnlyList<ComponentEditorShape> shapes,
            double holeDiameter,
            double fallbackHoleDiameter,
            IReadOnlyList<Pin>? hiddenPins)
        {
            var pins = shapes
                .Select((sh, i) => _shapeRegistry.GetHandler(sh.Kind).CreatePin(sh, i, fallbackHoleDiameter))
                .Where(p => p != null)
                .Select(p => p!)
                .ToArray();
            
            return pins.Length != 0 ? pins : Array.Empty<Pin>();
        }

        /// <summary>
        /// Shapes are built in a fixed order: outline body shapes, then one shape per saved pin,
        /// then the saved drawing shapes. Width and height are clamped to at least 1, the reported
        /// hole diameter is fixed at 1.0, and every saved pin is also passed through as a hidden
        /// SMD pin.
        /// </summary>
        public ComponentEditorLoadResult LoadFromDefinition(ComponentDefinition definition)
        {
            var id = definition.Id;
            var name = definition.Name;
            var drawingOutline = string.IsNullOrWhiteSpace(definition.Outline) ? definition.Shape : definition.Outline;
            var holeDiameter = 1.0;

            var width = Math.Max(1, definition.Size.Width);
            var height = Math.Max(1, definition.Size.Height);
            var hiddenSmdPins = definition.Pins.ToArray();
            var shapes = new List<ComponentEditorShape>();

            AddOutlineShapesFromDefinition(definition, width, height, shapes);

            const float defaultHoleDiameter = 0.8f;
            foreach (var pin in definition.Pins)
            {
                // A pin whose HoleDiameter is null, zero or negative becomes an SMD pad. Its width
                // is PadWidth, else PadDiameter, else 1.6. Its height is PadHeight, else half of
                // PadDiameter but at least 0.8, else 0.8. For example, PadDiameter 2 with no width
                // or height gives a 2 by 1 pad.
                if (pin.HoleDiameter is not > 0)
                {
                    var padW = (float)(pin.PadWidth > 0 ? pin.PadWidth : pin.PadDiameter > 0 ? pin.PadDiameter : 1.6);
                    var padH = (float)(pin.PadHeight > 0 ? pin.PadHeight : pin.PadDiameter > 0 ? Math.Max(0.8, pin.PadDiameter * 0.5) : 0.8);
                    var padColor = !string.IsNullOrWhiteSpace(pin.Color) ? pin.Color : DashboardResources.DefaultPinPadColor();
                    shapes.Add(ComponentEditorShape.SmdPad(pin.LocalPos.X, pin.LocalPos.Y, padW, padH, pin.Name, pin.Rotation, padColor, 0f) with { PadShape = pin.Shape, PadCornerRadius = (float)pin.PadCornerRadius });
                    continue;
                }

                // The pad is PadDiameter when positive; otherwise it is twice the hole, with a
                // floor of 1.6. A hole of 1.0 gives 2.0, and a hole of 0.6 gives 1.6.
                var hole = (float)(pin.HoleDiameter > 0 ? pin.HoleDiameter.Value : defaultHoleDiameter);
                var pad = (float)(pin.PadDiameter > 0 ? pin.PadDiameter : Math.Max(hole * 2f, 1.6f));
                // For through-hole pins, the white and black presets (trimmed, case-insensitive)
                // are replaced by the default pad colour; SMD pads above keep any non-blank
                // colour.
                var color = !string.IsNullOrWhiteSpace(pin.Color)
                            && !string.Equals(pin.Color.Trim(), DashboardResources.PresetWhite(), StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(pin.Color.Trim(), DashboardResources.PresetBlack(), StringComparison.OrdinalIgnoreCase)
                    ? pin.Color
                    : DashboardResources.DefaultPinPadColor();
                shapes.Add(ComponentEditorShape.ThroughHolePin(pin.LocalPos.X, pin.LocalPos.Y, pad, pin.Name, pin.Rotation, color, 0.2f, hole) with { PadShape = pin.Shape, PadCornerRadius = (float)pin.PadCornerRadius });
            }

            var drawingShapes = definition.Symbol?.Shapes;
            if (drawingShapes is { Count: > 0 })
            {
                DrawingShape? previous = null;
                foreach (var ds in drawingShapes)
                {
                    // The chord saved right after the cut-circle body arc belongs to that body.
                    var isBodyChord = ds.Type == DrawingShapeType.Line && previous is { Type: DrawingShapeType.Arc } && Math.Abs(previous.SweepAngle - 300f) < 5f
                        && string.Equals(definition.EffectiveOutline, Domain.Constants.OutlineConstants.CanonicalKeys.CutCircle, StringComparison.OrdinalIgnoreCase);
                    // previous is updated even when the current shape is skipped, so each shape is
                    // always compared with the one saved directly before it. The arc test accepts
                    // sweeps within 5 degrees of 300.
                    previous = ds;
                    if (!isBodyChord)
                        AddDrawingShapeToEditorShapes(ds, definition.EffectiveOutline, name, shapes);
                }
            }

            // The next label continues from the last saved pin's name, so "P9" gives "P10"; a
            // footprint without pins starts at the default label.
            var lastPin = definition.Pins.LastOrDefault();
            var nextPinLabel = lastPin is null
                ? DashboardResources.DefaultPinLabel()
                : IncrementPinLabel(lastPin.Name);

            // Custom SVG mode is on when any handler produced a CustomSvgPath shape.
            var customSvgMode = shapes.Any(x => x.Kind == ComponentEditorShapeKind.CustomSvgPath);
            return new ComponentEditorLoadResult(
                id,
                name,
                drawingOutline,
                holeDiameter,
                width,
                height,
                shapes,
                hiddenSmdPins,
                nextPinLabel,
                customSvgMode);
        }

        /// <summary>
        /// The first Path drawing shape acts as the outline reference. Its handler supplies the
        /// centre, and its bounds replace the given width or height only when they have a positive
        /// extent on that axis. Its colour is used when not blank, else the white preset. Without
        /// such a path, the centre stays at 0,0 and the clamped definition size is used.
        /// </summary>
        private void AddOutlineShapesFromDefinition(
            ComponentDefinition definition,
            double defaultWidth,
            double defaultHeight,
            List<ComponentEditorShape> shapes)
        {
            var outline = definition.EffectiveOutline;
            var width = (float) defaultWidth;
            var height = (float) defaultHeight;
            var outlineDrawingShape = definition.Symbol?.Shapes.FirstOrDefault(x => x.Type == DrawingShapeType.Path);

            var color = !string.IsNullOrWhiteSpace(outlineDrawingShape?.Color)
                ? outlineDrawingShape.Color
                : DashboardResources.PresetWhite();

            float centerX = 0f, centerY = 0f;
            if (outlineDrawingShape is not null)
            {
                var handler = _drawingShapeRegistry.GetHandler(outlineDrawingShape.Type);
                var (cx, cy) = handler.GetCenter(outlineDrawingShape);
                centerX = cx;
                centerY = cy;

                var (minX, maxX, minY, maxY) = handler.GetBounds(outlineDrawingShape);
                if (maxX > minX) width = maxX - minX;
                if (maxY > minY) height = maxY - minY;
            }

            // The strategy is chosen by the definition's effective outline, not by the Shape
            // field.
            var strategy = _outlineRegistry.GetStrategy(outline);
            strategy.AddOutlineShapes(
                definition,
                centerX,
                centerY,
                width,
                height,
                color,
                shapes);
        }

        /// <summary>
        /// Passes the two outline strings through to the handler for the drawing shape's type, in
        /// this order.
        /// </summary>
        private void AddDrawingShapeToEditorShapes(
            DrawingShape ds,
            string drawingOutline,
            string editorOutline,
            List<ComponentEditorShape> shapes)
        {
            _drawingShapeRegistry.GetHandler(ds.Type).AddToEditorShapes(ds, drawingOutline, editorOutline, shapes);
        }

        /// <summary>
        /// Trailing digits are found by scanning from the end, and the number after them is one
        /// higher: "A12" gives "A13" and "P007" gives "P8". If the digits do not fit an int,
        /// parsing fails and the single-letter rule or the unchanged input applies. A single letter
        /// advances, with "Z" becoming "AA" and "z" becoming "aa". Anything else, such as "GND", is
        /// returned unchanged.
        /// </summary>
        public string IncrementPinLabel(string current)
        {
            if (string.IsNullOrWhiteSpace(current)) return DashboardResources.DefaultPinLabel();
            var start = -1;
            for (var i = current.Length - 1; i >= 0; i--)
            {
                if (!char.IsDigit(current[i])) break;
                start = i;
            }
            if (start != -1)
            {
                var prefix = current[..start];
                if (int.TryParse(current[start..], out var num)) return prefix + (num + 1);
            }
            if (current.Length == 1)
            {
                var c = current[0];
                if (c == 'A' || c == 'a') return c == 'A' ? "B" : "b";
                if (c >= 'A' && c <= 'Z') return c == 'Z' ? "AA" : ((char)(c + 1)).ToString();
                if (c >= 'a' && c <= 'z') return c == 'z' ? "aa" : ((char)(c + 1)).ToString();
            }
            return current;
        }

        /// <summary>
        /// The rules are checked in order and the first match wins. Each rule matches a resource
        /// keyword anywhere in the lower-cased name, or a name of at most four characters starting
        /// with the rule's letter. So "r1" gives Passives and "u12" gives ICs, and "led1" can fall
        /// to the inductor rule before the diode rule is reached.
        /// </summary>
        public ComponentCategory DetermineCategory(string name)
        {
            var lower = name.ToLowerInvariant();
            if (lower.Contains(DashboardResources.KeywordResistor()) || (lower.StartsWith('r') && lower.Length <= 4)) return ComponentCategory.Passives;
            if (lower.Contains(DashboardResources.KeywordCapacitor()) || (lower.StartsWith('c') && lower.Length <= 4)) return ComponentCategory.Passives;
            if (lower.Contains(DashboardResources.KeywordInductor()) || (lower.StartsWith('l') && lower.Length <= 4)) return ComponentCategory.Passives;
            if (lower.Contains(DashboardResources.KeywordDiode()) || lower.Contains(DashboardResources.KeywordLed()) || (lower.StartsWith('d') && lower.Length <= 4)) return ComponentCategory.Diodes;
            if (lower.Contains(DashboardResources.KeywordTransistor()) || (lower.StartsWith('q') && lower.Length <= 4)) return ComponentCategory.Transistors;
            if (lower.Contains(DashboardResources.KeywordIc())
                || lower.Contains(DashboardResources.KeywordSoic())
                || lower.Contains(DashboardResources.KeywordSop())
                || lower.Contains(DashboardResources.KeywordQfn())
                || (lower.StartsWith('u') && lower.Length <= 4)) return ComponentCategory.ICs;
            if (lower.Contains(DashboardResources.KeywordConnector()) || lower.Contains(DashboardResources.KeywordHeader()) || lower.Contains(DashboardResources.KeywordJack()) || (lower.StartsWith('j') && lower.Length <= 4)) return ComponentCategory.Connectors;
            return ComponentCategory.Other;
        }

        /// <summary>
        /// Takes the first letter after trimming, upper-cased invariantly, so "10k R" gives "K".
        /// char.IsLetter also accepts non-ASCII letters, and a name with no letter gets the default
        /// short name.
        /// </summary>
        public string BuildShortName(string name)
        {
            char firstAlphabetic = name.Trim().FirstOrDefault(char.IsLetter);
            return firstAlphabetic != default ? char.ToUpperInvariant(firstAlphabetic).ToString() : DashboardResources.DefaultShortName();
        }

        // Private Helpers for LINQ Lambdas
        private bool IsCirclePin(ComponentEditorShape sh) => _shapeRegistry.GetHandler(sh.Kind).IsPin && _shapeRegistry.GetHandler(sh.Kind).IsCircleOrHole;
        /// <summary>
        /// A shape whose handler reports a circle or hole but not a pin, used as the second source
        /// for the hole diameter.
        /// </summary>
        private bool IsCircleHole(ComponentEditorShape sh) => !_shapeRegistry.GetHandler(sh.Kind).IsPin && _shapeRegistry.GetHandler(sh.Kind).IsCircleOrHole;
        /// <summary>
        /// Body shapes decide the origin in NormalizeShapesToCenter, and the last one found wins.
        /// </summary>
        private bool IsBodyShape(ComponentEditorShape sh) => _shapeRegistry.GetHandler(sh.Kind).IsBody;
        private bool IsPinShape(ComponentEditorShape sh) => _shapeRegistry.GetHandler(sh.Kind).IsPin;
    }
}
