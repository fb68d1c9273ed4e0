/*
 * Mirrors the current canvas selection (components and traces) into editable inspector fields and
 * turns edits of those fields back into update request messages. It registers for selection,
 * hover, component, trace and DRC status messages, and keeps the last received component, trace
 * and pin lists as snapshots. Edits are resolved against the record for the same id in those
 * snapshots. Setting a field runs a generated change hook, which builds an updated copy of the
 * record and sends a RequestUpdateComponentMessage or RequestUpdateTraceMessage. Three guard flags
 * stop those hooks from sending again while the view model fills fields itself or syncs one field
 * from another. Each selection change also rebuilds a selection stack list; multi-item stacks are
 * built on a worker thread and applied through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using ZenteVia.Components;
using ZenteVia.Presentation.Junctions;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Services;

namespace ZenteVia.Presentation.ViewModels
{
    /// <summary>
    /// Presentation, inspector view model.
    /// </summary>
    public partial class InspectorViewModel
        : ViewModelBase,
          IRecipient<SelectionChangedMessage>,
          IRecipient<HoveredItemChangedMessage>,
          IRecipient<ComponentsChangedMessage>,
          IRecipient<TracesChangedMessage>,
          IRecipient<DrcStatusChangedMessage>
    {
        /// <summary>
        /// Services are set once in the constructor, with built-in default instances when none are
        /// passed, so they are non-null for the life of the object.
        /// </summary>
        private readonly IFootprintFactory _footprintFactory;
        private readonly IJunctionTypeRegistry _junctionTypeRegistry;
        private readonly IComponentIconResolver _componentIconResolver;
        private readonly IAngleParameterParser _angleParameterParser;

        /// <summary>
        /// Editable fields for a single selected component. Each setter runs a generated
        /// On...Changed hook further down, and most of those call UpdateComponent; the write-back
        /// is skipped while _isPopulating is set.
        /// </summary>
        [ObservableProperty] private string componentName = "";
        [ObservableProperty] private string componentValue = "";
        [ObservableProperty] private float componentRotation = 0f;
        [ObservableProperty] private bool componentLocked = false;
        [ObservableProperty] private bool isJunctionSelected = false;
        [ObservableProperty] private string componentJunctionType = "smooth";
        /// <summary>
        /// Text for the X/Y boxes in invariant "0.0" format. OnComponentPositionXChanged and
        /// OnComponentPositionYChanged parse it into ComponentPosition, and
        /// OnComponentPositionChanged writes it back, with _isUpdatingPositionFromText keeping the
        /// two directions from feeding each other.
        /// </summary>
        [ObservableProperty] private string componentPositionX = "0.0";
        [ObservableProperty] private string componentPositionY = "0.0";
        /// <summary>
        /// Numeric position that UpdateComponent puts into its update map; changes to it are also
        /// sent on their own path through UpdateComponentPosition.
        /// </summary>
        [ObservableProperty] private Vector2 componentPosition;
        [ObservableProperty] private float componentWidth = 0f;
        [ObservableProperty] private float componentHeight = 0f;
        /// <summary>
        /// The same hex default is used as the fallback in UpdateComponentProperties and
        /// BuildSelectionStackItems, and it is the first palette swatch.
        /// </summary>
        [ObservableProperty] private string componentColor = "#10B981";

        /// <summary>
        /// Because this is expression-bodied, every read builds a new collection. Its three keys
        /// are the lowercase strings that the Is...Junction flags compare against.
        /// </summary>
        public ObservableCollection<string> JunctionTypes =>
            new ObservableCollection<string> { "smooth", "linear", "independent" };

        /// <summary>
        /// Returns <c>true</c> when the selected junction uses the default <c>smooth</c> mode.
        /// </summary>
        public bool IsSmoothJunction => IsJunctionSelected &&
            string.Equals(ComponentJunctionType, "smooth", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns <c>true</c> when the selected junction uses the <c>linear</c> mode
        /// (straight-line connections, no arc smoothing).
        /// </summary>
        public bool IsLinearJunction => IsJunctionSelected &&
            string.Equals(ComponentJunctionType, "linear", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns <c>true</c> when the selected junction uses the <c>independent</c> mode
        /// (does not divert any traces; they route normally around it).
        /// </summary>
        public bool IsIndependentJunction => IsJunctionSelected &&
            string.Equals(ComponentJunctionType, "independent", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Human-readable label for the active <see cref="ComponentJunctionType"/>.
        /// Falls back to the stored key when the mode is custom or unrecognised.
        /// </summary>
        public string JunctionTypeDisplay =>
            _junctionTypeRegistry.Get(ComponentJunctionType).DisplayName;

        /// <summary>
        /// Sentence describing what the currently selected junction type does to traces
        /// passing through it.
        /// </summary>
        public string JunctionTypeDescription =>
            _junctionTypeRegistry.Get(ComponentJunctionType).Description;

        /// <summary>
        /// Runs after a ComponentsChangedMessage. It swaps SelectedComponent for the record with
        /// the same id (compared case-insensitively) from the new snapshot, then refreshes name,
        /// value, position and rotation. Locked, size, color and junction type are not re-read
        /// here. It does nothing when no component is selected or the id is missing from the
        /// snapshot.
        /// </summary>
        private void SyncSelectedComponentFromModel()
        {
            if (SelectedComponent == null)
            {
                return;
            }

            // Find the authoritative instance in the latest snapshot.
            var authoritative = _components.FirstOrDefault(c =>
                c != null && string.Equals(c.Id, SelectedComponent.Id, StringComparison.OrdinalIgnoreCase));

            if (authoritative == null)
            {
                return;
            }

            // The setters below fire change hooks, and without this flag those hooks would send
            // the values just received back out as an update request.
            _isPopulating = true;
            try
            {
                // Update selection references and UI properties from authoritative source.
                SelectedComponent = authoritative;

                ComponentName = authoritative.Name;
                // A null Value is shown as an empty box; UpdateComponent turns an empty box back
                // into null.
                ComponentValue = authoritative.Value ?? "";
                // This setter runs OnComponentPositionChanged. That hook rewrites the X/Y text
                // unless _isUpdatingPositionFromText is set, and it skips UpdateComponentPosition
                // because _isPopulating is set.
                ComponentPosition = authoritative.Position;
                // While the X/Y boxes are being typed into, they keep the text as typed.
                if (!_isUpdatingPositionFromText)
                {
                    ComponentPositionX = authoritative.Position.X.ToString("0.0", CultureInfo.InvariantCulture);
                    ComponentPositionY = authoritative.Position.Y.ToString("0.0", CultureInfo.InvariantCulture);
                }
                ComponentRotation = authoritative.Rotation;
            }
            finally
            {
                // Resetting the flag in finally means a throwing setter cannot leave every later
                // edit silently ignored.
                _isPopulating = false;
            }
        }

        /// <summary>
        /// Fills every component field from a record when that record becomes the single selection.
        /// The whole method runs under _isPopulating, so none of the change hooks it triggers send
        /// an update.
        /// </summary>
        private void UpdateComponentProperties(PCBComponent component)
        {
            _isPopulating = true;

            try
            {
                // The footprint can come back null; it is used only for the default width and
                // height below.
                var footprint = _footprintFactory.GetFootprint(component.FootprintId);

                ComponentName = component.Name;
                ComponentValue = component.Value ?? "";
                ComponentRotation = component.Rotation;
                // Locked is nullable, and null is shown as unlocked.
                ComponentLocked = component.Locked ?? false;
                // The enum name is lowercased so it matches the lowercase keys used by
                // JunctionTypes and the Is...Junction flags. Enum.TryParse in UpdateComponent
                // reads it back case-insensitively. A null junction type is shown as "smooth".
                ComponentJunctionType = component.JunctionType?.ToString().ToLower() ?? "smooth";
                ComponentPosition = component.Position;
                ComponentPositionX = component.Position.X.ToString("0.0", CultureInfo.InvariantCulture);
                ComponentPositionY = component.Position.Y.ToString("0.0", CultureInfo.InvariantCulture);

                // Initialize width and height from footprint if not set
                ComponentWidth = component.Width > 0 ? component.Width :
                    (float)(footprint?.Size.Width ?? 40);
                // "Not set" means a stored size of zero or less. The footprint's size is used
                // instead, or 40 by 20 when the footprint id resolves to nothing. For example,
                // width 0 and height 0 with no footprint give 40 and 20.
                ComponentHeight = component.Height > 0 ? component.Height :
                    (float)(footprint?.Size.Height ?? 20);

                // Initialize color from component or use default
                ComponentColor = !string.IsNullOrWhiteSpace(component.Color) ? component.Color : "#10B981";

                // IsJunctionSelected feeds the computed Is...Junction flags, so it has to be set
                // before they are raised below.
                IsJunctionSelected = component.IsJunction();

                // Notify computed Smooth / Linear junction toggle flags (these are not separate
                // observable properties, so the XAML bindings would otherwise stay stale).
                OnPropertyChanged(nameof(IsSmoothJunction));
                OnPropertyChanged(nameof(IsLinearJunction));
                OnPropertyChanged(nameof(IsIndependentJunction));
                // The display name and description come from a registry lookup of the new key, so
                // they go stale the same way as the toggle flags.
                OnPropertyChanged(nameof(JunctionTypeDescription));
                OnPropertyChanged(nameof(JunctionTypeDisplay));
            }
            finally
            {
                // Cleared in finally so a throwing setter or footprint lookup cannot leave the
                // component hooks disabled.
                _isPopulating = false;
            }
        }

        /// <summary>
        /// Central write-back for the component fields. It checks the name, gathers every field
        /// into a key-to-value map and passes it to the id-based UpdateComponentProperties, which
        /// sends a message only if the record actually changes. It returns at once while fields are
        /// being populated, when no component is selected, or while a rejected name is being put
        /// back.
        /// </summary>
        private void UpdateComponent()
        {
            // _isUpdatingName stops re-entry: restoring ComponentName below fires
            // OnComponentNameChanged, which calls this method again.
            if (_isPopulating || SelectedComponent == null || _isUpdatingName)
            {
                return;
            }

            // Names are stored trimmed, so typing " R1 " saves "R1".
            var trimmedName = ComponentName.Trim();

            if (string.IsNullOrEmpty(trimmedName))
            {
                // Disallow empty names
                Messenger.Send(new StatusMessageUpdateMessage("Component name cannot be empty."));
                // The old name is restored under _isUpdatingName, so the OnComponentNameChanged
                // call it causes returns instead of validating again.
                _isUpdatingName = true;
                try
                {
                    ComponentName = SelectedComponent.Name;
                }
                finally
                {
                    _isUpdatingName = false;
                }
                return;
            }

            // The duplicate check ignores case and skips the selected component itself. Renaming
            // "R1" to "r1" on the same part passes. Renaming another part to "r1" while "R1"
            // exists is rejected and the old name is restored.
            if (_components.Any(c => c.Id != SelectedComponent.Id &&
                                    c.Name.Equals(trimmedName, StringComparison.OrdinalIgnoreCase)))
            {
                // Critical: Name must be unique on the board!
                Messenger.Send(new StatusMessageUpdateMessage($"Component with name '{trimmedName}' already exists on the board."));
                _isUpdatingName = true;
                try
                {
                    ComponentName = SelectedComponent.Name;
                }
                finally
                {
                    _isUpdatingName = false;
                }
                return;
            }

            // All fields are sent on every edit, not only the one that changed. The id-based
            // UpdateComponentProperties drops the message when the rebuilt record equals the
            // current one. An empty Value is stored as an explicit null so that it clears the
            // value instead of keeping it.
            var updates = new Dictionary<string, object>
            {
                ["Name"] = trimmedName,
                ["Value"] = string.IsNullOrEmpty(ComponentValue) ? null! : ComponentValue,
                ["Rotation"] = ComponentRotation,
                ["Locked"] = ComponentLocked,
                ["Position"] = ComponentPosition,
                ["Width"] = ComponentWidth,
                ["Height"] = ComponentHeight,
                ["Color"] = ComponentColor
            };

            // Include junction type for junctions
            if (Enum.TryParse<JunctionType>(ComponentJunctionType, true, out var jt))
            {
                // The key is added whenever the text parses as a JunctionType name, ignoring case,
                // whether or not the component is a junction. When the text does not parse, the
                // key is left out and the record's current junction type is kept.
                updates["JunctionType"] = jt;
            }

            UpdateComponentProperties(SelectedComponent.Id, updates);
        }

        /// <summary>
        /// Position edits take their own path. Only Position is replaced on the current snapshot
        /// record, and the result is sent. The method returns early when nothing is selected, when
        /// the id is not in the snapshot, or when the position already matches, so setting the same
        /// value twice sends nothing the second time.
        /// </summary>
        private void UpdateComponentPosition(Vector2 newPosition)
        {
            if (SelectedComponent == null)
            {
                return;
            }

            var currentInModel = _components.FirstOrDefault(c =>
                string.Equals(c.Id, SelectedComponent.Id, StringComparison.OrdinalIgnoreCase));

            if (currentInModel == null)
            {
                return;
            }

            if (currentInModel.Position == newPosition)
            {
                return;
            }

            // The copy takes every other field from the snapshot record, not from the inspector
            // fields.
            var updatedComponent = currentInModel with { Position = newPosition };

            // The selection is updated before the send, so the inspector's own copy already holds
            // the new position.
            SelectedComponent = updatedComponent;

            Messenger.Send(new RequestUpdateComponentMessage(updatedComponent));
        }

        /// <summary>
        /// Parses typed coordinates without depending on culture, and treats a comma as a decimal
        /// point: " 12,5 " gives 12.5. Empty or whitespace text returns false with value 0. Text
        /// such as "1,234.5" becomes "1.234.5" and also fails, because NumberStyles.Float allows no
        /// thousands separator.
        /// </summary>
        private static bool TryParseCoordinate(string? text, out float value)
        {
            value = 0f;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            return float.TryParse(
                text.Trim().Replace(',', '.'),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out value);
        }

        /// <summary>
        /// Builds an updated copy of a component from a partial update map and sends it. For most
        /// keys, a missing or null entry keeps the current value through GetValueOrDefault and ??.
        /// Value uses TryGetValue instead, so an explicit null entry clears it.
        /// </summary>
        private void UpdateComponentProperties(string componentId, Dictionary<string, object> updates)
        {
            // Prefer the model instance by id to avoid stale record copies (e.g. after drag moves).
            var currentInModel = _components.FirstOrDefault(c =>
                c != null && string.Equals(c.Id, componentId, StringComparison.OrdinalIgnoreCase));

            // SelectedComponent is the fallback only when its id matches, for example when the
            // component is not yet in the received snapshot.
            currentInModel ??= string.Equals(SelectedComponent?.Id, componentId, StringComparison.OrdinalIgnoreCase)
                ? SelectedComponent
                : null;

            if (currentInModel == null)
            {
                return;
            }

            // Each entry is unboxed to a nullable of its expected type, so a key holding a
            // different type throws InvalidCastException.
            var updatedComponent = currentInModel with
            {
                Name = (string?)updates.GetValueOrDefault("Name") ?? currentInModel.Name,
                Value = updates.TryGetValue("Value", out var newValue) ? (string?)newValue : currentInModel.Value,
                Rotation = (float?)updates.GetValueOrDefault("Rotation") ?? currentInModel.Rotation,
                Locked = (bool?)updates.GetValueOrDefault("Locked") ?? currentInModel.Locked,
                Position = (Vector2?)updates.GetValueOrDefault("Position") ?? currentInModel.Position,
                JunctionType = (JunctionType?)updates.GetValueOrDefault("JunctionType") ?? currentInModel.JunctionType,
                Width = (float?)updates.GetValueOrDefault("Width") ?? currentInModel.Width,
                Height = (float?)updates.GetValueOrDefault("Height") ?? currentInModel.Height,
                Color = (string?)updates.GetValueOrDefault("Color") ?? currentInModel.Color
            };

            // Record equality compares values, so an edit that changes nothing sends nothing. This
            // also ends the loop where a hook sets a field to the value the model already holds.
            if (currentInModel == updatedComponent)
            {
                return;
            }

            // SelectedComponent is replaced only when the edited id is the current selection.
            if (string.Equals(SelectedComponent?.Id, componentId, StringComparison.OrdinalIgnoreCase))
            {
                SelectedComponent = updatedComponent;
            }

            Messenger.Send(new RequestUpdateComponentMessage(updatedComponent));
        }

        /// <summary>
        /// Handles the rotate command. The parser turns the parameter into an angle, and unparsable
        /// parameters are ignored. The selection and ComponentPosition are refreshed from the
        /// snapshot first, so the full-field update sent afterwards carries the current position
        /// and not an older one.
        /// </summary>
        private void RotateComponent(object? parameter)
        {
            if (!_angleParameterParser.TryGetAngle(parameter, out var angle))
            {
                return;
            }

            if (SelectedComponent == null)
            {
                return;
            }

            var currentInModel = _components.FirstOrDefault(c =>
                string.Equals(c.Id, SelectedComponent.Id, StringComparison.OrdinalIgnoreCase));
            if (currentInModel != null)
            {
                SelectedComponent = currentInModel;
                // The model's own position makes UpdateComponentPosition return on its equality
                // check, so this step sends no move.
                ComponentPosition = currentInModel.Position;
            }

            ComponentRotation = angle;
            // When the angle equals the current ComponentRotation, the setter raises no change and
            // its hook does not run. This call makes sure the update still goes through.
            UpdateComponent();
        }

        private void ToggleComponentLock()
        {
            if (SelectedComponent == null)
            {
                return;
            }

            // Flipping the flag already runs UpdateComponent through OnComponentLockedChanged. The
            // call below repeats it, and a second message goes out only if the rebuilt record
            // differs from the one found.
            ComponentLocked = !ComponentLocked;
            UpdateComponent();
        }

        private void SetJunctionType(string? type)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return;
            }

            // Stored lowercased so it matches the toggle flags. The change hook then refreshes
            // them and calls UpdateComponent; a key that is not a JunctionType name is left out of
            // that update.
            ComponentJunctionType = type.ToLowerInvariant();
        }

        private void CycleJunctionType()
        {
            // The registry supplies the key that follows the current one, so the cycle order is
            // set there and not here.
            ComponentJunctionType = _junctionTypeRegistry.Get(ComponentJunctionType).NextKey;
        }

        private void SelectComponentColor(string? color)
        {
            if (string.IsNullOrWhiteSpace(color))
            {
                return;
            }

            // Any non-blank string is stored as given, without checking that it is a hex color;
            // OnComponentColorChanged sends it.
            ComponentColor = color;
        }

        // Palette of commonly used component colors shown in the inspector swatch grid.
        // This is intentionally a static list so the user can pick a
        // color instantly without a native system color dialog.
        public ObservableCollection<string> ComponentColorPalette { get; } = new ObservableCollection<string>
        {
            "#10B981", // green (default)
            "#00F0FF", // cyan
            "#3B82F6", // blue
            "#EF4444", // red
            "#8B5CF6", // purple
            "#F59E0B", // amber
            "#EC4899", // pink
            "#84CC16", // lime
            "#E2E8F0", // white
            "#6B7280"  // gray
        };

        /// <summary>
        /// HasNoSelection is computed, so this attribute raises its change notification together
        /// with HasSelection.
        /// </summary>
        [ObservableProperty][NotifyPropertyChangedFor(nameof(HasNoSelection))] private bool hasSelection;
        [ObservableProperty] private int invalidTraceCount;
        /// <summary>
        /// DrcStatusText is recomputed on each read, and these attributes raise its change
        /// notification when the running flag or the status changes.
        /// </summary>
        [ObservableProperty][NotifyPropertyChangedFor(nameof(DrcStatusText))] private bool isDrcRunning;
        [ObservableProperty][NotifyPropertyChangedFor(nameof(DrcStatusText))] private DrcStatus drcStatus;
        /// <summary>
        /// These selection mode flags are always set together in UpdateSelectionState from the
        /// counts of selected components and traces.
        /// </summary>
        [ObservableProperty] private bool isSingleComponentSelected;
        [ObservableProperty] private bool isSingleTraceSelected;
        [ObservableProperty] private bool isBulkTracesSelected;
        [ObservableProperty] private bool isMultipleItemsSelected;
        /// <summary>
        /// Non-null only while exactly one component and no trace is selected. It is replaced by
        /// newer records on sync and on each edit.
        /// </summary>
        [ObservableProperty] private PCBComponent? selectedComponent;
        [ObservableProperty] private Trace? selectedTrace;

        /// <summary>
        /// The list shown for the current selection. ApplySelectionStackItems replaces its contents
        /// wholesale.
        /// </summary>
        [ObservableProperty] private ObservableCollection<SelectionStackItem> selectionStack = new();
        [ObservableProperty] private string? hoveredItemId;
        /// <summary>
        /// Filled on the main thread by the DRC status handler, with one item per reported message.
        /// </summary>
        [ObservableProperty] private ObservableCollection<DrcErrorItem> drcErrorItems = new();

        public bool HasNoSelection => !HasSelection;

        /// <summary>
        /// A running check takes precedence over any status. Fail with 3 invalid traces gives
        /// "Errors (3)", Pass gives "Clear", and any other status gives "Idle".
        /// </summary>
        public string DrcStatusText
        {
            get
            {
                if (IsDrcRunning)
                {
                    return "Analyzing...";
                }

                if (DrcStatus == DrcStatus.Fail)
                {
                    return $"Errors ({InvalidTraceCount})";
                }

                return DrcStatus == DrcStatus.Pass ? "Clear" : "Idle";
            }
        }

        /// <summary>
        /// Snapshots that incoming messages replace and that this class never changes. They start
        /// empty, so lookups made before the first message find nothing.
        /// </summary>
        private IReadOnlyList<PCBComponent> _components = Array.Empty<PCBComponent>();
        private IReadOnlyList<Trace> _traces = Array.Empty<Trace>();
        private IReadOnlyList<Pin> _pins = Array.Empty<Pin>();
        /// <summary>
        /// Ids of the current selection as last received; the shell's constructor seeds it and
        /// SelectionChangedMessage replaces it.
        /// </summary>
        private IReadOnlySet<string> _selectedIds = new HashSet<string>();
        /// <summary>
        /// Set while UpdateComponent puts back a rejected name, so the re-entrant hook call
        /// returns.
        /// </summary>
        private bool _isUpdatingName;
        /// <summary>
        /// Set while the view model fills fields from a record; the hooks that would send updates
        /// check it and return.
        /// </summary>
        private bool _isPopulating;
        /// <summary>
        /// Set while the X/Y text and ComponentPosition are synced to each other, so neither
        /// direction triggers the other again.
        /// </summary>
        private bool _isUpdatingPositionFromText;
        /// <summary>
        /// Owns the token of the newest selection stack build; each new selection cancels the
        /// previous one.
        /// </summary>
        private CancellationTokenSource? _selectionStackCts;

        /// <summary>
        /// Creates the inspector and registers it for selection, hover, component, trace and
        /// DRC status messages. Services that are not supplied fall back to built-in defaults.
        /// </summary>
        /// <param name="footprintFactory">
        /// Footprint catalogue used to resolve footprint ids to friendly names and default sizes. 
        /// Defaults to the standard <see cref="FootprintFactory"/>.
        /// </param>
        /// <param name="messenger">
        /// Messenger bus for Recipient message registration and outbound commands such as
        /// <see cref="RequestUpdateComponentMessage"/> and <see cref="RequestDeleteItemMessage"/>.
        /// </param>
        /// <param name="junctionTypeRegistry">
        /// Registry for junction type metadata (display name, description). Defaults to the
        /// built-in <see cref="JunctionTypeRegistry"/>.
        /// </param>
        /// <param name="componentIconResolver">
        /// Resolves emoji icons for footprint ids. Defaults to <see cref="ComponentIconResolver"/>.
        /// </param>
        /// <param name="angleParameterParser">
        /// Parses XAML command parameters to rotation angles. Defaults to <see cref="AngleParameterParser"/>.
        /// </param>
        [ActivatorUtilitiesConstructor]
        public InspectorViewModel(
            IFootprintFactory? footprintFactory = null,
            IMessenger? messenger = null,
            IJunctionTypeRegistry? junctionTypeRegistry = null,
            IComponentIconResolver? componentIconResolver = null,
            IAngleParameterParser? angleParameterParser = null,
            IDispatcherService? dispatcher = null) : base(messenger, dispatcher)
        {
            // Each missing service gets a default; the footprint factory is built with a null
            // argument.
            _footprintFactory = footprintFactory ?? new FootprintFactory(null);
            _junctionTypeRegistry = junctionTypeRegistry ?? JunctionTypeRegistry.Instance;
            _componentIconResolver = componentIconResolver ?? ComponentIconResolver.Instance;
            _angleParameterParser = angleParameterParser ?? AngleParameterParser.Instance;
            // RegisterAll subscribes this instance for each IRecipient<T> it implements, which are
            // the five message types listed on the class.
            InitializeCommands();
            Messenger.RegisterAll(this);
        }

        /// <summary>
        /// Creates the inspector from the shell view model: reuses its messenger and dispatcher,
        /// registers this instance as
        /// <see cref="ZenteVia.Presentation.ViewModels.MainViewModel.InspectorViewModel"/>
        /// and seeds the current component, trace, pin and selection snapshot.
        /// </summary>
        /// <param name="mainViewModel">
        /// The shell view model whose dispatcher, messenger and pin/component/trace snapshot
        /// should back this inspector instance.
        /// </param>
        /// <param name="footprintFactory">
        /// Optional footprint catalogue override; falls back to <see cref="FootprintFactory"/>
        /// when <see langword="null"/>.
        /// </param>
        /// <param name="messenger">
        /// Optional messenger override; defaults to <paramref name="mainViewModel"/>'s
        /// <see cref="ViewModelBase.Messenger"/> so message traffic stays on the shared bus.
        /// </param>
        public InspectorViewModel(MainViewModel mainViewModel, IFootprintFactory? footprintFactory = null, IMessenger? messenger = null)
            : this(
                footprintFactory: footprintFactory,
                messenger: messenger ?? mainViewModel.Messenger,
                junctionTypeRegistry: null,
                componentIconResolver: null,
                angleParameterParser: null,
                dispatcher: mainViewModel.Dispatcher)
        {
            // Registers itself on the shell before copying the shell's state.
            mainViewModel.InspectorViewModel = this;

            // ToList copies the shell's current collections, so later changes reach the inspector
            // only through messages.
            _components = mainViewModel.Components.ToList();
            _traces = mainViewModel.Traces.ToList();
            _pins = mainViewModel.AllPins.ToList();
            // The selected id set is kept as given, not copied.
            _selectedIds = mainViewModel.SelectedIds;

            // The initial selection is found by matching snapshot ids against the set, using the
            // set's own comparer.
            var selectedComponents = _components.Where(c => _selectedIds.Contains(c.Id)).ToList();
            var selectedTraces = _traces.Where(t => _selectedIds.Contains(t.Id)).ToList();
            UpdateSelectionState(selectedComponents, selectedTraces);
        }

        public void Receive(SelectionChangedMessage message)
        {
            // The selected records come from the message itself, not from the snapshots.
            _selectedIds = message.SelectedIds;
            // Pins are replaced only when the message carries them; a null list keeps the previous
            // pins.
            if (message.AllPins != null)
            {
                _pins = message.AllPins;
            }

            var selectedComponents = message.SelectedComponents.ToList();
            var selectedTraces = message.SelectedTraces.ToList();

            UpdateSelectionState(selectedComponents, selectedTraces);
        }

        /// <summary>
        /// Hover from the canvas only updates the local id; unlike OnMouseEnterItem, it sends
        /// nothing back.
        /// </summary>
        public void Receive(HoveredItemChangedMessage message)
        {
            HoveredItemId = message.ItemId;
        }

        /// <summary>
        /// Processes the ComponentsChangedMessage.
        /// </summary>
        /// <param name="message">The message to process.</param>
        public void Receive(ComponentsChangedMessage message)
        {
            // Only the selected component's fields are refreshed. The selection flags and the
            // stack are not rebuilt here.
            _components = message.Components;
            SyncSelectedComponentFromModel();
        }

        /// <summary>
        /// Processes the TracesChangedMessage.
        /// </summary>
        /// <param name="message">The message to process.</param>
        public void Receive(TracesChangedMessage message)
        {
            // The trace snapshot is replaced, and the single selected trace, if any, is swapped
            // for its newer record.
            _traces = message.Traces;
            if (SelectedTrace != null)
            {
                var updatedTrace = _traces.FirstOrDefault(t => t.Id.Equals(SelectedTrace.Id, StringComparison.OrdinalIgnoreCase));
                if (updatedTrace != null)
                {
                    // The setter fills the fields through OnSelectedTraceChanged only when the
                    // record differs. The explicit call below also refreshes pin names when only
                    // the pin snapshot changed.
                    SelectedTrace = updatedTrace;
                    UpdateTraceProperties(updatedTrace);
                }
            }
        }

        public void Receive(DrcStatusChangedMessage message)
        {
            // All property and collection changes here run through Dispatcher.RunOnMainThread.
            Dispatcher.RunOnMainThread(() =>
            {
                if (message.IsRunning)
                {
                    // While a check runs, only the flag changes; the count, status and error list
                    // from the last run stay visible.
                    IsDrcRunning = true;
                    return;
                }

                IsDrcRunning = false;
                InvalidTraceCount = message.InvalidTraceCount;
                DrcStatus = message.Status;

                // Populate DRC error items
                DrcErrorItems.Clear();
                if (message.Messages != null)
                {
                    for (int i = 0; i < message.Messages.Count; i++)
                    {
                        // Each item is built with its zero-based position in message.Messages.
                        DrcErrorItems.Add(new DrcErrorItem(message.Messages[i], i));
                    }
                }
            });
        }

        /// <summary>
        /// Creates each command once; the handlers that take a parameter use the generic
        /// RelayCommand.
        /// </summary>
        private void InitializeCommands()
        {
            UpdateComponentCommand = new RelayCommand(UpdateComponent);
            UpdateTraceCommand = new RelayCommand(UpdateTrace);
            DeleteSelectedCommand = new RelayCommand(DeleteSelected);
            DeleteItemCommand = new RelayCommand<string>(DeleteItem);
            ClearSelectionCommand = new RelayCommand(ClearSelection);
            IsolateItemCommand = new RelayCommand<string>(IsolateItem);
            RotateComponentCommand = new RelayCommand<object?>(RotateComponent);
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
            // The async command wraps a handler that sends a request and completes at once.
            RunDrcCommand = new AsyncRelayCommand(RunDrcAsync);
            FocusDrcErrorCommand = new RelayCommand<int>(FocusDrcError);
        }

        /// <summary>
        /// Each command property is set once by InitializeCommands during construction; the null!
        /// initializers are only there until then.
        /// </summary>
        public ICommand UpdateComponentCommand { get; private set; } = null!;

        public ICommand UpdateTraceCommand { get; private set; } = null!;

        public ICommand DeleteSelectedCommand { get; private set; } = null!;

        public ICommand DeleteItemCommand { get; private set; } = null!;

        public ICommand ClearSelectionCommand { get; private set; } = null!;

        public ICommand IsolateItemCommand { get; private set; } = null!;

        public ICommand RotateComponentCommand { get; private set; } = null!;

        public ICommand ToggleComponentLockCommand { get; private set; } = null!;

        public ICommand ResetTraceOffsetsCommand { get; private set; } = null!;

        public ICommand ApplyBulkTraceWidthCommand { get; private set; } = null!;

        public ICommand ApplyBulkTraceColorCommand { get; private set; } = null!;

        public ICommand DuplicateSelectedCommand { get; private set; } = null!;

        public ICommand ShowComponentLibraryCommand { get; private set; } = null!;

        public ICommand SelectTraceColorCommand { get; private set; } = null!;

        public ICommand SelectBulkTraceColorCommand { get; private set; } = null!;

        public ICommand SetJunctionTypeCommand { get; private set; } = null!;

        public ICommand CycleJunctionTypeCommand { get; private set; } = null!;

        public ICommand SelectComponentColorCommand { get; private set; } = null!;

        public ICommand RunDrcCommand { get; private set; } = null!;

        public ICommand FocusDrcErrorCommand { get; private set; } = null!;

        /// <summary>
        /// Derives the selection mode from the counts. Two components give HasSelection and
        /// IsMultipleItemsSelected. One component plus one trace is also multiple, with neither
        /// single flag set. Three traces alone set IsBulkTracesSelected and
        /// IsMultipleItemsSelected. Only the matching detail section is filled, and the others are
        /// cleared.
        /// </summary>
        private void UpdateSelectionState(List<PCBComponent> selectedComponents, List<Trace> selectedTraces)
        {
            HasSelection = selectedComponents.Any() || selectedTraces.Any();
            IsSingleComponentSelected = selectedComponents.Count == 1 && selectedTraces.Count == 0;
            IsSingleTraceSelected = selectedTraces.Count == 1 && selectedComponents.Count == 0;
            IsBulkTracesSelected = selectedTraces.Count > 1 && selectedComponents.Count == 0;
            IsMultipleItemsSelected = selectedComponents.Count + selectedTraces.Count > 1;

            if (IsSingleComponentSelected)
            {
                // SelectedComponent is set before the fields are filled, because later edits read
                // it to find the id.
                SelectedComponent = selectedComponents.First();
                IsJunctionSelected = SelectedComponent.IsJunction();
                UpdateComponentProperties(SelectedComponent);
            }
            else
            {
                // The component fields keep their last values, but UpdateComponent returns once
                // SelectedComponent is null.
                SelectedComponent = null;
                IsJunctionSelected = false;
            }

            if (IsSingleTraceSelected)
            {
                // The setter's hook fills the trace fields when the record changes, and the
                // explicit call below covers reselecting an equal record.
                SelectedTrace = selectedTraces.First();
                UpdateTraceProperties(SelectedTrace);
            }
            else
            {
                SelectedTrace = null;
            }

            if (IsBulkTracesSelected)
            {
                // The collection is cleared and refilled in place, so OnSelectedTracesChanged does
                // not run and the bulk fields are refreshed explicitly.
                SelectedTraces.Clear();
                foreach (var trace in selectedTraces)
                {
                    SelectedTraces.Add(trace);
                }
                UpdateBulkTraceProperties();
            }
            else
            {
                SelectedTraces.Clear();
            }

            UpdateSelectionStack(selectedComponents, selectedTraces);
        }

        /// <summary>
        /// Rebuilds the selection stack. The previous build is cancelled first, so only the newest
        /// selection is applied. Empty or single selections, and the DefaultDispatcherService case,
        /// are built on the calling thread. Larger ones are built on the thread pool and applied
        /// through the dispatcher, with the token checked before building, after building, and
        /// again on the main thread.
        /// </summary>
        private void UpdateSelectionStack(List<PCBComponent> components, List<Trace> traces)
        {
            _selectionStackCts?.Cancel();
            _selectionStackCts?.Dispose();
            _selectionStackCts = new CancellationTokenSource();
            var ct = _selectionStackCts.Token;

            if (components.Count + traces.Count <= 1 || Dispatcher is DefaultDispatcherService)
            {
                ApplySelectionStackItems(BuildSelectionStackItems(components, traces));
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    // Yields once before building, so a selection that arrives just after this one
                    // can cancel it first.
                    await Task.Yield();
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    var items = BuildSelectionStackItems(components, traces);
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    Dispatcher.RunOnMainThread(() =>
                    {
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }

                        ApplySelectionStackItems(items);
                    });
                }
                catch (OperationCanceledException)
                {
                }
            }, ct);
        }

        /// <summary>
        /// Nothing is replaced when the ids are the same and in the same order, so items whose
        /// other details changed are not refreshed. Otherwise the list is cleared and refilled.
        /// </summary>
        private void ApplySelectionStackItems(List<SelectionStackItem> items)
        {
            if (SelectionStack.Count == items.Count &&
                SelectionStack.Select(x => x.Id).SequenceEqual(items.Select(x => x.Id)))
            {
                return;
            }

            SelectionStack.Clear();
            foreach (var item in items)
            {
                SelectionStack.Add(item);
            }
        }

        /// <summary>
        /// Builds display rows in input order, components first and then traces. Each row gets a
        /// name, a type label, an icon, a description, a one-line detail string and a color.
        /// </summary>
        private List<SelectionStackItem> BuildSelectionStackItems(List<PCBComponent> components, List<Trace> traces)
        {
            var items = new List<SelectionStackItem>(components.Count + traces.Count);

            foreach (var comp in components)
            {
                var footprint = _footprintFactory.GetFootprint(comp.FootprintId);
                var isJunction = comp.IsJunction();
                // Non-junctions show the footprint name, or the raw footprint id when it does not
                // resolve. Junctions show "Junction • " plus the enum name, or "Smooth" when none
                // is set.
                var typeName = !isJunction ? footprint?.Name ?? comp.FootprintId
                    : $"Junction • {comp.JunctionType?.ToString() ?? "Smooth"}";
                // Numbers are formatted invariantly. Position (12.34, 6) with rotation 90.4 and
                // size 5 by 2.5 gives "Pos: (12.3, 6.0) mm • Rot: 90° • Size: 5.0×2.5 mm".
                // Junctions show only the position.
                var details = !isJunction ? FormattableString.Invariant($"Pos: ({comp.Position.X:F1}, {comp.Position.Y:F1}) mm • Rot: {comp.Rotation:F0}° • Size: {comp.Width:F1}×{comp.Height:F1} mm")
                                       : FormattableString.Invariant($"Pos: ({comp.Position.X:F1}, {comp.Position.Y:F1}) mm");

                // The value is appended only for non-junctions with a value, for example "R1
                // (10k)".
                var displayName = !string.IsNullOrWhiteSpace(comp.Value) && !isJunction
                    ? $"{comp.Name} ({comp.Value})"
                    : comp.Name;

                items.Add(new SelectionStackItem
                {
                    Id = comp.Id,
                    Name = displayName,
                    Type = isJunction ? "Junction" : footprint?.Category.ToString() ?? "Component",
                    Icon = GetComponentIcon(comp.FootprintId),
                    Description = typeName,
                    Details = details,
                    Color = !string.IsNullOrWhiteSpace(comp.Color) ? comp.Color : "#10B981", // component color or neon green default
                    IsComponent = true,
                    IsTrace = false,
                    Component = comp
                });
            }

            foreach (var trace in traces)
            {
                // Ids longer than 8 characters are cut to their first 8 for the fallback name;
                // shorter ids are used whole.
                var idPrefix = trace.Id.Length > 8 ? trace.Id.Substring(0, 8) : trace.Id;
                var fromPinName = GetPinDisplayName(trace.FromPinId);
                var toPinName = GetPinDisplayName(trace.ToPinId);

                // Build segment details string with width info and source / destination pins
                var desc = FormattableString.Invariant($"{fromPinName} ➔ {toPinName}");
                // A width of 0.4 gives "Width: 0.40 mm", and a non-blank net name adds " • Net: "
                // plus the name.
                var details = FormattableString.Invariant($"Width: {trace.Width:F2} mm") +
                              (!string.IsNullOrWhiteSpace(trace.NetName) ? $" • Net: {trace.NetName}" : "");

                items.Add(new SelectionStackItem
                {
                    Id = trace.Id,
                    Name = !string.IsNullOrWhiteSpace(trace.NetName) ? $"Trace ({trace.NetName})" : $"Trace {idPrefix}",
                    Type = "Trace",
                    Icon = "⚡", // lightning bolt for electric trace
                    Description = desc,
                    Details = details,
                    Color = !string.IsNullOrWhiteSpace(trace.Color) ? trace.Color : "#34D399", // default trace color
                    IsComponent = false,
                    IsTrace = true,
                    Trace = trace
                });
            }

            return items;
        }

        private string GetComponentIcon(string footprintId)
        {
            return _componentIconResolver.ResolveIcon(footprintId);
        }

        /// <summary>
        /// Falls back in steps. An unknown pin id is returned as is, a pin whose component is
        /// unknown gives just the pin name, and otherwise the result is "ComponentName.PinName",
        /// for example "R1.1".
        /// </summary>
        private string GetPinDisplayName(string pinId)
        {
            var pin = _pins.FirstOrDefault(p => p.Id.Equals(pinId, StringComparison.OrdinalIgnoreCase));
            if (pin == null) return pinId;

            var component = _components.FirstOrDefault(c => c.Id.Equals(pin.ComponentId, StringComparison.OrdinalIgnoreCase));
            if (component == null) return pin.Name;

            return $"{component.Name}.{pin.Name}";
        }

        private void DeleteSelected()
        {
            // The commands below only send requests; the actual work happens in whichever
            // recipient handles them.
            Messenger.Send(new RequestDeleteSelectedMessage());
        }

        private void DeleteItem(string? itemId)
        {
            if (itemId == null)
            {
                return;
            }

            Messenger.Send(new RequestDeleteItemMessage(itemId));
        }

        private void ClearSelection()
        {
            Messenger.Send(new RequestClearSelectionMessage());
        }

        private void IsolateItem(string? itemId)
        {
            if (itemId == null)
            {
                return;
            }

            // The clear is sent before the select, so the selection is emptied before the item is
            // selected.
            Messenger.Send(new RequestClearSelectionMessage());
            Messenger.Send(new RequestSelectItemMessage(itemId, false));
        }

        private void DuplicateSelected()
        {
            Messenger.Send(new RequestDuplicateSelectedMessage());
        }

        private void ShowComponentLibrary()
        {
            Messenger.Send(new RequestShowModalMessage(ModalType.ComponentLibrary));
        }

        /// <summary>
        /// Sets the local hover at once. A request is sent only for a non-null id, so a null id
        /// clears only the local hover.
        /// </summary>
        public void OnMouseEnterItem(string? itemId)
        {
            HoveredItemId = itemId;
            if (itemId != null)
            {
                Messenger.Send(new RequestSetHoveredItemMessage(itemId));
            }
        }

        public void OnMouseLeaveItem()
        {
            HoveredItemId = null;
            // Sends a null hover request, so the hover is cleared beyond the inspector as well.
            Messenger.Send(new RequestSetHoveredItemMessage(null));
        }

        private Task RunDrcAsync()
        {
            // Only requests a check; progress and results come back through
            // DrcStatusChangedMessage.
            Messenger.Send(new RequestRunDrcMessage());
            return Task.CompletedTask;
        }

        private void FocusDrcError(int index)
        {
            Messenger.Send(new RequestFocusDrcViolationMessage(index));
        }

        // --- Trace editing properties ---

        [ObservableProperty] private float traceWidth = 0.4f;
        /// <summary>
        /// Fields for a single selected trace, filled by UpdateTraceProperties. Width and color
        /// edits send at once through their hooks, while the offsets have no hooks and are sent
        /// only by UpdateTrace.
        /// </summary>
        [ObservableProperty] private string traceColor = "#FCD34D";
        [ObservableProperty] private string traceFromPin = "";
        [ObservableProperty] private string traceToPin = "";
        /// <summary>
        /// ResetTraceOffsets sets both offsets to null, and UpdateTrace sends them that way.
        /// </summary>
        [ObservableProperty] private Vector2? traceC1Offset;
        [ObservableProperty] private Vector2? traceC2Offset;
        /// <summary>
        /// When set, width and color edits spread to every trace reached through junction pins by
        /// CollectConnectedTraceIds.
        /// </summary>
        [ObservableProperty] private bool applyToAllSegments;

        // Palette of commonly used trace colors shown in the inspector swatch grid.
        // Keeping these as static hex strings lets the user pick a color
        // without a round-trip to a native color dialog.
        public ObservableCollection<string> TraceColorPalette { get; } = new ObservableCollection<string>
        {
            "#FCD34D", // yellow
            "#10B981", // green
            "#00F0FF", // cyan
            "#3B82F6", // blue
            "#EF4444", // red
            "#8B5CF6", // purple
            "#84CC16", // lime
            "#EC4899", // pink
            "#6B7280"  // gray
        };

        /// <summary>
        /// Holds the traces only while two or more traces and no component are selected.
        /// UpdateTraceProperties replaces its entries as they are edited.
        /// </summary>
        [ObservableProperty] private ObservableCollection<Trace> selectedTraces = new ObservableCollection<Trace>();
        /// <summary>
        /// Each flag is true only when all selected traces share a width or a color; see
        /// UpdateBulkTraceProperties.
        /// </summary>
        [ObservableProperty] private bool enableBulkWidthEdit;
        [ObservableProperty] private bool enableBulkColorEdit;
        [ObservableProperty] private float bulkTraceWidth = 0.4f;
        [ObservableProperty] private string bulkTraceColor = "#FCD34D";

        /// <summary>
        /// Fills the single-trace fields under _isPopulating, so the width and color hooks do not
        /// send the values straight back. Pin names are resolved against the current pin and
        /// component snapshots.
        /// </summary>
        private void UpdateTraceProperties(Trace trace)
        {
            _isPopulating = true;
            try
            {
                TraceWidth = trace.Width;
                TraceColor = trace.Color;
                TraceC1Offset = trace.C1Offset;
                TraceC2Offset = trace.C2Offset;

                TraceFromPin = GetPinDisplayName(trace.FromPinId);
                TraceToPin = GetPinDisplayName(trace.ToPinId);
            }
            finally
            {
                _isPopulating = false;
            }
        }

        /// <summary>
        /// Offers a shared bulk width only when every width is within 0.1 of the first. Widths
        /// 0.40, 0.45 and 0.48 enable it with 0.40, while 0.40 and 0.60 disable it. Colors must
        /// match as exact strings, so "#fcd34d" and "#FCD34D" differ. A disabled field keeps its
        /// previous value.
        /// </summary>
        private void UpdateBulkTraceProperties()
        {
            var tracesList = SelectedTraces.ToList();
            if (!tracesList.Any())
            {
                return;
            }

            // Check if all traces have the same width
            var firstWidth = tracesList.First().Width;
            EnableBulkWidthEdit = tracesList.All(t => Math.Abs(t.Width - firstWidth) < 0.1f);
            if (EnableBulkWidthEdit)
            {
                BulkTraceWidth = firstWidth;
            }

            // Check if all traces have the same color
            var firstColor = tracesList.First().Color;
            EnableBulkColorEdit = tracesList.All(t => t.Color == firstColor);
            if (EnableBulkColorEdit)
            {
                BulkTraceColor = firstColor;
            }
        }

        /// <summary>
        /// Sends all four trace fields, including null offsets, which the TryGetValue path writes
        /// as null. With ApplyToAllSegments set, the offsets go only to the selected trace, and the
        /// other connected traces get width and color.
        /// </summary>
        private void UpdateTrace()
        {
            if (SelectedTrace == null)
            {
                return;
            }

            var updates = new Dictionary<string, object>
            {
                ["Width"] = TraceWidth,
                ["Color"] = TraceColor,
                ["C1Offset"] = TraceC1Offset!,
                ["C2Offset"] = TraceC2Offset!
            };

            if (ApplyToAllSegments)
            {
                var updatesWithoutOffsets = new Dictionary<string, object>
                {
                    ["Width"] = TraceWidth,
                    ["Color"] = TraceColor
                };

                var selectedId = SelectedTrace.Id;
                // The returned set always includes the selected id, so the loop also updates the
                // selected trace.
                var group = CollectConnectedTraceIds(selectedId);
                foreach (var traceId in group)
                {
                    UpdateTraceProperties(traceId, traceId == selectedId ? updates : updatesWithoutOffsets);
                }
            }
            else
            {
                UpdateTraceProperties(SelectedTrace.Id, updates);
            }
        }

        /// <summary>
        /// Sends only Width, either to the selected trace or to its whole junction-connected group.
        /// </summary>
        private void UpdateTraceWidth()
        {
            var traceId = SelectedTrace?.Id;
            if (traceId is null) return;
            var ids = ApplyToAllSegments
                ? CollectConnectedTraceIds(traceId)
                : new HashSet<string> { traceId };
            foreach (var id in ids)
                UpdateTraceProperties(id, new Dictionary<string, object> { ["Width"] = TraceWidth });
        }

        private void UpdateTraceColor()
        {
            var traceId = SelectedTrace?.Id;
            if (traceId is null) return;
            var ids = ApplyToAllSegments
                ? CollectConnectedTraceIds(traceId)
                : new HashSet<string> { traceId };
            foreach (var id in ids)
                UpdateTraceProperties(id, new Dictionary<string, object> { ["Color"] = TraceColor });
        }

        /// <summary>
        /// Depth-first walk over traces linked through junction pins. For each end pin, it follows
        /// only if the pin's component is a junction, then recurses into every trace on that same
        /// pin id. The shared visited set ends cycles. A trace from R1 to a junction pin and
        /// another from that pin to U1 form one group, and traces on R1's pins stay outside it.
        /// </summary>
        private HashSet<string> CollectConnectedTraceIds(string startTraceId, HashSet<string>? visited = null)
        {
            visited ??= new HashSet<string>();
            if (!visited.Add(startTraceId)) return visited;  // Add returns false if already present

            var trace = _traces.FirstOrDefault(t => t.Id.Equals(startTraceId, StringComparison.OrdinalIgnoreCase));
            if (trace == null) return visited;

            foreach (var pinId in new[] { trace.FromPinId, trace.ToPinId })
            {
                var pin = _pins.FirstOrDefault(p => p.Id.Equals(pinId, StringComparison.OrdinalIgnoreCase));
                if (pin == null) continue;
                var component = _components.FirstOrDefault(c => c.Id.Equals(pin.ComponentId, StringComparison.OrdinalIgnoreCase));
                if (component == null || !component.IsJunction()) continue;

                // Follow every trace connected to this junction pin
                foreach (var t in _traces)
                {
                    if (t.ConnectsToPin(pinId))
                        CollectConnectedTraceIds(t.Id, visited);
                }
            }

            return visited;
        }

        /// <summary>
        /// Looks the trace up in the snapshot first, then in SelectedTrace, then in SelectedTraces.
        /// A missing or null Width or Color keeps the current value, while an offset key present
        /// with null clears that offset. Unlike the component path, the message is sent whether or
        /// not anything changed.
        /// </summary>
        private void UpdateTraceProperties(string traceId, Dictionary<string, object> updates)
        {
            var currentInModel = _traces.FirstOrDefault(t => t.Id.Equals(traceId, StringComparison.OrdinalIgnoreCase)) ??
                (SelectedTrace?.Id.Equals(traceId, StringComparison.OrdinalIgnoreCase) == true ? SelectedTrace : null) ??
                SelectedTraces.FirstOrDefault(t => t.Id.Equals(traceId, StringComparison.OrdinalIgnoreCase));

            if (currentInModel == null) return;

            var updatedTrace = currentInModel with
            {
                Width = (float?)updates.GetValueOrDefault("Width") ?? currentInModel.Width,
                Color = (string?)updates.GetValueOrDefault("Color") ?? currentInModel.Color,
                C1Offset = updates.TryGetValue("C1Offset", out var c1Offset) ? (Vector2?)c1Offset : currentInModel.C1Offset,
                C2Offset = updates.TryGetValue("C2Offset", out var c2Offset) ? (Vector2?)c2Offset : currentInModel.C2Offset
            };

            if (SelectedTrace?.Id.Equals(updatedTrace.Id, StringComparison.OrdinalIgnoreCase) == true)
                SelectedTrace = updatedTrace;

            // IndexOf matches by equality, so a bulk entry is replaced only when it equals the
            // record that was looked up.
            var index = SelectedTraces.IndexOf(currentInModel);
            if (index >= 0) SelectedTraces[index] = updatedTrace;

            // The request carries both the old and the new record.
            Messenger.Send(new RequestUpdateTraceMessage(currentInModel, updatedTrace));
        }

        private void ResetTraceOffsets()
        {
            if (SelectedTrace == null)
            {
                return;
            }

            // The offset fields have no change hooks, so nothing is sent until UpdateTrace runs.
            TraceC1Offset = null;
            TraceC2Offset = null;
            UpdateTrace();
        }

        private void ApplyBulkTraceWidth()
        {
            // Iterates over a copy, because UpdateTraceProperties replaces entries in
            // SelectedTraces, and changing an ObservableCollection while enumerating it directly
            // throws InvalidOperationException.
            var tracesToUpdate = SelectedTraces.ToList();

            foreach (var trace in tracesToUpdate)
            {
                var updates = new Dictionary<string, object>
                {
                    ["Width"] = BulkTraceWidth
                };

                UpdateTraceProperties(trace.Id, updates);
            }
        }

        private void ApplyBulkTraceColor()
        {
            // Copied for the same reason as in ApplyBulkTraceWidth: entries are replaced during
            // the loop.
            var tracesToUpdate = SelectedTraces.ToList();

            foreach (var trace in tracesToUpdate)
            {
                var updates = new Dictionary<string, object>
                {
                    ["Color"] = BulkTraceColor
                };

                UpdateTraceProperties(trace.Id, updates);
            }
        }

        private void SelectTraceColor(string? color)
        {
            if (string.IsNullOrWhiteSpace(color))
            {
                return;
            }

            // OnTraceColorChanged sends the new color unless fields are being populated.
            TraceColor = color;
        }

        private void SelectBulkTraceColor(string? color)
        {
            if (string.IsNullOrWhiteSpace(color))
            {
                return;
            }

            // Unlike the bulk width, a swatch pick is applied to every selected trace immediately.
            BulkTraceColor = color;
            // Automatically apply preset color bulk selection change instantly
            ApplyBulkTraceColor();
        }

        /// <summary>
        /// Generated hooks run only when the value actually changes. Most of them forward to
        /// UpdateComponent, which checks the guard flags itself.
        /// </summary>
        partial void OnComponentNameChanged(string value)
        {
            UpdateComponent();
        }

        partial void OnComponentValueChanged(string value)
        {
            UpdateComponent();
        }

        partial void OnComponentRotationChanged(float value)
        {
            UpdateComponent();
        }

        partial void OnComponentLockedChanged(bool value)
        {
            UpdateComponent();
        }

        /// <summary>
        /// The computed junction flags and labels depend on this key and have no attributes of
        /// their own, so they are raised here before the update is sent.
        /// </summary>
        partial void OnComponentJunctionTypeChanged(string value)
        {
            OnPropertyChanged(nameof(IsSmoothJunction));
            OnPropertyChanged(nameof(IsLinearJunction));
            OnPropertyChanged(nameof(IsIndependentJunction));
            OnPropertyChanged(nameof(JunctionTypeDescription));
            OnPropertyChanged(nameof(JunctionTypeDisplay));
            UpdateComponent();
        }

        /// <summary>
        /// Parses typed X text and replaces only X; text that does not parse leaves the position
        /// unchanged and keeps the typed text. Because _isUpdatingPositionFromText is set,
        /// OnComponentPositionChanged leaves "12,5" as typed rather than rewriting it. It still
        /// sends the move through UpdateComponentPosition.
        /// </summary>
        partial void OnComponentPositionXChanged(string value)
        {
            if (_isPopulating || _isUpdatingPositionFromText)
            {
                return;
            }

            if (TryParseCoordinate(value, out var x))
            {
                _isUpdatingPositionFromText = true;
                try
                {
                    ComponentPosition = new Vector2(x, ComponentPosition.Y);
                }
                finally
                {
                    _isUpdatingPositionFromText = false;
                }
            }
        }

        /// <summary>
        /// Same as the X handler but for Y. Typing "3,25" sets Y to 3.25 and keeps the current X.
        /// </summary>
        partial void OnComponentPositionYChanged(string value)
        {
            if (_isPopulating || _isUpdatingPositionFromText)
            {
                return;
            }

            if (TryParseCoordinate(value, out var y))
            {
                _isUpdatingPositionFromText = true;
                try
                {
                    ComponentPosition = new Vector2(ComponentPosition.X, y);
                }
                finally
                {
                    _isUpdatingPositionFromText = false;
                }
            }
        }

        /// <summary>
        /// Writes a position that arrived from elsewhere into the X/Y text, so (3.14, 2) shows
        /// "3.1" and "2.0". It then sends the move unless fields are being populated.
        /// </summary>
        partial void OnComponentPositionChanged(Vector2 value)
        {
            if (!_isUpdatingPositionFromText)
            {
                _isUpdatingPositionFromText = true;
                try
                {
                    ComponentPositionX = value.X.ToString("0.0", CultureInfo.InvariantCulture);
                    ComponentPositionY = value.Y.ToString("0.0", CultureInfo.InvariantCulture);
                }
                finally
                {
                    _isUpdatingPositionFromText = false;
                }
            }

            if (!_isPopulating)
            {
                UpdateComponentPosition(value);
            }
        }

        /// <summary>
        /// Width and height go through the full update like the other fields. A rebuilt record
        /// equal to the current one sends nothing.
        /// </summary>
        partial void OnComponentWidthChanged(float value)
        {
            UpdateComponent();
        }

        partial void OnComponentHeightChanged(float value)
        {
            UpdateComponent();
        }

        partial void OnComponentColorChanged(string value)
        {
            UpdateComponent();
        }

        /// <summary>
        /// Fills the trace fields for a new non-null trace. Clearing the selection leaves the old
        /// values in the fields.
        /// </summary>
        partial void OnSelectedTraceChanged(Trace? value)
        {
            if (value != null)
            {
                UpdateTraceProperties(value);
            }
        }

        /// <summary>
        /// Sends only the width, to the selected trace or its connected group, unless fields are
        /// being populated.
        /// </summary>
        partial void OnTraceWidthChanged(float value)
        {
            if (_isPopulating)
            {
                return;
            }

            UpdateTraceWidth();
        }

        /// <summary>
        /// Sends only the color, in the same way as the width hook.
        /// </summary>
        partial void OnTraceColorChanged(string value)
        {
            if (_isPopulating)
            {
                return;
            }

            UpdateTraceColor();
        }

        /// <summary>
        /// Runs only when the collection itself is reassigned, not on Clear or Add;
        /// UpdateSelectionState calls UpdateBulkTraceProperties directly for those.
        /// </summary>
        partial void OnSelectedTracesChanged(ObservableCollection<Trace> value)
        {
            UpdateBulkTraceProperties();
        }
    }
}
