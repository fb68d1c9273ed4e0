/*
 * Drives the inspector panel by turning the main view model's SelectedIds into one of four
 * mutually exclusive modes: single component, single trace, bulk traces, or mixed multiple items.
 * It then loads the chosen record's fields into observable edit properties. Edits go back through
 * the generated property-change hooks into UpdateSelectedComponentProperties, HandleCanvasMove and
 * the trace updaters. These build a key-to-value dictionary and replace the immutable record at
 * its index in the main view model's Components or Traces. Each such replace raises collection
 * notifications that come back into RefreshSelection. Three guard flags shared by all these paths
 * stop loaded values from being written back, and keep the X/Y text boxes and the Vector2 position
 * from echoing into each other. The constructor must create the commands and subscribe to the main
 * view model before any selection change arrives.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.Registry;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.MAUI.ViewModels.Commands;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZenteVia.MAUI.ViewModels;

/// <summary>
/// Estado e lógica do painel Inspector.
/// Recebe referência ao MainViewModel para aceder a Components, Traces e comandos do canvas.
/// </summary>
public partial class InspectorViewModel : ObservableObject
{
   /// <summary>
   /// Owns the Components, Traces, AllPins and SelectedIds collections that this class reads and
   /// replaces items in; it is assigned once in the constructor.
   /// </summary>
   private readonly MainViewModel _mainVm;

   // Debounce: evita ciclo de update (Inspector → Model → notify → PropertyChanged → recarga → perde valores)
   private bool _isLoadingIntoInspector;
   /// <summary>
   /// Set only while ComponentName is being reverted after a duplicate-name rejection, so the Name
   /// hook's re-entry into UpdateSelectedComponentProperties returns at once instead of repeating
   /// the check.
   /// </summary>
   private bool _isValidatingName;
   /// <summary>
   /// Set while ComponentPosition and the ComponentPositionX/Y text write into each other; the X/Y
   /// hooks return while it is set, and the Position hook then skips reformatting the text, which
   /// stops the two from echoing back and forth.
   /// </summary>
   private bool _isUpdatingPositionFromInspector;

   #region Observable State

   /// <summary>
   /// The selection flags below are all recomputed together in RefreshSelection; HasSelection is
   /// true when any of the four mode flags is true.
   /// </summary>
   [ObservableProperty]
   private bool hasSelection;

   [ObservableProperty]
   private bool isSingleComponentSelected;

   [ObservableProperty]
   private bool isSingleTraceSelected;

   [ObservableProperty]
   private bool isBulkTracesSelected;

   [ObservableProperty]
   private bool isMultipleItemsSelected;

   /// <summary>
   /// A snapshot of an immutable record; every path that replaces the record in Components
   /// reassigns this field, so Id lookups through IsSameComponent keep finding the live item.
   /// </summary>
   [ObservableProperty]
   private PCBComponent? selectedComponent;

   [ObservableProperty]
   private Trace? selectedTrace;

   /// <summary>
   /// Rebuilt from scratch on each RefreshSelection, components first and then traces, in the order
   /// of the main collections.
   /// </summary>
   [ObservableProperty]
   private ObservableCollection<SelectionStackItem> selectionStack = new();

   [ObservableProperty]
   private string? hoveredItemId;

   /// <summary>
   /// Edit buffers for the selected component; except for the position text fields, each change
   /// hook pushes every buffer to the model at once through UpdateSelectedComponentProperties.
   /// </summary>
   [ObservableProperty]
   private string componentName = string.Empty;

   [ObservableProperty]
   private string componentValue = string.Empty;

   [ObservableProperty]
   private float componentRotation;

   [ObservableProperty]
   private bool componentLocked;

   [ObservableProperty]
   private bool isJunctionSelected;

   /// <summary>
   /// Kept as a lower-case string for the computed junction properties; it is parsed into the
   /// JunctionType enum, ignoring case, only when written back.
   /// </summary>
   [ObservableProperty]
   private string componentJunctionType = TraceJunction.Smooth;

   /// <summary>
   /// Text forms of ComponentPosition, formatted with Formats.Decimal2 in invariant culture; typed
   /// input may use a comma as the decimal separator.
   /// </summary>
   [ObservableProperty]
   private string componentPositionX = Formats.Decimal2;

   [ObservableProperty]
   private string componentPositionY = Formats.Decimal2;

   /// <summary>
   /// Changing this moves the component on the canvas through HandleCanvasMove, unless a load into
   /// the inspector is in progress.
   /// </summary>
   [ObservableProperty]
   private Vector2 componentPosition;

   [ObservableProperty]
   private float componentWidth;

   [ObservableProperty]
   private float componentHeight;

   [ObservableProperty]
   private string componentColor = ThemeColors.Cobre;

   /// <summary>
   /// Width and colour changes are written to the trace as soon as they change, through their
   /// hooks; the curve offsets below have no hook and reach the model only through UpdateTrace.
   /// </summary>
   [ObservableProperty]
   private float traceWidth = 6f;

   [ObservableProperty]
   private string traceColor = ThemeColors.TraceDefault;

   /// <summary>
   /// A null offset is passed on as an explicit null, which UpdateTraceInternal uses to clear the
   /// trace's stored offset.
   /// </summary>
   [ObservableProperty]
   private Vector2? traceC1Offset;

   [ObservableProperty]
   private Vector2? traceC2Offset;

   /// <summary>
   /// Display-only pin labels in the form "ComponentName.PinName", built by FormatParentedPin.
   /// </summary>
   [ObservableProperty]
   private string traceFromPin = string.Empty;

   [ObservableProperty]
   private string traceToPin = string.Empty;

   /// <summary>
   /// When true, width and colour edits spread to every trace that ExpandTraceNetwork reaches from
   /// the selected one.
   /// </summary>
   [ObservableProperty]
   private bool applyToAllSegments;

   /// <summary>
   /// Filled only in bulk mode; UpdateTraceInternal replaces its entries in place, so its positions
   /// keep tracking the updated records.
   /// </summary>
   [ObservableProperty]
   private ObservableCollection<Trace> selectedTraces = new();

   /// <summary>
   /// True only when every selected trace's width is within 0.1 of the first trace's width; see
   /// UpdateBulkEditControls.
   /// </summary>
   [ObservableProperty]
   private bool enableBulkWidthEdit;

   [ObservableProperty]
   private bool enableBulkColorEdit;

   /// <summary>
   /// The bulk width and colour have no change hooks, so they reach the traces only when
   /// ApplyBulkTraceWidth or ApplyBulkTraceColor runs.
   /// </summary>
   [ObservableProperty]
   private float bulkTraceWidth = 6f;

   [ObservableProperty]
   private string bulkTraceColor = ThemeColors.TraceDefault;

   #endregion

   /// <summary>
   /// Subscribing does not trigger a refresh, so the inspector stays at its defaults until the main
   /// view model raises its first selection or collection change.
   /// </summary>
   public InspectorViewModel(MainViewModel mainViewModel)
   {
      _mainVm = mainViewModel;

      InitializeCommands();
      SubscribeToMainVmEvents();
   }

   #region Commands

   // Inspector Action Commands
   public ICommand UpdateComponentCommand { get; private set; }
   /// <summary>
   /// Runs UpdateTrace, which together with ResetTraceOffsets is the only path that writes the
   /// curve offsets to the model.
   /// </summary>
   public ICommand UpdateTraceCommand { get; private set; }
   public ICommand DeleteSelectedCommand { get; private set; }
   public ICommand ClearSelectionCommand { get; private set; }
   public ICommand IsolateItemCommand { get; private set; }
   public ICommand RotateComponentCommand { get; private set; }
   public ICommand ToggleComponentLockCommand { get; private set; }
   public ICommand ResetTraceOffsetsCommand { get; private set; }
   public ICommand ApplyBulkTraceWidthCommand { get; private set; }
   public ICommand ApplyBulkTraceColorCommand { get; private set; }
   public ICommand DuplicateSelectedCommand { get; private set; }
   public ICommand ShowComponentLibraryCommand { get; private set; }
   public ICommand SelectTraceColorCommand { get; private set; }
   public ICommand SelectBulkTraceColorCommand { get; private set; }
   public ICommand SetJunctionTypeCommand { get; private set; }
   public ICommand CycleJunctionTypeCommand { get; private set; }
   public ICommand SelectComponentColorCommand { get; private set; }

   // Palette of colors available for individual components (classic EDA)
   public ObservableCollection<string> ComponentColorPalette { get; } = new()
   {
      ThemeColors.Cobre, ThemeColors.Verde, ThemeColors.Azul, ThemeColors.Laranja,
      ThemeColors.Roxo, ThemeColors.Preto, ThemeColors.Aco, ThemeColors.Rosa,
      ThemeColors.Ciano, ThemeColors.Amarelo,
   };

   /// <summary>
   /// RotateComponentCommand takes an object parameter, so a bound number or numeric string both
   /// work through TryParseFloat; the string commands ignore null or blank parameters.
   /// </summary>
   private void InitializeCommands()
   {
      UpdateComponentCommand = new RelayCommand(UpdateSelectedComponentProperties);
      UpdateTraceCommand = new RelayCommand(UpdateTrace);
      DeleteSelectedCommand = new RelayCommand(DeleteSelected);
      ClearSelectionCommand = new RelayCommand(ClearSelection);
      IsolateItemCommand = new RelayCommand<string>(IsolateItem);
      RotateComponentCommand = new RelayCommand<object>(RotateComponentToAngle);
      ToggleComponentLockCommand = new RelayCommand(ToggleComponentLock);
      ResetTraceOffsetsCommand = new RelayCommand(ResetTraceOffsets);
      ApplyBulkTraceWidthCommand = new RelayCommand(ApplyBulkTraceWidth);
      ApplyBulkTraceColorCommand = new RelayCommand(ApplyBulkTraceColor);
      DuplicateSelectedCommand = new RelayCommand(DuplicateSelected);
      ShowComponentLibraryCommand = new RelayCommand(ShowComponentLibrary);
      SelectTraceColorCommand = new RelayCommand<string>(SelectTraceColor);
      SelectBulkTraceColorCommand = new RelayCommand<string>(SelectBulkTraceColor);
      SetJunctionTypeCommand = new RelayCommand<string>(SetJunctionType);
      CycleJunctionTypeCommand = new RelayCommand(CycleJunctionType);
      SelectComponentColorCommand = new RelayCommand<string>(SelectComponentColor);
   }

   #endregion

   #region Event Subscriptions

   /// <summary>
   /// The handlers are attached once here and never detached by this class; Components is
   /// subscribed only if it is non-null at construction.
   /// </summary>
   private void SubscribeToMainVmEvents()
   {
      _mainVm.PropertyChanged += OnMainVmPropertyChanged;

      // Subscribe to collection changes for automatic inspector updates
      if (_mainVm.Components != null)
      {
         _mainVm.Components.CollectionChanged += OnComponentsCollectionChanged;
      }
   }

   /// <summary>
   /// This class's own writes such as Components[index] = updated also arrive here, so every
   /// inspector edit ends in a RefreshSelection that reloads the fields under the loading guard.
   /// </summary>
   private void OnComponentsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      // Durante drag, ignoramos mutações de Components (evita recarregar o Inspector a cada tick).
      if (_mainVm.CanvasViewModel?.IsDragging is true)
         return;

      RefreshSelection();
   }

   /// <summary>
   /// Only the three property names below are handled; every other main view model notification is
   /// ignored.
   /// </summary>
   private void OnMainVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
   {
      switch (e.PropertyName)
      {
         // Selection changed on the main VM: rebuild the inspector state
         case nameof(MainViewModel.SelectedIds):
            RefreshSelection();
            break;

         // Sync InspectorViewModel when main VM's HoveredCompId changes
         case nameof(MainViewModel.HoveredCompId):
            // Keeps the inspector tree's hover highlight in step with hovering on the canvas.
            HoveredItemId = _mainVm.HoveredCompId;
            break;

         // Drag state changed: pull the latest position/rotation of the selected component
         case nameof(MainViewModel.IsDragging):
            // Component collection changes are skipped while dragging, so this pull on each
            // drag-state change brings the final position and rotation into the fields.
            SyncSelectedComponentFromVM();
            break;
      }
   }

   #endregion

   #region Property Change Hooks

   partial void OnComponentNameChanged(string value) => UpdateSelectedComponentProperties();

   partial void OnComponentValueChanged(string value) => UpdateSelectedComponentProperties();

   /// <summary>
   /// Each of these hooks runs only when the generated setter sees a new value, so assigning an
   /// equal value writes nothing.
   /// </summary>
   partial void OnComponentRotationChanged(float value) => UpdateSelectedComponentProperties();

   partial void OnComponentLockedChanged(bool value) => UpdateSelectedComponentProperties();

   /// <summary>
   /// The computed junction properties read ComponentJunctionType, so they are notified here before
   /// the new type is written to the model.
   /// </summary>
   partial void OnComponentJunctionTypeChanged(string value)
   {
      OnPropertyChanged(nameof(IsSmoothJunction));
      OnPropertyChanged(nameof(IsLinearJunction));
      OnPropertyChanged(nameof(IsIndependentJunction));
      OnPropertyChanged(nameof(JunctionTypeDisplay));
      OnPropertyChanged(nameof(JunctionTypeDescription));
      UpdateSelectedComponentProperties();
   }

   /// <summary>
   /// Text that fails to parse leaves the position untouched and the box showing the typed text.
   /// For example "12,5" parses to 12.5 and gives the position (12.5, old Y).
   /// </summary>
   partial void OnComponentPositionXChanged(string value)
   {
      if (_isLoadingIntoInspector || _isUpdatingPositionFromInspector)
         return;

      if (TryParseFloatInvariant(value, out var x))
      {
         // While this flag is set, the Position hook keeps the typed text, so "12.50" is not
         // rewritten as the user types. It still calls HandleCanvasMove, because the loading flag
         // is false.
         _isUpdatingPositionFromInspector = true;
         try
         {
            ComponentPosition = new Vector2(x, ComponentPosition.Y);
         }
         finally
         {
            _isUpdatingPositionFromInspector = false;
         }
      }
   }

   partial void OnComponentPositionYChanged(string value)
   {
      if (_isLoadingIntoInspector || _isUpdatingPositionFromInspector)
         return;

      if (TryParseFloatInvariant(value, out var y))
      {
         _isUpdatingPositionFromInspector = true;
         try
         {
            ComponentPosition = new Vector2(ComponentPosition.X, y);
         }
         finally
         {
            _isUpdatingPositionFromInspector = false;
         }
      }
   }

   /// <summary>
   /// Does two jobs: it reformats the text boxes unless the change came from them, and it moves the
   /// component unless the change came from loading model values into the inspector.
   /// </summary>
   partial void OnComponentPositionChanged(Vector2 value)
   {
      if (!_isUpdatingPositionFromInspector)
      {
         _isUpdatingPositionFromInspector = true;
         try
         {
            ComponentPositionX = value.X.ToString(Formats.Decimal2, CultureInfo.InvariantCulture);
            // These writes raise the X/Y hooks, which return at once because the flag is set.
            ComponentPositionY = value.Y.ToString(Formats.Decimal2, CultureInfo.InvariantCulture);
         }
         finally
         {
            _isUpdatingPositionFromInspector = false;
         }
      }

      if (!_isLoadingIntoInspector)
      {
         HandleCanvasMove(value);
      }
   }

   partial void OnComponentWidthChanged(float value) => UpdateSelectedComponentProperties();

   partial void OnComponentHeightChanged(float value) => UpdateSelectedComponentProperties();

   partial void OnComponentColorChanged(string value) => UpdateSelectedComponentProperties();

   partial void OnTraceWidthChanged(float value) => UpdateTraceWidth();

   partial void OnTraceColorChanged(string value) => UpdateTraceColor();

   #endregion

   #region Selection & Synchronization Logic

   /// <summary>
   /// Callers must have checked that SelectedComponent is non-null; Ids are compared ignoring case.
   /// </summary>
   private bool IsSameComponent(PCBComponent component) =>
      string.Equals(component.Id, SelectedComponent!.Id, StringComparison.OrdinalIgnoreCase);

   /// <summary>
   /// Membership here follows whatever matching SelectedIds.Contains uses, while most other Id
   /// lookups in this class ignore case.
   /// </summary>
   private bool IsSelected(PCBComponent component) => _mainVm.SelectedIds.Contains(component.Id);

   private bool IsSelected(Trace trace) => _mainVm.SelectedIds.Contains(trace.Id);

   /// <summary>
   /// Acts only in single-component mode, and copies only the position and rotation, not the other
   /// fields.
   /// </summary>
   private void SyncSelectedComponentFromVM()
   {
      if (!IsSingleComponentSelected || SelectedComponent == null)
         return;

      // Returns quietly if the component has been removed from Components since it was selected.
      var freshComp = _mainVm.Components.FirstOrDefault(c => IsSameComponent(c));
      if (freshComp == null)
         return;

      // Guard: usa _isLoadingIntoInspector (flag compartilhado com UpdateComponent) para
      // impedir que ComponentPositionX/Y/Rotation dispare UpdateComponent -> MarkDirty -> volta-sync. 
      _isLoadingIntoInspector = true;
      try
      {
         // Done under the loading guard, so the Position and Rotation hooks neither move the
         // component nor write it back to the model.
         SelectedComponent = freshComp;
         ComponentPosition = freshComp.Position;
         ComponentPositionX = freshComp.Position.X.ToString(Formats.Decimal2, CultureInfo.InvariantCulture);
         ComponentPositionY = freshComp.Position.Y.ToString(Formats.Decimal2, CultureInfo.InvariantCulture);
         ComponentRotation = freshComp.Rotation;
      }
      finally
      {
         _isLoadingIntoInspector = false;
      }
   }

   private void RefreshSelection()
   {
      var selectedComponents = _mainVm.Components
         .Where(c => IsSelected(c))
         .ToList();

      var selectedTraces = _mainVm.Traces
         .Where(t => IsSelected(t))
         .ToList();

      HasSelection = selectedComponents.Any() || selectedTraces.Any();

      // Exclusive, mutually-exclusive modes. The inspector shows exactly one layout at a
      // time — or the bounding box for a 2+ mixed T/C selection (IsMultipleItemsSelected).
      IsSingleComponentSelected = selectedComponents.Count == 1 && selectedTraces.Count == 0;
      IsSingleTraceSelected = selectedTraces.Count == 1 && selectedComponents.Count == 0;
      IsBulkTracesSelected = selectedTraces.Count > 1 && selectedComponents.Count == 0;
      // Three traces set only IsBulkTracesSelected, while two traces plus one component set only
      // IsMultipleItemsSelected.
      IsMultipleItemsSelected = selectedComponents.Count + selectedTraces.Count > 1 && !IsBulkTracesSelected;

      // Update details based on single-selection state
      if (IsSingleComponentSelected)
      {
         // IsJunctionSelected is set before the fields load, because the computed junction
         // properties notified inside the load read it.
         SelectedComponent = selectedComponents.First();
         IsJunctionSelected = SelectedComponent.IsJunction();
         UpdateInspectorFromComponent(SelectedComponent);
      }
      else
      {
         // The edit buffers keep their last values; clearing SelectedComponent is what makes later
         // hooks return at their null check.
         SelectedComponent = null;
         IsJunctionSelected = false;
      }

      if (IsSingleTraceSelected)
      {
         // Assign SelectedTrace before loading the fields; the width/color hooks skip their writes
         // while the fields load.
         SelectedTrace = selectedTraces.First();
         UpdateInspectorFromTrace(SelectedTrace);
      }
      else
      {
         SelectedTrace = null;
      }

      // Bulk trace selection
      if (IsBulkTracesSelected)
      {
         // Cleared and refilled rather than reassigned, so bindings keep the same collection
         // instance.
         SelectedTraces.Clear();
         foreach (var trace in selectedTraces)
         {
            SelectedTraces.Add(trace);
         }
         UpdateBulkEditControls();
      }
      else
      {
         SelectedTraces.Clear();
      }

      UpdateSelectionStack(selectedComponents, selectedTraces);
   }

   /// <summary>
   /// Fills every component buffer under the loading guard, so none of the change hooks writes back
   /// to the model while values arrive.
   /// </summary>
   private void UpdateInspectorFromComponent(PCBComponent component)
   {
      // see head comment at _isLoadingIntoInspector
      _isLoadingIntoInspector = true;
      try
      {
         // The footprint definition is used only to supply a size when the component stores none.
         var definition = _mainVm.SidebarViewModel?.GetFootprint(component.FootprintId);

         ComponentName = component.Name;
         ComponentValue = component.Value ?? string.Empty;
         ComponentRotation = component.Rotation;
         ComponentLocked = component.Locked ?? false;
         // The enum name is lower-cased; a component without a junction type shows
         // TraceJunction.Smooth.
         ComponentJunctionType = component.JunctionType?.ToString().ToLower() ?? TraceJunction.Smooth;
         ComponentPosition = component.Position;
         // While the X/Y boxes are being typed into, they keep the text as typed.
         if (!_isUpdatingPositionFromInspector)
         {
            ComponentPositionX = component.Position.X.ToString(Formats.Decimal2, CultureInfo.InvariantCulture);
            ComponentPositionY = component.Position.Y.ToString(Formats.Decimal2, CultureInfo.InvariantCulture);
         }
         // A stored width of zero or less falls back to the footprint size, or to 40 when there is
         // no definition; height does the same with 20.
         ComponentWidth = component.Width > 0 ? component.Width : (float?)definition?.Size.Width ?? 40f;
         ComponentHeight = component.Height > 0 ? component.Height : (float?)definition?.Size.Height ?? 20f;
         // A blank stored colour shows ThemeColors.Cobre in the panel.
         ComponentColor = !string.IsNullOrWhiteSpace(component.Color) ? component.Color : ThemeColors.Cobre;
         IsJunctionSelected = component.IsJunction();

         // Notify dependent properties
         OnPropertyChanged(nameof(IsSmoothJunction));
         OnPropertyChanged(nameof(IsLinearJunction));
         OnPropertyChanged(nameof(IsIndependentJunction));
         OnPropertyChanged(nameof(JunctionTypeDisplay));
         OnPropertyChanged(nameof(JunctionTypeDescription));
      }
      finally
      {
         _isLoadingIntoInspector = false;
      }
   }

   /// <summary>
   /// The fields are filled under the loading guard, so the TraceWidth and TraceColor hooks do not
   /// write the loaded values back to any trace.
   /// </summary>
   private void UpdateInspectorFromTrace(Trace trace)
   {
      _isLoadingIntoInspector = true;
      try
      {
         TraceWidth = trace.Width;
         TraceColor = trace.Color;
         TraceC1Offset = trace.C1Offset;
         TraceC2Offset = trace.C2Offset;
         // Unknown pins show their raw Id, as decided by FormatParentedPin.
         TraceFromPin = FormatParentedPin(trace.FromPinId);
         TraceToPin = FormatParentedPin(trace.ToPinId);
      }
      finally
      {
         _isLoadingIntoInspector = false;
      }
   }

   /// <summary>
   /// Called only in bulk mode after SelectedTraces is filled; a disabled edit keeps the previous
   /// bulk value rather than resetting it.
   /// </summary>
   private void UpdateBulkEditControls()
   {
      if (!SelectedTraces.Any())
         return;

      // Check if all selected traces have the same width
      var firstWidth = SelectedTraces.First().Width;
      // With a tolerance of 0.1, widths 6 and 6.05 enable bulk editing, while 6 and 6.2 disable
      // it.
      EnableBulkWidthEdit = SelectedTraces.All(t => Math.Abs(t.Width - firstWidth) < 0.1f);
      if (EnableBulkWidthEdit)
      {
         BulkTraceWidth = firstWidth;
      }

      // Check if all selected traces have the same color
      var firstColor = SelectedTraces.First().Color;
      // Colours are compared as exact ordinal strings, so the same colour written in a different
      // letter case counts as different.
      EnableBulkColorEdit = SelectedTraces.All(t => t.Color == firstColor);
      if (EnableBulkColorEdit)
      {
         BulkTraceColor = firstColor;
      }
   }

   /// <summary>
   /// Updates the selection stack to show ungrouped individual items.
   /// </summary>
   private void UpdateSelectionStack(List<PCBComponent> selectedComponents, List<Trace> selectedTraces)
   {
      SelectionStack.Clear();

      // Add components
      foreach (var component in selectedComponents)
      {
         var definition = _mainVm.SidebarViewModel?.GetFootprint(component.FootprintId);
         var isJunction = component.IsJunction();
         string description;

         if (isJunction)
         {
            // Uses the enum name as it is, not lower-cased, and falls back to the Smooth display
            // name when no type is set.
            var type = component.JunctionType?.ToString() ?? JunctionTypeNames.Smooth;
            description = "Junção " + type;
         }
         else
         {
            description = definition?.Name ?? component.FootprintId;
         }

         SelectionStack.Add(new SelectionStackItem
         {
            Id = component.Id,
            Name = component.Name,
            Type = isJunction ? SelectionStackItemTypes.Junction : SelectionStackItemTypes.Component,
            Icon = GetComponentIcon(component.FootprintId),
            Description = description,
         });
      }

      // Add traces
      foreach (var trace in selectedTraces)
      {
         // Ids longer than 8 characters are cut to their first 8, and shorter Ids are shown whole.
         var shortId = trace.Id.Length > 8 ? trace.Id[..8] : trace.Id;
         SelectionStack.Add(new SelectionStackItem
         {
            Id = trace.Id,
            Name = "Trace " + shortId,
            Type = SelectionStackItemTypes.Trace,
            Icon = IconGlyphs.Trace,
            Description = $"{FormatParentedPin(trace.FromPinId)} ↔ {FormatParentedPin(trace.ToPinId)}",
         });
      }
   }

   /// <summary>
   /// Exact names are matched before the prefix rules, so an exact name such as "resistor_label"
   /// wins over any prefix; a null Id becomes an empty string and runs through the same switch.
   /// </summary>
   private static string GetComponentIcon(string? footprintId)
   {
      var lowerFootprint = footprintId?.ToLowerInvariant() ?? string.Empty;
      var icon = lowerFootprint switch
      {
         "inpad" or "injunction" => IconGlyphs.InputPad,
         "outpad" or "outjunction" => IconGlyphs.OutputPad,
         "resistor" => IconGlyphs.Resistor,
         "resistor_label" => IconGlyphs.ResistorLabel,
         "led" => IconGlyphs.LED,
         "diode" => IconGlyphs.Diode,
         "power" => IconGlyphs.Power,
         "junction" => IconGlyphs.Junction,
         _ when lowerFootprint.StartsWith(BuiltInFootprints.Diode) => IconGlyphs.Diode,
         _ when lowerFootprint.StartsWith(BuiltInFootprints.LED) => IconGlyphs.LED,
         _ when lowerFootprint.StartsWith(BuiltInFootprints.Resistor) => IconGlyphs.Resistor,
         _ => IconGlyphs.Pad,
      };
      return icon;
   }

   /// <summary>
   /// Returns a friendly display name for a footprint ID (e.g. "resistor" → "Resistência").
   /// Used by junction inspector to show the configured footprint name.
   /// </summary>
   public string GetFootprintName(string footprintId)
   {
      // Falls back to the raw footprint Id when no definition is found.
      var definition = _mainVm.SidebarViewModel.GetFootprint(footprintId);
      return definition?.Name ?? footprintId;
   }

   /// <summary>
   /// Formats a pin ID as "ComponentName.PinName" for display and edit purposes.
   /// </summary>
   private string FormatParentedPin(string pinId)
   {
      // Tries three outcomes in turn: an unknown pin returns its Id, a pin whose component is
      // missing returns just the pin name, and otherwise it returns, for example, "R1.1".
      var pin = _mainVm.AllPins.FirstOrDefault(p => string.Equals(p.Id, pinId, StringComparison.OrdinalIgnoreCase));
      if (pin == null)
         return pinId;

      var component = _mainVm.Components.FirstOrDefault(c => string.Equals(c.Id, pin.ComponentId, StringComparison.OrdinalIgnoreCase));
      if (component == null)
         return pin.Name;

      return $"{component.Name}.{pin.Name}";
   }

   #endregion

   #region Junction Properties

   public ObservableCollection<string> TraceColorPalette { get; } = new()
   {
      ThemeColors.TraceDefault, ThemeColors.Cobre, ThemeColors.Azul, ThemeColors.Laranja,
      ThemeColors.Roxo, ThemeColors.Preto, ThemeColors.TraceAccent, ThemeColors.Rosa,
      ThemeColors.Aco, ThemeColors.Amarelo
   };

   /// <summary>
   /// Expression-bodied, so each read returns a new collection.
   /// </summary>
   public ObservableCollection<string> JunctionTypes => new()
   {
      TraceJunction.Smooth,
      TraceJunction.Linear,
      TraceJunction.Independent,
   };

   // Computed properties — respond to ComponentJunctionType changes.

   public bool IsSmoothJunction =>
      IsJunctionSelected && string.Equals(ComponentJunctionType, TraceJunction.Smooth, StringComparison.OrdinalIgnoreCase);

   /// <summary>
   /// All three computed flags are false whenever no junction is selected, whatever the type string
   /// says.
   /// </summary>
   public bool IsLinearJunction =>
      IsJunctionSelected && string.Equals(ComponentJunctionType, TraceJunction.Linear, StringComparison.OrdinalIgnoreCase);

   public bool IsIndependentJunction =>
      IsJunctionSelected && string.Equals(ComponentJunctionType, TraceJunction.Independent, StringComparison.OrdinalIgnoreCase);

   /// <summary>
   /// Any value other than linear or independent, including null, is shown as Smooth; the
   /// description below follows the same rule.
   /// </summary>
   public string JunctionTypeDisplay => ComponentJunctionType?.ToLowerInvariant() switch
   {
      TraceJunction.Linear => JunctionTypeNames.Linear,
      TraceJunction.Independent => JunctionTypeNames.Independent,
      _ => JunctionTypeNames.Smooth,
   };

   public string JunctionTypeDescription => ComponentJunctionType?.ToLowerInvariant() switch
   {
      TraceJunction.Linear => Labels.JunctionLinearDetail,
      TraceJunction.Independent => Labels.JunctionIndependentDetail,
      _ => Labels.JunctionCurvedDetail,
   };

   #endregion

   #region Explicit Logic Commands (Advanced PCB Suite Expecations)

   // --- COMPONENT MODIFIERS ---

   private void UpdateSelectedComponentProperties()
   {
      // Backstop: se _isLoadingIntoInspector está true (carregando fresh do Model
      // para o Inspector em RefreshSelection/SyncSelectedComponent), descartamos
      // o UpdateComponent atrasado em vez de gravar valores stale.
      if (_isLoadingIntoInspector || SelectedComponent == null || _isValidatingName)
         return;

      // Validate that the typed Name is not already taken by a different component.
      // Without this, two components can share the same dialability via the grid Name cell.
      var trimmedName = ComponentName?.Trim();
      // A blank name blocks every field edit, not just the name: all hooks route through here, and
      // nothing is written until the name is valid again.
      if (string.IsNullOrWhiteSpace(trimmedName))
      {
         _mainVm.StatusMessage = "O nome do componente não pode estar vazio.";
         return;
      }
      // Names are compared ignoring case, so "r1" clashes with an existing "R1"; the component's
      // own name never counts as a clash.
      if (_mainVm.Components.Any(c => c.Id != SelectedComponent.Id &&
            c.Name.Equals(trimmedName, StringComparison.OrdinalIgnoreCase)))
      {
         _mainVm.StatusMessage = $"Já existe um componente chamado '{trimmedName}'.";
         // Reverte ComponentName no VM para o valor anterior (somente no VM; sem spammar o
         // mesmo erro em loop enquanto o usuario continua digitando).
         _isValidatingName = true;
         try
         {
            // Reverting raises the Name hook again, which returns at once because
            // _isValidatingName is set.
            ComponentName = SelectedComponent.Name;
         }
         finally
         {
            _isValidatingName = false;
         }
         return;
      }

      // Every key is filled from the inspector buffers, so the model takes all current buffer
      // values; an empty Value becomes an explicit null that clears it.
      var updates = new Dictionary<string, object?>
      {
         [Props.Name] = trimmedName,
         [Props.Value] = string.IsNullOrEmpty(ComponentValue) ? null : ComponentValue,
         [Props.Rotation] = ComponentRotation,
         [Props.Locked] = ComponentLocked,
         [Props.Position] = ComponentPosition,
         [Props.Width] = ComponentWidth,
         [Props.Height] = ComponentHeight,
         [Props.Color] = ComponentColor,
      };

      // A string that does not parse leaves the JunctionType key out, so UpdateComponent keeps the
      // component's current type.
      if (Enum.TryParse<JunctionType>(ComponentJunctionType, ignoreCase: true, out var jt))
      {
         updates[Props.JunctionType] = jt;
      }

      UpdateComponent(SelectedComponent.Id, updates);
   }

   /// <summary>
   /// Arrasta o item selecionado para a posição indicada (canvas coordinates).
   /// Usado quando o usuário edita X/Y no Inspector.
   /// </summary>
   private void HandleCanvasMove(Vector2 newPosition)
   {
      // Called from the Position hook for both typed X/Y values and ComponentPosition writes made
      // elsewhere in this class.
      if (SelectedComponent == null)
         return;

      var component = _mainVm.Components.FirstOrDefault(c => IsSameComponent(c));
      if (component == null)
         return;

      // An unchanged position writes nothing, which ends the loop back through CollectionChanged.
      if (component.Position == newPosition)
         return;

      var index = _mainVm.Components.IndexOf(component);
      if (index < 0)
         return;

      var updated = component with
      {
         Position = newPosition,
      };

      // The new record is assigned here and then replaces the old one in the collection; that
      // replace raises CollectionChanged and so RefreshSelection.
      SelectedComponent = updated;
      _mainVm.Components[index] = updated;

      // Direct index assign (instead of UpdateComponent) for performance in hot path, so re-resolve affected pins.
      _mainVm.UpdatePinsForComponents([component.Id]);
      _mainVm.CanvasViewModel?.Invalidate();
      _mainVm.TriggerDelayedDrc(2000);
   }

   /// <summary>
   /// Blank input returns false with 0. "12,5" becomes 12.5, but "1,234.5" becomes "1.234.5" and
   /// fails.
   /// </summary>
   private static bool TryParseFloatInvariant(string? raw, out float result)
   {
      result = 0f;
      if (string.IsNullOrWhiteSpace(raw))
      {
         return false;
      }

      return float.TryParse(
         raw.Trim().Replace(',', '.'),
         NumberStyles.Float,
         CultureInfo.InvariantCulture,
         out result);
   }

   /// <summary>
   /// Writes all four trace fields, so it is the path for the curve offsets, which have no change
   /// hooks of their own.
   /// </summary>
   private void UpdateTrace()
   {
      if (SelectedTrace == null)
         return;

      var updates = new Dictionary<string, object?>
      {
         [Props.Width] = TraceWidth,
         [Props.Color] = TraceColor,
         [Props.C1Offset] = TraceC1Offset,
         [Props.C2Offset] = TraceC2Offset,
      };

      // In network mode only width and colour spread to every segment. The curve offsets are
      // written only to the selected one.
      if (ApplyToAllSegments)
      {
         var netUpdates = new Dictionary<string, object?>
         {
            [Props.Width] = TraceWidth,
            [Props.Color] = TraceColor,
         };
         var selectedId = SelectedTrace.Id;
         // The expanded set always contains the selected Id itself, so the selected trace gets the
         // full update, offsets included.
         foreach (var traceId in ExpandTraceNetwork(selectedId))
         {
            UpdateTraceInternal(traceId, traceId == selectedId ? updates : netUpdates);
         }
      }
      else
      {
         UpdateTraceInternal(SelectedTrace.Id, updates);
      }
   }

   /// <summary>
   /// Each trace gets a dictionary with only a width key, so its colour and offsets are kept.
   /// </summary>
   private void UpdateTraceWidth()
   {
      var id = SelectedTrace?.Id;
      if (_isLoadingIntoInspector || id == null || (!ApplyToAllSegments && id == null))
         return;

      // Without network mode, the one-element set makes the loop write just the selected trace.
      var ids = ApplyToAllSegments ? ExpandTraceNetwork(id) : [id];
      foreach (var tid in ids)
      {
         UpdateTraceInternal(tid, new Dictionary<string, object?>
         {
            [Props.Width] = TraceWidth,
         });
      }
   }

   /// <summary>
   /// Mirrors UpdateTraceWidth but writes only the colour.
   /// </summary>
   private void UpdateTraceColor()
   {
      var id = SelectedTrace?.Id;
      if (_isLoadingIntoInspector || id == null)
         return;

      var ids = ApplyToAllSegments ? ExpandTraceNetwork(id) : [id];
      foreach (var tid in ids)
      {
         UpdateTraceInternal(tid, new Dictionary<string, object?>
         {
            [Props.Color] = TraceColor,
         });
      }
   }

   /// <summary>
   /// Expands a single trace ID into the full dragged-wire set by walking towards
   /// endpoints whose pin belongs to a junction. Stops at free endpoints or non-junction pins.
   /// </summary>
   private HashSet<string> ExpandTraceNetwork(string traceId, HashSet<string>? visited = null)
   {
      // One visited set is shared by every recursive call and is the value returned.
      visited ??= [];
      // A trace already visited stops the walk, so loops of traces through junctions still end.
      if (!visited.Add(traceId))
         return visited;

      var trace = _mainVm.Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
      if (trace == null)
         return visited;

      // Both ends are checked; an end whose pin is missing from AllPins is skipped.
      foreach (var pinId in new[] { trace.FromPinId, trace.ToPinId })
      {
         var pin = _mainVm.AllPins.FirstOrDefault(p => string.Equals(p.Id, pinId, StringComparison.OrdinalIgnoreCase));
         if (pin == null)
            continue;

         // An end on a non-junction component, or on a pin whose component is missing, ends the
         // walk in that direction.
         var belongsToJunction = _mainVm.Components.FirstOrDefault(c =>
               string.Equals(c.Id, pin.ComponentId, StringComparison.OrdinalIgnoreCase))
            ?.IsJunction() == true;
         if (!belongsToJunction)
            continue;

         // Follows only neighbours for which ConnectsToPin reports this same pin Id. For traces A,
         // B and C joined at junction pins, starting from A reaches B and then C.
         foreach (var neighbor in _mainVm.Traces)
         {
            if (string.Equals(neighbor.Id, traceId, StringComparison.OrdinalIgnoreCase))
               continue;
            if (neighbor.ConnectsToPin(pinId))
               ExpandTraceNetwork(neighbor.Id, visited);
         }
      }

      return visited;
   }

   /// <summary>
   /// Builds a new record from the dictionary and replaces the old one at its index in Components.
   /// </summary>
   private void UpdateComponent(string componentId, Dictionary<string, object?> updates)
   {
      var component = _mainVm.Components.FirstOrDefault(c => string.Equals(c.Id, componentId, StringComparison.OrdinalIgnoreCase));
      if (component == null)
         return;

      var index = _mainVm.Components.IndexOf(component);
      if (index < 0)
         return;

      // A missing key or a null value keeps the component's current field; only an explicit null
      // Value clears it. Each cast unboxes, so a
      // key must hold exactly the type written in UpdateSelectedComponentProperties; for example,
      // Rotation must be a boxed float, since a boxed double throws InvalidCastException.
      var updated = component with
      {
         Name = (string)(updates.GetValueOrDefault(Props.Name) ?? component.Name),
         Value = updates.TryGetValue(Props.Value, out var rawValue) ? (string?)rawValue : component.Value,
         Rotation = (float)(updates.GetValueOrDefault(Props.Rotation) ?? component.Rotation),
         Locked = (bool?)(updates.GetValueOrDefault(Props.Locked) ?? component.Locked),
         Position = (Vector2)(updates.GetValueOrDefault(Props.Position) ?? component.Position),
         JunctionType = (JunctionType?)(updates.GetValueOrDefault(Props.JunctionType) ?? component.JunctionType),
         Width = (float)(updates.GetValueOrDefault(Props.Width) ?? component.Width),
         Height = (float)(updates.GetValueOrDefault(Props.Height) ?? component.Height),
         Color = (string?)(updates.GetValueOrDefault(Props.Color) ?? component.Color),
      };

      // Records compare by value, so an edit that changes nothing causes no collection write, pin
      // update or DRC run.
      if (component == updated)
         return;

      // Raises CollectionChanged, which, outside of a drag, calls RefreshSelection and reloads the
      // buffers under the loading guard.
      _mainVm.Components[index] = updated;

      if (string.Equals(SelectedComponent?.Id, componentId, StringComparison.OrdinalIgnoreCase))
      {
         SelectedComponent = updated;
      }

      // Refreshes every pin, since a change of size or rotation can move the pins of this
      // component.
      _mainVm.UpdateAllPins();
      _mainVm.TriggerDelayedDrc(2000);
   }

   /// <summary>
   /// Builds a new trace record from the dictionary and hands it to the main view model's
   /// ReplaceTrace.
   /// </summary>
   private void UpdateTraceInternal(string traceId, Dictionary<string, object?> updates)
   {
      var trace = _mainVm.Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
      if (trace == null)
         return;

      var index = _mainVm.Traces.IndexOf(trace);
      if (index < 0)
         return;

      // An explicit null offset in the updates clears it; a missing key keeps the current one.
      var c1Offset = updates.TryGetValue(Props.C1Offset, out var rawC1) ? rawC1 as Vector2? : trace.C1Offset;
      var c2Offset = updates.TryGetValue(Props.C2Offset, out var rawC2) ? rawC2 as Vector2? : trace.C2Offset;

      var updatedTrace = trace with
      {
         Width = (float)(updates.GetValueOrDefault(Props.Width) ?? trace.Width),
         Color = (string?)(updates.GetValueOrDefault(Props.Color) ?? trace.Color),
         C1Offset = c1Offset,
         C2Offset = c2Offset,
      };

      // When the main view model refuses the replace, neither the selected trace nor the bulk list
      // is touched.
      if (!_mainVm.ReplaceTrace(trace, updatedTrace))
         return;

      if (string.Equals(SelectedTrace?.Id, updatedTrace.Id, StringComparison.OrdinalIgnoreCase))
      {
         SelectedTrace = updatedTrace;
      }

      // Finds the old record in the bulk list and swaps in the new one, so later bulk applies see
      // current values.
      var selectedIndex = SelectedTraces.IndexOf(trace);
      if (selectedIndex >= 0)
      {
         SelectedTraces[selectedIndex] = updatedTrace;
      }
   }

   // --- ACTIONS ---
   private void DeleteSelected() => _mainVm.DeleteSelectedCommand.Execute(null);

   private void ClearSelection() => _mainVm.ClearSelectionCommand.Execute(null);

   /// <summary>
   /// Clears the selection first so that only the given item ends up selected.
   /// </summary>
   private void IsolateItem(string? id)
   {
      if (id == null)
         return;
      _mainVm.ClearSelectionCommand.Execute(null);
      _mainVm.SelectItemCommand.Execute(id);
   }

   /// <summary>
   /// Rotates the selected component to an absolute angle given as a command parameter; non-numeric
   /// parameters do nothing.
   /// </summary>
   private void RotateComponentToAngle(object? param)
   {
      if (!TryParseFloat(param, out var angle))
      {
         return;
      }

      if (SelectedComponent == null)
         return;

      var component = _mainVm.Components.FirstOrDefault(c => IsSameComponent(c));
      if (component != null)
      {
         // Reloads the live record and its position first, so the write that follows carries the
         // model's current position and not a stale buffer.
         SelectedComponent = component;
         ComponentPosition = component.Position;
      }

      ComponentRotation = angle;
      // The explicit call covers an angle equal to the current ComponentRotation, where the
      // generated hook does not run; otherwise the second write builds an equal record that
      // UpdateComponent drops.
      UpdateSelectedComponentProperties();
   }

   /// <summary>
   /// Accepts float, double and int values, and strings parsed in invariant culture. "90" gives 90,
   /// but "12,5" fails here because there is no comma replacement; any other type returns false
   /// with 0.
   /// </summary>
   private static bool TryParseFloat(object? param, out float result)
   {
      switch (param)
      {
         case float f:
            result = f;
            return true;
         case double d:
            result = (float)d;
            return true;
         case int i:
            result = i;
            return true;
         case string s when float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed):
            result = parsed;
            return true;
         default:
            result = 0f;
            return false;
      }
   }

   private void ToggleComponentLock()
   {
      if (SelectedComponent == null)
         return;

      // The flip always raises the Locked hook, which writes the change; the following call then
      // builds an equal record, which UpdateComponent discards.
      ComponentLocked = !ComponentLocked;
      UpdateSelectedComponentProperties();
   }

   // --- TRACE MODIFIERS ---

   private void ResetTraceOffsets()
   {
      if (SelectedTrace == null)
         return;

      // The offsets have no hooks, so UpdateTrace is needed to send these explicit nulls; in
      // network mode only the selected trace's offsets are cleared.
      TraceC1Offset = null;
      TraceC2Offset = null;
      UpdateTrace();
   }

   private void ApplyBulkTraceWidth()
   {
      // Iterates a snapshot, because UpdateTraceInternal replaces entries in SelectedTraces during
      // the loop.
      foreach (var trace in SelectedTraces.ToList())
      {
         var updates = new Dictionary<string, object?>
         {
            [Props.Width] = BulkTraceWidth,
         };
         UpdateTraceInternal(trace.Id, updates);
      }
   }

   private void ApplyBulkTraceColor()
   {
      // Same snapshot reason as ApplyBulkTraceWidth.
      foreach (var trace in SelectedTraces.ToList())
      {
         var updates = new Dictionary<string, object?>
         {
            [Props.Color] = BulkTraceColor,
         };
         UpdateTraceInternal(trace.Id, updates);
      }
   }

   private void DuplicateSelected()
   {
      _mainVm.DuplicateSelectedCommand.Execute(null);
   }

   private void ShowComponentLibrary()
   {
      _mainVm.ModalViewModel.ShowComponentLibrary();
   }

   #endregion

   #region Interactive Tree Mapped Triggers

   public void OnMouseEnterItem(string itemId)
   {
      // Any tree item sets the local hover, but only component Ids are passed on to the main view
      // model.
      HoveredItemId = itemId;

      // Only sync for components
      if (itemId != null && _mainVm.Components.FirstOrDefault(c =>
            string.Equals(c.Id, itemId, StringComparison.OrdinalIgnoreCase)) is not null)
      {
         _mainVm.HoveredCompId = itemId;
      }
   }

   public void OnMouseLeaveItem()
   {
      HoveredItemId = null;
      // Clears both hovers, even when the hovered item was a trace.
      _mainVm.HoveredCompId = null;
   }

   private void SelectTraceColor(string? color)
   {
      if (string.IsNullOrWhiteSpace(color))
         return;

      // Setting TraceColor triggers the OnTraceColorChanged hook,
      // which already applies the color via UpdateTraceColor. Calling UpdateTrace manually
      // would double-apply the update.
      TraceColor = color;
   }

   private void SelectBulkTraceColor(string? color)
   {
      if (string.IsNullOrWhiteSpace(color))
         return;

      // No hook is attached, so the colour reaches the traces only through
      // ApplyBulkTraceColorCommand.
      BulkTraceColor = color;
   }

   private void SetJunctionType(string? junctionType)
   {
      if (string.IsNullOrWhiteSpace(junctionType))
         return;

      // Lower-cased so the computed junction properties and switches match; the hook then notifies
      // them and writes the type.
      ComponentJunctionType = junctionType.ToLowerInvariant();
   }

   private void CycleJunctionType()
   {
      // Cycles Smooth to Linear to Independent and back to Smooth; null or unknown values restart
      // at Smooth.
      var newType = ComponentJunctionType?.ToLowerInvariant() switch
      {
         TraceJunction.Smooth => TraceJunction.Linear,
         TraceJunction.Linear => TraceJunction.Independent,
         _ => TraceJunction.Smooth,
      };
      ComponentJunctionType = newType;
   }

   /// <summary>
   /// Sets the color of the currently selected component.
   /// </summary>
   private void SelectComponentColor(string? color)
   {
      if (string.IsNullOrWhiteSpace(color))
         return;

      // The Color hook writes the new colour straight to the model through
      // UpdateSelectedComponentProperties.
      ComponentColor = color;
   }

   #endregion
}
