/*
 * Builds the sidebar's footprint library from the footprint factory and turns sidebar actions into
 * messenger requests that other recipients carry out. The constructor registers for messages,
 * fills the library collections and then creates the commands. A pending-footprint message updates
 * PendingFootprintId, which sets IsSelected on the matching item. A library-changed message
 * rebuilds both collections on the main thread. Deleting a custom component removes it from the
 * factory, asks for its placed instances to be removed and refreshes the library.
 * FootprintViewModel wraps one library entry with a lazily built image data URL, and
 * FootprintGroup is a named per-category list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Rendering;
using ZenteVia.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using ZenteVia.Domain.Models;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Text.Json;

namespace ZenteVia.Presentation.ViewModels
{
    /// <summary>
    /// Main sidebar view model, coordinating:
    /// - Tool palette
    /// - Component library
    /// - Component editor
    /// - File menu commands
    /// </summary>
    public partial class SidebarViewModel : ViewModelBase, IRecipient<PendingFootprintChangedMessage>, IRecipient<ComponentLibraryChangedMessage>
    {
        /// <summary>
        /// Source of every library entry, also used for single lookups in GetFootprint and for
        /// deletion.
        /// </summary>
        private readonly IFootprintFactory _footprintFactory;
        /// <summary>
        /// May be null; OpenComponentEditor then opens nothing but still posts its status message.
        /// </summary>
        private readonly IComponentEditorWindowService? _componentEditorWindowService;
        /// <summary>
        /// Falls back to ComponentPreviewRenderer.Instance when no renderer is injected.
        /// </summary>
        private readonly IComponentPreviewRenderer _previewRenderer;

        /// <summary>
        /// The selection sync and the custom-component check in DeleteCustomComponent read this
        /// flat list. The grouped list holds the same FootprintViewModel instances, so IsSelected
        /// changes show in both.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<FootprintViewModel> _libraryItems = new ObservableCollection<FootprintViewModel>();  //Flat list - for backward compatibility if needed
        [ObservableProperty]
        private ObservableCollection<FootprintGroup> _groupedLibraryItems = new ObservableCollection<FootprintGroup>();
        /// <summary>
        /// Setting this runs OnPendingFootprintIdChanged, which re-marks the selected library item.
        /// </summary>
        [ObservableProperty]
        private string? _pendingFootprintId;
        [ObservableProperty]
        private DrcCheckResult? _lastCheckResult;

        /// <summary>
        /// Each command property stays null! until InitializeCommands runs at the end of
        /// construction.
        /// </summary>
        public ICommand SelectFootprintCommand { get; private set; } = null!;
        public ICommand ExportGerberCommand { get; private set; } = null!;
        public ICommand ExportSvgCommand { get; private set; } = null!;
        public ICommand ExportGrblCommand { get; private set; } = null!;
        public ICommand SaveProjectCommand { get; private set; } = null!;
        public ICommand LoadProjectCommand { get; private set; } = null!;
        public ICommand LoadExampleCommand { get; private set; } = null!;
        public ICommand NewProjectCommand { get; private set; } = null!;
        public ICommand OpenComponentEditorCommand { get; private set; } = null!;
        public ICommand DeleteCustomComponentCommand { get; private set; } = null!;

        /// <summary>
        /// Marks this overload as the one dependency injection should use when both constructors
        /// could be satisfied.
        /// </summary>
        [ActivatorUtilitiesConstructor]
        public SidebarViewModel(
            IFootprintFactory footprintFactory,
            IComponentEditorWindowService? componentEditorWindowService = null,
            IMessenger? messenger = null,
            IDispatcherService? dispatcher = null,
            IComponentPreviewRenderer? previewRenderer = null)
            : base(messenger, dispatcher)
        {
            _footprintFactory = footprintFactory;
            _componentEditorWindowService = componentEditorWindowService;
            _previewRenderer = previewRenderer ?? ComponentPreviewRenderer.Instance;

            //Register all message handlers
            Messenger.RegisterAll(this);

            // Runs on the constructing thread, unlike ReloadLibrary. PendingFootprintId is still
            // null at this point, so selection depends on what IsSameFootprint returns for a null
            // id.
            InitializeLibrary();
            InitializeCommands();
        }

        //Backward-compatible constructor for existing callers that still resolve/pass a MainViewModel.
        public SidebarViewModel(
            MainViewModel mainViewModel,
            IFootprintFactory footprintFactory,
            IComponentEditorWindowService componentEditorWindowService,
            IMessenger? messenger = null,
            IDispatcherService? dispatcher = null)
            : this(footprintFactory, componentEditorWindowService, messenger ?? mainViewModel.Messenger, null, null)
        {
            //Keep legacy initialization behavior.
            mainViewModel.SidebarViewModel = this;
            // Runs after the chained constructor has built the library, so the setter marks the
            // matching item selected. The dispatcher argument is not passed on, and the messenger
            // falls back to the main view model's.
            PendingFootprintId = mainViewModel.PendingFootprintId;
        }

        //Message handler for pending footprint changes
        public void Receive(PendingFootprintChangedMessage message)
        {
            // Selection state follows placement mode as announced by other parts of the app.
            PendingFootprintId = message.FootprintId;
        }

        public void Receive(ComponentLibraryChangedMessage message)
        {
            // A library change anywhere triggers a full rebuild rather than an incremental update.
            ReloadLibrary();
        }

        partial void OnPendingFootprintIdChanged(string? value)
        {
            // Guards against the flat list being null when the property changes.
            if (LibraryItems == null) return;
            foreach (var item in LibraryItems)
            {
                // Every item is rewritten, so a previously selected item is cleared in the same
                // pass.
                item.IsSelected = FootprintIdExtensions.IsSameFootprint(item.Id, value);
            }
        }

        private void InitializeCommands()
        {
            // Commands that take a string receive the footprint id as the command parameter.
            SelectFootprintCommand = new RelayCommand<string>(SelectFootprint);
            ExportGerberCommand = new AsyncRelayCommand(ExportGerberAsync);
            ExportSvgCommand = new AsyncRelayCommand(ExportSvgAsync);
            ExportGrblCommand = new AsyncRelayCommand(ExportGrblAsync);
            SaveProjectCommand = new AsyncRelayCommand(SaveProjectAsync);
            LoadProjectCommand = new AsyncRelayCommand(LoadProjectAsync);
            LoadExampleCommand = new AsyncRelayCommand(LoadExampleAsync);
            NewProjectCommand = new AsyncRelayCommand(NewProjectAsync);
            OpenComponentEditorCommand = new RelayCommand<string>(OpenComponentEditor);
            DeleteCustomComponentCommand = new RelayCommand<string>(DeleteCustomComponent);
        }

        /// <summary>
        /// Builds the footprint library items for the UI.
        /// </summary>
        private void InitializeLibrary()
        {
            // Builds fresh collections and swaps them in at the end, so bindings see one replaced
            // collection instead of many single adds.
            var results = new ObservableCollection<FootprintViewModel>();  //Iterate through footprint factory to build sidebar library
            var groups  = new ObservableCollection<FootprintGroup>();  //Grouped collection for grouped component sorting in Sidebar.
            var byCategoryLookup = new Dictionary<string, FootprintGroup>(StringComparer.OrdinalIgnoreCase);
            foreach (var footprint in _footprintFactory.GetAll())
            {
                bool isCustom = !footprint.IsBuiltIn;
                // Renders a 96×72 PNG preview for each footprint on every rebuild.
                byte[] preview = _previewRenderer.RenderPreviewPng(footprint, 96, 72);
                var itemViewModel = new FootprintViewModel(footprint.Id, footprint.Name, footprint.ShortName, footprint.IconGlyph, footprint.IconFontFamily, isCustom, preview);
                // Carries the current selection over into the rebuilt items.
                itemViewModel.IsSelected = FootprintIdExtensions.IsSameFootprint(footprint.Id, PendingFootprintId);
                results.Add(itemViewModel);

                // Groups follow the order in which categories first appear in the factory. For
                // example, A(Resistor), B(Capacitor), C(Resistor) gives the groups Resistor [A, C]
                // and Capacitor [B]. Keys are matched case-insensitively.
                string categoryKey = footprint.Category.ToString();
                if (!byCategoryLookup.TryGetValue(categoryKey, out var category))  //If there isn't an existing category, create a new one
                {
                    category = new FootprintGroup(categoryKey);
                    byCategoryLookup[categoryKey] = category;
                    groups.Add(category);
                }
                category.Add(itemViewModel);
            }

            // Assigning the properties raises change notifications so views rebind to the new
            // lists.
            LibraryItems = results; 
            GroupedLibraryItems = groups;
        }

        /// <summary>
        /// Reloads the footprint library UI collections from the authoritative factory state.
        /// </summary>
        public void ReloadLibrary()
        {
            // Invalidates the renderer before the rebuild, so the RenderPreviewPng calls in
            // InitializeLibrary come after it. A null id is used here, while deletion passes a
            // specific id.
            _previewRenderer.Invalidate(null);
            // InitializeLibrary replaces UI-bound collections, so it is posted to the main thread
            // through the dispatcher.
            Dispatcher.RunOnMainThread(InitializeLibrary);
        }


        /// <summary>
        /// Gets the footprint definition for the given footprint id.
        /// </summary>
        /// <param name="footprintId">Unique id of the footprint to retrieve.</param>
        public ComponentDefinition? GetFootprint(string footprintId) => _footprintFactory.GetFootprint(footprintId);

//Tool commands
        private void SelectFootprint(string? footprintId)
        {
            // Empty or whitespace ids are ignored without sending any message.
            if (string.IsNullOrWhiteSpace(footprintId)) return;
            // Only requests placement; the recipient performs it.
            Messenger.Send(new RequestPlaceComponentMessage(footprintId));
        }

        /// <summary>
        /// Requests cancellation of the active footprint placement mode.
        /// </summary>
        public void CancelPlacement()
        {
            Messenger.Send(new RequestCancelPlacementMessage());
        }

 //File commands
        private Task ExportGerberAsync()
        {
            // Each file command completes at once; the export, save, load or reset is done by
            // whichever recipient handles the message.
            Messenger.Send(new RequestExportMessage(ExportFormat.Gerber));
            return Task.CompletedTask;
        }
        private Task ExportSvgAsync()
        {
            Messenger.Send(new RequestExportMessage(ExportFormat.Svg));
            return Task.CompletedTask;
        }
        private Task ExportGrblAsync()
        {
            Messenger.Send(new RequestExportMessage(ExportFormat.Grbl));
            return Task.CompletedTask;
        }
        private Task SaveProjectAsync()
        {
            Messenger.Send(new RequestSaveProjectMessage());
            return Task.CompletedTask;
        }
        private Task LoadProjectAsync()
        {
            Messenger.Send(new RequestLoadProjectMessage());
            return Task.CompletedTask;
        }
        private Task LoadExampleAsync()
        {
            Messenger.Send(new RequestLoadExampleMessage());
            return Task.CompletedTask;
        }
        private Task NewProjectAsync()
        {
            Messenger.Send(new RequestNewProjectMessage());
            return Task.CompletedTask;
        }

//Component editor commands
        /// <summary>
        /// Opens the standalone component editor window, optionally preselecting a footprint.
        /// </summary>
        private void OpenComponentEditor(string? footprintId)
        {
            // With no window service this is skipped, but the status below is still reported.
            _componentEditorWindowService?.OpenEditorWindow(footprintId);
            // A null or blank id gives "Component editor opened"; for example, "R1" gives "Editing
            // component 'R1'".
            string statusMessage = string.IsNullOrWhiteSpace(footprintId)
                ? "Component editor opened"
                : $"Editing component '{footprintId}'";
            Messenger.Send(new StatusMessageUpdateMessage(statusMessage));
        }

        private void DeleteCustomComponent(string? footprintId)
        {
            if (string.IsNullOrWhiteSpace(footprintId))
                return;

            // Uses a case-insensitive lookup in the flat list, so the check reflects the last
            // library build.
            var item = LibraryItems.FirstOrDefault(i =>
                i.Id.Equals(footprintId, StringComparison.OrdinalIgnoreCase));
            // Unknown ids and built-in components get the same refusal message.
            if (item == null || !item.IsCustom)
            {
                Messenger.Send(new StatusMessageUpdateMessage("Only custom components can be deleted."));
                return;
            }

            try
            {
                // The factory deletion must succeed before anything else changes; a false result
                // stops with a not-found status.
                bool removed = _footprintFactory.DeleteComponent(footprintId);
                if (!removed)
                {
                    Messenger.Send(new StatusMessageUpdateMessage($"Component '{footprintId}' was not found."));
                    return;
                }

                // Runs in this order: remove placed instances, invalidate this component's
                // preview, rebuild the library, then report success.
                Messenger.Send(new RequestDeleteComponentInstancesMessage(footprintId));
                _previewRenderer.Invalidate(footprintId);
                ReloadLibrary();
                Messenger.Send(new StatusMessageUpdateMessage($"Deleted '{footprintId}'."));
            }
            catch (Exception ex)
            {
                // Any exception from these steps becomes a status message. Steps after the
                // throwing one are skipped, so the library may not be reloaded.
                Messenger.Send(new StatusMessageUpdateMessage($"Delete failed: {ex.Message}"));
            }
        }

    }
    
    /// <summary>
    /// Observable wrapper for a footprint item displayed in the sidebar library.
    /// </summary>
    public partial class FootprintViewModel : ObservableObject
    {
        /// <summary>
        /// Caches the data URL built by PreviewDataUrl.
        /// </summary>
        private string? _previewDataUrl;

        public string Id { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        public string ShortName { get; init; } = string.Empty;

        public string? IconGlyph { get; init; }

        public string? IconFontFamily { get; init; }

        /// <summary>Indicates whether the footprint is a user-defined (not built-in) component.</summary>
        public bool IsCustom { get; init; }

        public byte[]? PreviewPngBytes { get; init; }

        /// <summary>
        /// Built on first read and cached. When the bytes are null or empty the result is null,
        /// which ??= does not keep, so the check repeats on later reads.
        /// </summary>
        public string? PreviewDataUrl =>
            _previewDataUrl ??= PreviewPngBytes is { Length: > 0 }
                ? "data:image/png;base64," + Convert.ToBase64String(PreviewPngBytes)
                : null;

        //Exclusive stuff for X/Delete button
        [ObservableProperty]
        private bool _isHovered;
        /// <summary>
        /// Set by SidebarViewModel from PendingFootprintId, both on build and on change.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// IsCustom is init-only, so only hover changes need to re-notify ShowActions.
        /// </summary>
        public bool ShowActions => IsCustom && IsHovered;
        partial void OnIsHoveredChanged(bool value) => OnPropertyChanged(nameof(ShowActions));

        public FootprintViewModel(string id, string name, string shortName, string? iconGlyph, string? iconFontFamily, bool isCustom = false, byte[]? previewPngBytes = null)
        {
            Id = id;
            Name = name;
            ShortName = shortName;
            IconGlyph = iconGlyph;
            IconFontFamily = iconFontFamily;
            IsCustom = isCustom;
            PreviewPngBytes = previewPngBytes;
        }
    }
    /// <summary>
    /// The group is itself the item collection; Items returns this so views can bind to a named
    /// member.
    /// </summary>
    public class FootprintGroup : ObservableCollection<FootprintViewModel>  //For UI grouping in Sidebar
    {
        public string Name { get; }
        public FootprintGroup(string name) => Name = name;
        public ObservableCollection<FootprintViewModel> Items => this;  //For binding groups in the view
    }
}
