/*
 * Holds the editor's observable state, its commands and its selection logic. The constructor wires
 * each command to a method of the class and seeds the canvas with a default rectangle body.
 * SelectedShape and SelectedShapes are kept consistent by OnSelectedShapeChanged,
 * SetMultiSelection and UpdateSelectedShape, which copy the primary shape's values into the
 * inspector fields while _isSoftwareSelectingShapes tells the inspector handlers not to write
 * back. Static helpers compute rotated bounds and box selection for the canvas, validate hex
 * colors and snap to the 2.54 grid. The SVG import and clear commands swap the body for a custom
 * path and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using SkiaSharp;

namespace ZenteVia.MAUI.ViewModels;

public partial class ComponentEditorViewModel : ObservableObject
{
    private readonly IFootprintFactory _footprintFactory;
    private readonly MainViewModel _mainViewModel;
    /// <summary>
    /// Raised while a typed X or Y value is being applied, so selection refresh code leaves the
    /// position text boxes as the user typed them.
    /// </summary>
    private bool _isUpdatingSelectedShapePosition;
    /// <summary>
    /// Raised while code writes into Shapes, SelectedShapes or the inspector fields. The inspector
    /// change handlers return early while it is set, so a programmatic sync is not written back
    /// into the shapes.
    /// </summary>
    private bool _isSoftwareSelectingShapes;
    /// <summary>
    /// Null for a new component. LoadFromDefinition sets it, and it is both the id Save stores and
    /// the entry skipped by the duplicate-name check.
    /// </summary>
    private string? _componentId;

    /// <summary>
    /// Stores the result in IsComponentNameValid and ComponentNameError and notifies SaveCommand on
    /// every path, since CanSave reads the flag. Before the first edit or save attempt an empty
    /// name passes silently unless force is set, while a whitespace-only name is already reported.
    /// </summary>
    public bool ValidateComponentName(string name, bool force = false)
    {
        if (!force && !_hasAttemptedSave && !_hasHadFirstInteraction && string.IsNullOrEmpty(name))
        {
            IsComponentNameValid = true;
            ComponentNameError = null;
            (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();
            return true;
        }
        if (string.IsNullOrWhiteSpace(name))
        {
            IsComponentNameValid = false;
            ComponentNameError = "⚠ Component name cannot be empty.";
            (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();
            return false;
        }

        // Duplicates are found case-insensitively against the trimmed name, skipping the entry
        // with this component's own id. Typing "led " conflicts with a stored "LED" unless that
        // entry is the one being edited.
        var trimmed = name.Trim();
        var existing = _footprintFactory.GetAll().Any(c =>
            c.Name.Equals(trimmed, StringComparison.OrdinalIgnoreCase)
            && c.Id != _componentId);

        if (existing)
        {
            IsComponentNameValid = false;
            ComponentNameError = $"⚠ \"{trimmed}\" is already used on the Canvas. Unique names are required for recognition.";
            (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();
            return false;
        }

        IsComponentNameValid = true;
        ComponentNameError = null;
        (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();
        return true;
    }

    /// <summary>
    /// Matches exactly six hex digits with no leading '#': "ccCC00" matches, while "#CCCCCC" and
    /// "CCC" do not.
    /// </summary>
    private static readonly Regex _hexColorRegex = new(@"^[0-9A-Fa-f]{6}$", RegexOptions.Compiled);

    /// <summary>
    /// Computed from Shapes on every read, so it raises no change notification of its own.
    /// </summary>
    public bool HasCustomOutline => Shapes.Any(s => s.Kind == ComponentEditorShapeKind.CustomSvgPath);

    public ObservableCollection<string> PinMountTypeOptions => _pinMountTypeOptions;

    /// <summary>
    /// Replaces the selection with the given shapes and makes the first one primary. The flag keeps
    /// the inspector setters below from writing their values back into shapes, and the position
    /// text is left alone while a typed position is being applied.
    /// </summary>
    public void SetMultiSelection(IEnumerable<ComponentEditorShape> shapes)
    {
        _isSoftwareSelectingShapes = true;
        try
        {
        SelectedShapes.Clear();
        foreach (var shape in shapes)
        {
            SelectedShapes.Add(shape);
        }
        SelectedShape = SelectedShapes.FirstOrDefault();
        HasSelectedShape = SelectedShapes.Count > 0;
        SelectedShapeInfo = SelectedShapes.Count > 1
            ? $"{SelectedShapes.Count} shapes selected"
            : SelectedShapes.Count == 1 ? SelectedShapes[0].FullDisplayName : "Empty selection";
        
        // Sync attributes
        var s = SelectedShape;
        if (!_isUpdatingSelectedShapePosition)
        {
            SelectedShapeX = s?.X.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? "0";
            SelectedShapeY = s?.Y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? "0";
        }
        SelectedShapeLabel = s?.Label ?? string.Empty;
        SelectedShapeRotation = s?.Rotation ?? 0f;
        // A missing color is shown as the default, and the validity flag follows the color shown.
        var color = !string.IsNullOrWhiteSpace(s?.Color) ? s!.Color! : DefaultColor;
        SelectedShapeColor = color;
        var colorValid = IsValidHexColor(color);
        IsSelectedShapeColorValid = colorValid;
        SelectedShapeColorError = colorValid ? null : "Hex color must be exactly 6 digits (e.g. CCCCCC).";
        SelectedShapeStrokeWidth = s != null && s.StrokeWidth > 0 ? s.StrokeWidth : 2f;
        IsSelectedShapeCircleOrHole = s?.Kind == ComponentEditorShapeKind.BodyCircle || 
                                      s?.Kind == ComponentEditorShapeKind.BodyCutCircle || 
                                      s?.Kind == ComponentEditorShapeKind.ThroughHolePin;
        IsSelectedShapePin = s?.Kind == ComponentEditorShapeKind.ThroughHolePin || 
                             s?.Kind == ComponentEditorShapeKind.SmdPad;
        SelectedShapeMountType = s?.Kind == ComponentEditorShapeKind.SmdPad ? OptionSMD : OptionTH;
        SelectedShapeHoleDiameter = s != null && s.HoleDiameter > 0 ? s.HoleDiameter : 1d;
        SelectedShapeWidth = s?.Width ?? 0f;
        SelectedShapeHeight = s?.Height ?? 0f;
        IsSelectedShapeResizable = s != null && (s.Kind == ComponentEditorShapeKind.BodyRect ||
                                               s.Kind == ComponentEditorShapeKind.SmdPad ||
                                               s.Kind == ComponentEditorShapeKind.Curve ||
                                               s.Kind == ComponentEditorShapeKind.IcNotch);
        CanEditLabel = s?.Kind == ComponentEditorShapeKind.SmdPad || 
                       s?.Kind == ComponentEditorShapeKind.ThroughHolePin || 
                       s?.Kind == ComponentEditorShapeKind.NamePlaceholder;
        }
        finally
        {
            _isSoftwareSelectingShapes = false;
        }
    }

    /// <summary>
    /// Handles primary-selection changes made from outside; nested calls made by selection code
    /// return at once.
    /// </summary>
    partial void OnSelectedShapeChanged(ComponentEditorShape? value)
    {
        if (_isSoftwareSelectingShapes)
            return;

        _isSoftwareSelectingShapes = true;
        try
        {
            // A new primary that is not already the only selected shape replaces the whole
            // selection. Setting null clears the selection only when at most one shape was
            // selected, so with three selected and the primary cleared, all three stay selected
            // and HasSelectedShape stays true.
            if (value != null && (SelectedShapes.Count != 1 || SelectedShapes[0] != value))
            {
                SelectedShapes.Clear();
                SelectedShapes.Add(value);
            }
            else if (value == null && SelectedShapes.Count <= 1)
            {
                SelectedShapes.Clear();
            }

            HasSelectedShape = value != null || SelectedShapes.Count > 0;

            if (!_isUpdatingSelectedShapePosition)
            {
                SelectedShapeX = value?.X.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? "0";
                SelectedShapeY = value?.Y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) ?? "0";
            }
            SelectedShapeLabel = value?.Label ?? string.Empty;
            SelectedShapeRotation = value?.Rotation ?? 0f;
            var color = !string.IsNullOrWhiteSpace(value?.Color) ? value!.Color! : DefaultColor;
            SelectedShapeColor = color;
            var colorValid = IsValidHexColor(color);
            IsSelectedShapeColorValid = colorValid;
            SelectedShapeColorError = colorValid ? null : "Hex color must be exactly 6 digits (e.g. CCCCCC).";
            (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();
            SelectedShapeStrokeWidth = value != null && value.StrokeWidth > 0 ? value.StrokeWidth : 2f;
            IsSelectedShapeCircleOrHole = value?.Kind == ComponentEditorShapeKind.BodyCircle ||
                                          value?.Kind == ComponentEditorShapeKind.BodyCutCircle ||
                                          value?.Kind == ComponentEditorShapeKind.ThroughHolePin;
            IsSelectedShapePin = value?.Kind == ComponentEditorShapeKind.ThroughHolePin ||
                                 value?.Kind == ComponentEditorShapeKind.SmdPad;
            SelectedShapeMountType = value?.Kind == ComponentEditorShapeKind.SmdPad ? OptionSMD : OptionTH;
            SelectedShapeHoleDiameter = value != null && value.HoleDiameter > 0 ? value.HoleDiameter : 1d;
            SelectedShapeWidth = value?.Width ?? 0f;
            SelectedShapeHeight = value?.Height ?? 0f;
            IsSelectedShapeResizable = value != null && (value.Kind == ComponentEditorShapeKind.BodyRect ||
                                                         value.Kind == ComponentEditorShapeKind.SmdPad ||
                                                         value.Kind == ComponentEditorShapeKind.Curve ||
                                                         value.Kind == ComponentEditorShapeKind.IcNotch);
            SelectedShapeInfo = SelectedShapes.Count > 1
                ? $"{SelectedShapes.Count} shapes selected"
                : value?.FullDisplayName ?? "Empty selection";
            CanEditLabel = value?.Kind == ComponentEditorShapeKind.SmdPad ||
                           value?.Kind == ComponentEditorShapeKind.ThroughHolePin ||
                           value?.Kind == ComponentEditorShapeKind.NamePlaceholder;
        }
        finally
        {
            _isSoftwareSelectingShapes = false;
        }
    }
    

    // --- Attribute Helper Methods ---

    private static bool TryParseSelectedShapePosition(string value, out float result)
    {
        // Commas become dots before an invariant-culture parse, so "12,5" reads as 12.5, while
        // "1,234.5" becomes "1.234.5" and fails.
        result = 0f;
        if (string.IsNullOrWhiteSpace(value))
            return false;
        var safe = value.Trim().Replace(',', '.');
        return float.TryParse(safe, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out result);
    }

    // --- Implementations ---

    private void UpdateSelectedShape(ComponentEditorShape updatedShape)
    {
        // The shape is found by value in Shapes; if it is not there, including when nothing is
        // selected, nothing changes. Shapes and SelectedShapes are updated before SelectedShape,
        // so with one shape selected OnSelectedShapeChanged finds the new value already selected
        // and does not rebuild the selection.
        var idx = Shapes.IndexOf(SelectedShape!);
        if (idx >= 0)
        {
            Shapes[idx] = updatedShape;
            // Also update it in the multiple selection if it exists
            var multiIdx = SelectedShapes.IndexOf(SelectedShape);
            if (multiIdx >= 0)
            {
                SelectedShapes[multiIdx] = updatedShape;
            }
            SelectedShape = updatedShape;
            SelectedShapeInfo = SelectedShapes.Count > 1
                ? $"{SelectedShapes.Count} shapes selected"
                : updatedShape.FullDisplayName;
            OnPropertyChanged(nameof(Shapes));
        }
    }

    /// <summary>
    /// Event raised when the editor ViewModel requests window closure.
    /// </summary>
    public event Action? CloseRequested;

    // --- Component Definition Inputs ---
    [ObservablePropertyAttribute]
    private string _componentName = string.Empty;

    /// <summary>
    /// The first edit marks the name as touched, so from then on an empty name is reported as an
    /// error.
    /// </summary>
    partial void OnComponentNameChanged(string value)
    {
        _hasHadFirstInteraction = true;
        ValidateComponentName(value);
    }
    
    [ObservablePropertyAttribute]
    private bool _isComponentNameValid = true;

    [ObservablePropertyAttribute]
    private string? _componentNameError;

    /// <summary>
    /// These two flags gate the silent pass for an empty name in ValidateComponentName. Save sets
    /// the first, any name edit sets the second, and LoadFromDefinition clears both.
    /// </summary>
    private bool _hasAttemptedSave = false;
    private bool _hasHadFirstInteraction = false;

    [ObservablePropertyAttribute]
    private string _outline = OutlineModel.Rectangle;

    /// <summary>
    /// Manual choice that Save overwrites whenever pads or pins are on the canvas; placing a
    /// through-hole pin also sets it to TH.
    /// </summary>
    [ObservablePropertyAttribute]
    private MountType _mountType = MountType.TH;

    /// <summary>
    /// Component-wide fallback hole diameter for pins without their own, read by PlaceShape,
    /// DerivePins and Save and also set by the inspector's hole handler.
    /// </summary>
    [ObservablePropertyAttribute]
    private double _holeDiameter = 1.0;

    /// <summary>
    /// Width and height size the body that the constructor and ClearCanvas create; Save overwrites
    /// both from the last body shape.
    /// </summary>
    [ObservablePropertyAttribute]
    private double _width = 40;

    [ObservablePropertyAttribute]
    private double _height = 20;

    /// <summary>
    /// Empty means no tool is active, and PlaceShape then does nothing.
    /// </summary>
    [ObservablePropertyAttribute]
    private string _selectedTool = string.Empty;

    /// <summary>
    /// Label given to the next pad or pin placed; it advances after each placement.
    /// </summary>
    [ObservablePropertyAttribute]
    private string _pinLabel = "1";

    [ObservablePropertyAttribute]
    private ObservableCollection<ComponentEditorShape> _shapes = new();

    [ObservablePropertyAttribute]
    private string _statusMessage = "Select a drawing tool and draw the component outline.";

    // Properties of selected shape
    [ObservablePropertyAttribute]
    private ComponentEditorShape? _selectedShape;

    [ObservablePropertyAttribute]
    private ObservableCollection<ComponentEditorShape> _selectedShapes = new();

    [ObservablePropertyAttribute]
    private bool _hasSelectedShape;

    /// <summary>
    /// Kept as text so partial input such as "12," can sit in the box; OnSelectedShapeXChanged
    /// applies only values that parse.
    /// </summary>
    [ObservablePropertyAttribute]
    private string _selectedShapeX = "0";

    [ObservablePropertyAttribute]
    private string _selectedShapeY = "0";

    [ObservablePropertyAttribute]
    private string _selectedShapeLabel = string.Empty;

    [ObservablePropertyAttribute]
    private float _selectedShapeRotation;

    [ObservablePropertyAttribute]
    private string _selectedShapeColor = DefaultColor;

    [ObservablePropertyAttribute]
    private bool _isSelectedShapeColorValid = true;

    [ObservablePropertyAttribute]
    private string? _selectedShapeColorError;

    [ObservablePropertyAttribute]
    private float _selectedShapeStrokeWidth = 2f;

    [ObservablePropertyAttribute]
    private double _selectedShapeHoleDiameter = 1.0;

    [ObservablePropertyAttribute]
    private bool _isSelectedShapeCircleOrHole;

    [ObservablePropertyAttribute]
    private string _selectedShapeInfo = "Empty selection";

    [ObservablePropertyAttribute]
    private string _selectedShapeMountType = OptionTH;

    [ObservablePropertyAttribute]
    private bool _isSelectedShapePin;

    [ObservablePropertyAttribute]
    private bool _canEditLabel = false;

    [ObservablePropertyAttribute]
    private double _selectedShapeWidth;

    [ObservablePropertyAttribute]
    private double _selectedShapeHeight;

    /// <summary>
    /// <c>true</c> when the selected shape can be resized by dragging the bounding box handles.
    /// Only rectangular bodies, SMD pads, curves and IC notches can be resized.
    /// </summary>
    [ObservablePropertyAttribute]
    private bool _isSelectedShapeResizable;
    // Dropdown options
    private readonly ObservableCollection<string> _pinMountTypeOptions = new()
    {
        OptionTH,
        OptionSMD
    };

    public ComponentEditorViewModel(IFootprintFactory footprintFactory, MainViewModel mainViewModel)
    {
        _footprintFactory = footprintFactory;
        _mainViewModel = mainViewModel;

        // Initialize commands
        SaveCommand = new RelayCommand(Save, CanSave);
        CancelCommand = new RelayCommand(Cancel);
        SelectToolCommand = new RelayCommand<string>(SelectTool);
        ClearCanvasCommand = new RelayCommand(ClearCanvas);
        UndoLastCommand = new RelayCommand(UndoLast);
        DeleteSelectedShapeCommand = new RelayCommand(DeleteSelectedShape);
        // The rotate command accepts a double or float parameter; anything else, including a
        // string, rotates by 90°.
        RotateSelectedShapeCommand = new RelayCommand<object?>(rot => {
            double val = 90.0;
            if (rot is double d) val = d;
            else if (rot is float f) val = f;
            RotateSelectedShape(val);
        });
        SetSelectedColorCommand = new RelayCommand<string>(SetSelectedColor);
        UploadOutlineSvgCommand = new AsyncRelayCommand(UploadOutlineSvgAsync);
        ClearOutlineSvgCommand = new RelayCommand(ClearOutlineSvg);

        // Initialize default property collections
        Shapes.Add(ComponentEditorShape.BodyRect(0, 0, (float)Width, (float)Height, rotation:0, color:DefaultColor, 2f));
    }

    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand SelectToolCommand { get; }
    public ICommand ClearCanvasCommand { get; }
    public ICommand UndoLastCommand { get; }
    public ICommand DeleteSelectedShapeCommand { get; }
    public ICommand RotateSelectedShapeCommand { get; }
    public ICommand SetSelectedColorCommand { get; }
    public ICommand UploadOutlineSvgCommand { get; }
    public ICommand ClearOutlineSvgCommand { get; }

    /// <summary>
    /// Computes the bounding box of a shape in screen coordinates, considering rotation and shape kind.
    /// Used for AutoCAD-style manual bounding box selection crossing (drag left-to-right) vs inclusion (right-to-left).
    /// </summary>
    public static SKRect GetShapeBounds(ComponentEditorShape shape)
    {
        float left, right, top, bottom;

        // Lines use their endpoint box and placeholders a fixed 20×8 box. Other kinds use their
        // size with a floor of 2, so a zero-size shape still has a 2×2 hit area.
        if (shape.Kind == ComponentEditorShapeKind.Line)
        {
            left = Math.Min(shape.X, shape.LineEndX);
            right = Math.Max(shape.X, shape.LineEndX);
            top = Math.Min(shape.Y, shape.LineEndY);
            bottom = Math.Max(shape.Y, shape.LineEndY);
        }
        else if (shape.Kind == ComponentEditorShapeKind.NamePlaceholder)
        {
            // Approximation for text bounds: text is drawn centered at shape.X/shape.Y
            // with a fixed size offset. We use a 20x8 bounding box around the origin
            // to match the default LabelFontSize of 8.
            float hw = 10f;
            float hh = 4f;
            left = shape.X - hw;
            right = shape.X + hw;
            top = shape.Y - hh;
            bottom = shape.Y + hh;
        }
        else
        {
            float halfW = Math.Max(shape.Width, 2f) / 2f;
            float halfH = Math.Max(shape.Height, 2f) / 2f;
            left = shape.X - halfW;
            right = shape.X + halfW;
            top = shape.Y - halfH;
            bottom = shape.Y + halfH;
        }

        if (shape.Rotation == 0)
        {
            return new SKRect(left, top, right, bottom);
        }

        // Rotate the four corners around the shape center
        var cx = (left + right) / 2f;
        var cy = (top + bottom) / 2f;
        // Rotating the four corners and taking their extremes gives the axis-aligned box of the
        // rotated shape, so a 40×20 shape at 90° becomes 20×40 around the same center. For lines
        // the rotation turns around the midpoint of the endpoints.
        var angleRad = shape.Rotation * (MathF.PI / 180f);
        var cos = MathF.Cos(angleRad);
        var sin = MathF.Sin(angleRad);

        // Rotate each corner around the center using local parameters
        var p1 = RotatePoint(left, top);
        var p2 = RotatePoint(right, top);
        var p3 = RotatePoint(right, bottom);
        var p4 = RotatePoint(left, bottom);

        var newLeft = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
        var newRight = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
        var newTop = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
        var newBottom = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));

        return new SKRect(newLeft, newTop, newRight, newBottom);

        SKPoint RotatePoint(float x, float y)
        {
            var dx = x - cx;
            var dy = y - cy;
            return new SKPoint(cx + (dx * cos - dy * sin), cy + (dx * sin + dy * cos));
        }
    }

    /// <summary>
    /// Determines whether a shape is selected based on its screen bounds relative to the manual bounding box.
    /// Left-to-right drag: requires the shape bounds to be fully inside (AutoCAD Window selection).
    /// Right-to-left drag: selects if shape bounds intersect the selection box (AutoCAD Crossing selection).
    /// </summary>
    public static bool IsShapeSelectedByBox(ComponentEditorShape shape, SKRect box, bool requireFullContainment = false)
    {
        // Box edges are normalized so a box dragged in any direction works; both tests count
        // touching edges as inside.
        var bounds = GetShapeBounds(shape);

        // Normalize box just to be safe
        var normLeft = Math.Min(box.Left, box.Right);
        var normRight = Math.Max(box.Left, box.Right);
        var normTop = Math.Min(box.Top, box.Bottom);
        var normBottom = Math.Max(box.Top, box.Bottom);

        if (requireFullContainment)
        {
            return normLeft <= bounds.Left && normRight >= bounds.Right &&
                   normTop <= bounds.Top && normBottom >= bounds.Bottom;
        }
        else
        {
            // Check for intersection
            return !(normRight < bounds.Left || normLeft > bounds.Right ||
                     normBottom < bounds.Top || normTop > bounds.Bottom);
        }
    }

    /// <summary>
    /// Determines prioritized selection from a list of shapes based on manual bounding box.
    /// Non-body shapes (pads, pins, lines, text, outlines) that are hit come first, followed by fully
    /// contained body shapes. Body shapes that are only crossed by the box are included only when
    /// nothing else was hit.
    /// </summary>
    public static List<ComponentEditorShape> FindShapesInBox(IEnumerable<ComponentEditorShape> shapes, SKRect box)
    {
        // A box dragged around one pin inside a large body hits the pin and only crosses the body,
        // so just the pin is selected. A box drawn in an empty area inside the body hits nothing
        // else, and the crossed body is selected.
        var allShapes = shapes.ToList();
        var result = new List<ComponentEditorShape>();
        var bodyFullyContained = new List<ComponentEditorShape>();
        var bodyIntersecting = new List<ComponentEditorShape>();

        foreach (var shape in allShapes)
        {
            var isBody = shape.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle;

            if (IsShapeSelectedByBox(shape, box, requireFullContainment: true))
            {
                if (isBody) bodyFullyContained.Add(shape);
                else result.Add(shape);
            }
            else if (IsShapeSelectedByBox(shape, box, requireFullContainment: false))
            {
                if (isBody) bodyIntersecting.Add(shape);
                else result.Add(shape);
            }
        }

        if (result.Count > 0)
        {
            result.AddRange(bodyFullyContained);
        }
        else
        {
            result.AddRange(bodyFullyContained);
            result.AddRange(bodyIntersecting);
        }

        return result;
    }

    /// <summary>
    /// Infers the canvas width/height and outline type from the last body shape.
    /// </summary>
    private void UpdateComponentDimensionsFromShapes()
    {
        // The floor of 1 keeps zero-size bodies from producing zero dimensions; the outline string
        // follows the body kind.
        var body = Shapes.LastOrDefault(s => s.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle);
        if (body == null)
            return;

        Width = Math.Max(1f, body.Width);
        Height = Math.Max(1f, body.Height);
        Outline = body.Kind == ComponentEditorShapeKind.BodyCircle ? OutlineModel.Circle
                : body.Kind == ComponentEditorShapeKind.BodyCutCircle ? OutlineModel.CutCircle
                : OutlineModel.Rectangle;
    }

    /// <summary>
    /// Returns <c>true</c> if <paramref name="color"/> is a valid 6-digit hex string.
    /// </summary>
    public static bool IsValidHexColor(string? color)
    {
        // Surrounding whitespace is trimmed, so " CCCCCC " is valid. After the regex passes,
        // SkiaSharp parses the value with a '#' prefix added.
        if (string.IsNullOrWhiteSpace(color)) return false;

        var trimmed = color.Trim();
        if (!_hexColorRegex.IsMatch(trimmed)) return false;

        return SKColor.TryParse(trimmed.StartsWith('#') ? trimmed : '#' + trimmed, out _);
    }

    /// <summary>
    /// Snaps a world-space point to the nearest 2.54 mm grid intersection (PCB pitch),
    /// implementing the snap-to-grid behavior required by the component editor.
    /// </summary>
    private static Vector2 SnapToGrid(Vector2 v)
    {
        // (3.9, -1.2) divides to about 1.54 and -0.47, which round to 2 and 0, so the point snaps
        // to (5.08, 0).
        const float gridSize = 2.54f;
        return new Vector2(
            (float)Math.Round(v.X / gridSize) * gridSize,
            (float)Math.Round(v.Y / gridSize) * gridSize);
    }

    /// <summary>
    /// The picker filters by extension on Windows and by MIME type on Android; a cancelled pick
    /// returns null and changes nothing.
    /// </summary>
    private async Task UploadOutlineSvgAsync()
    {
        try
        {
            var customFileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.WinUI, new[] { ".svg" } },
                { DevicePlatform.Android, new[] { "image/svg+xml", "text/xml", "application/xml" } }
            });

            var pickOptions = new PickOptions
            {
                PickerTitle = "Upload SVG Outline",
                FileTypes = customFileTypes
            };

            var result = await FilePicker.Default.PickAsync(pickOptions);
            if (result != null)
            {
                using var stream = await result.OpenReadAsync();
                using var reader = new StreamReader(stream);
                var svgContent = await reader.ReadToEndAsync();

                // Extract SVG path data "d" attribute using Regex
                var match = System.Text.RegularExpressions.Regex.Match(svgContent, @"<path[^>]*\sd=(['""])(.*?)\1");
                // Only the d attribute of the first path element matched is used, so a file with
                // several paths imports just that one.
                if (match.Success)
                {
                    string pathData = match.Groups[2].Value;

                    // A null parse result is reported as a failure, and the shape list changes
                    // only after parsing succeeds.
                    var path = SKPath.ParseSvgPathData(pathData);
                    if (path != null)
                    {
                        var bounds = path.Bounds;

                        // Replace the body outline and any existing custom SVG path shapes
                        foreach (var shape in Shapes.Where(s => s.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle or ComponentEditorShapeKind.CustomSvgPath).ToList())
                        {
                            Shapes.Remove(shape);
                        }

                        // Keep as CustomSvgPath kind (will be serialized as DrawingShapeType.SvgPath)
                        var newShape = ComponentEditorShape.CustomSvgPath(pathData, 0f, 0f, bounds.Width, bounds.Height, DefaultColor, 2f);
                        // The path is placed at (0,0) and sized to its bounds, and Width and
                        // Height follow those bounds. With a CustomSvgPath present,
                        // HasCustomOutline makes Save store Custom as both shape and outline.
                        Shapes.Add(newShape);
                        SelectedShape = newShape;

                        // Update component definition canvas dimensions to match the vector bounds
                        Width = bounds.Width;
                        Height = bounds.Height;
                        Outline = OutlineModel.Custom;
                        
                        // Trigger real-time Preview & Live Library card refresh
                        OnPropertyChanged(nameof(Shapes));
                        StatusMessage = $"SVG vector outline imported and scaled to {bounds.Width:0.##}x{bounds.Height:0.##} mm successfully.";
                    }
                    else
                    {
                        StatusMessage = "Failed to parse SVG path data.";
                    }
                }
                else
                {
                    StatusMessage = "No valid path element found in the selected SVG file.";
                }
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to load SVG: {ex.Message}";
        }
    }

    /// <summary>
    /// Removes every custom path and, if no body remains, inserts a default rectangle at the start
    /// of the list; the outline returns to Rectangle in either case.
    /// </summary>
    private void ClearOutlineSvg()
    {
        foreach (var shape in Shapes.Where(s => s.Kind == ComponentEditorShapeKind.CustomSvgPath).ToList())
        {
            Shapes.Remove(shape);
        }

        if (!Shapes.Any(s => s.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle))
        {
            Shapes.Insert(0, ComponentEditorShape.BodyRect(0, 0, (float)Width, (float)Height, rotation:0, color:DefaultColor, 2f));
        }

        Outline = OutlineModel.Rectangle;
        OnPropertyChanged(nameof(Shapes));
        StatusMessage = "Custom SVG outline removed.";
    }
}
